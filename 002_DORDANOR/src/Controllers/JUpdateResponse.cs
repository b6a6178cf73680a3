/*
 * Data contract with one member, serialized under the name "application".
 */
using System.Runtime.Serialization;

namespace DORDANOR.Controllers
{
    [DataContract]
    class JUpdateResponse
    {
        [DataMember(Name = "application")]
        public JUpdateResponseApplication application = new JUpdateResponseApplication();
    }
}
