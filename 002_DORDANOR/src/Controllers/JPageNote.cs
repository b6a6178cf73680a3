/*
 * JSON form of a note: its id, its content, a modified stamp kept as a string, and the attached
 * media entries. The constructor sets empty strings and an empty media list, so no field starts
 * null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORDANOR.Controllers
{
	[DataContract]
	public class JPageNote
	{
		[DataMember(Name = "id")]
		public int id;
		[DataMember(Name = "content")]
		public string content;
		[DataMember(Name = "modified")]
		public string modified;
		[DataMember(Name = "media")]
		public List<JPageNoteMedia> media;

		public JPageNote()
		{
			this.id = 0;
			this.content = string.Empty;
			this.modified = string.Empty;
			this.media = new List<JPageNoteMedia>();
		}
	}
}
