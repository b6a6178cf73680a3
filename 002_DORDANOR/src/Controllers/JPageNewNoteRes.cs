/*
 * JSON reply with the new note's id. newMediaId is left out of the output when it holds its
 * default of 0.
 */
using System.Runtime.Serialization;

namespace DORDANOR.Controllers
{
	[DataContract]
	public class JPageNewNoteRes
	{
		[DataMember(Name = "id")]
		public int id;
		[DataMember(Name = "newMediaId", IsRequired = false, EmitDefaultValue = false)]
		public int newMediaId;

		public JPageNewNoteRes()
		{
			id = 0;
			newMediaId = 0;
		}
	}
}
