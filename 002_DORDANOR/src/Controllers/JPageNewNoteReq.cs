/*
 * JSON request body holding a note's content text, empty by default.
 */
using System.Runtime.Serialization;

namespace DORDANOR.Controllers
{
	[DataContract]
	public class JPageNewNoteReq
	{
		[DataMember(Name = "content")]
		public string content;

		public JPageNewNoteReq()
		{
			content = string.Empty;
		}
	}
}
