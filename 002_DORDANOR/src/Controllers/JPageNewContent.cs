/*
 * JSON reference to one page, identified by a course ID together with a page number within that
 * course.
 */
using System.Runtime.Serialization;

namespace DORDANOR.Controllers
{
	[DataContract]
	public class JPageNewContent
	{
		[DataMember(Name = "courseId")]
		public int courseId;         // ID kursu
		[DataMember(Name = "pageNumber")]
		public int pageNumber;  // Numer strony
	}
}
