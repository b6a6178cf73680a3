/*
 * JSON entry for one media item attached to a note: a number and a path string, starting at 0 and
 * empty.
 */
using System.Runtime.Serialization;

namespace DORDANOR.Controllers
{
	[DataContract]
	public class JPageNoteMedia
	{
		[DataMember(Name = "number")]
		public int number;
		[DataMember(Name = "path")]
		public string path;

		public JPageNoteMedia()
		{
			number = 0;
			path = string.Empty;
		}
	}
}
