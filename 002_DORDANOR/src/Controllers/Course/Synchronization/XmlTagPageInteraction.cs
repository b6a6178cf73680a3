/*
 * Reads and writes a page-interaction element, with the page number and modified time as
 * attributes and the payload as the text of a content child, trimmed on read. Clear sets the
 * defaults that attributes missing from the XML keep after Parse on a new tag.
 */
using System;
using System.IO;
using System.Xml;

namespace DORDANOR.Controllers.Course.Synchronization
{
	internal class XmlTagPageInteraction : XmlTag
	{
		private int pageNumber;
		private string content;

		#region Properties

		public int PageNumber
		{
			get
			{
				return pageNumber;
			}
			set
			{
				this.pageNumber = value;
			}
		}

		public string Content
		{
			get
			{
				return content;
			}
			set
			{
				this.content = value;
			}
		}

		#endregion

		public XmlTagPageInteraction() : base("page-interaction")
		{
			Clear();
		}

		public override void Parse(XmlTextReader reader)
		{
			if (reader == null || reader.Name != name)
				return;

			string att;

			att = reader.GetAttribute("modified");
			if (att != null)
				modified = DateTime.Parse(att);

			att = reader.GetAttribute("page-number");
			if (att != null)
				pageNumber = XmlConvert.ToInt32(att);

			// A missing content child leaves Content empty. When the child is present, the reader
			// moves into it and the enumerator resumes from there.
			if (reader.ReadToDescendant("content"))
				content = reader.ReadString().Trim();
			else
				content = string.Empty;
		}

		public override string ToXml()
		{
			using (StringWriter stringWriter = new StringWriter())
			{
				using (XmlTextWriter writer = new XmlTextWriter(stringWriter))
				{
					// Tag 'page-interaction'
					writer.WriteStartElement("page-interaction");
					writer.WriteAttributeString("page-number", pageNumber.ToString());
					writer.WriteAttributeString("modified", this.modified.ToString(DATE_TIME_FORMAT));
					// Tag 'content'
					writer.WriteStartElement("content");
					// The payload is written through XmlTextWriter, so it is escaped and reads
					// back as the same text apart from trimming.
					writer.WriteString(this.content);
					writer.WriteEndElement();
					writer.WriteEndElement();

					return stringWriter.ToString();
				}
			}
		}

		public override void Clear()
		{
			pageNumber = 0;
			content = string.Empty;
			modified = DateTime.MinValue;
		}
	}
}
