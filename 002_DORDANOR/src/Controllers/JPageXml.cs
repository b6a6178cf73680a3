/*
 * JSON data contract for one course page: its position, tags, question and answer data, name,
 * type, course ID, file list, page number, disabled flag, content type, keywords, background and
 * page configuration. The constructor gives every reference field a value, with position built as
 * JPosition(0, 0, 0), so a new page serializes without nulls.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using DORDANOR.data;

namespace DORDANOR.Controllers
{
	[DataContract]
	public class JPageXml
	{
		[DataMember(Name = "position")]
		public JPosition position;
		[DataMember(Name = "tags")]
		public string tags;
		[DataMember(Name = "data")]
		public JPageXmlData data;
		[DataMember(Name = "name")]
		public string name;
		[DataMember(Name = "type")]
		public string type;
		[DataMember(Name = "courseId")]
		public int courseId;
		[DataMember(Name = "files")]
		public List<string> files;
		[DataMember(Name = "number")]
		public int number;
		[DataMember(Name = "disabled")]
		public bool disabled;
		/// <summary>
		/// The JSON name contains a hyphen, so the C# field uses a camel-case name instead.
		/// </summary>
		[DataMember(Name = "content-type")]
		public string contentType;

		[DataMember(Name = "keywords")]
		public string keywords;
		[DataMember(Name = "background")]
		public string background;
		[DataMember(Name = "configuration")]
		public JPageConfiguration configuration;

		public JPageXml()
		{
			configuration = new JPageConfiguration();
			position = new JPosition(0, 0, 0);
			data = new JPageXmlData();
			files = new List<string>();
			tags = string.Empty;
			contentType = string.Empty;
			disabled = false;
			name = string.Empty;
			type = string.Empty;
			courseId = 0;
			number = 0;
			keywords = string.Empty;
			background = string.Empty;
		}
	}
}
