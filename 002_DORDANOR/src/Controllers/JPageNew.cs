/*
 * JSON pair of question and answer text, both empty on construction.
 */
using System.Runtime.Serialization;

namespace DORDANOR.Controllers
{
	[DataContract]
	public class JPageNew
	{
		[DataMember(Name = "question")]
		public string question = string.Empty;
		[DataMember(Name = "answer")]
		public string answer = string.Empty;
	}
}
