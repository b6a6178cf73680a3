/*
 * Carries a user session as a data contract whose wire names are fixed by DataMember, so userName
 * travels as "username". The constructor blanks strings and zeroes numbers, but
 * DataContractSerializer does not run it while deserializing, so absent members there keep null or
 * zero.
 */
using System.Runtime.Serialization;

namespace DORDANOR.Controllers {

    [DataContract]
    public class JSession {

        [DataMember(Name = "id")]
        public string id;
        [DataMember(Name = "serviceTicket")]
        public string serviceTicket;
        [DataMember(Name = "userId")]
        public int userId;
        [DataMember(Name = "username")]
        public string userName;
        [DataMember(Name = "userEmail")]
        public string userEmail;
        [DataMember(Name = "counter")]
        public int counter;
        [DataMember(Name = "modified")]
        public long modified;
        [DataMember(Name = "created")]
        public long created;

        public JSession() {
            this.id = string.Empty;
            this.serviceTicket = string.Empty;
            this.userId = 0;
            this.userName = string.Empty;
            this.userEmail = string.Empty;
            this.counter = 0;
            this.modified = 0L;
            this.created = 0L;
        }
    }
}
