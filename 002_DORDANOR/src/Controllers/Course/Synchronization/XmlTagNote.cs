/*
 * Reads and writes a note element, with the page number, removed flag and modified time as
 * attributes and the note text in a note-content child. ToXml writes removed as lowercase true or
 * false, which is the form XmlConvert.ToBoolean in Parse accepts.
 */
using System;
using System.IO;
using System.Xml;

namespace DORDANOR.Controllers.Course.Synchronization
{
	internal class XmlTagNote : XmlTag
	{
		private int pageNumber;
		private bool removed;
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

		public bool Removed
		{
			get
			{
				return removed;
			}
			set
			{
				this.removed = value;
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

		public XmlTagNote() : base("note")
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

			att = reader.GetAttribute("removed");
			if (att != null)
				removed = XmlConvert.ToBoolean(att);

			// Reading the child moves the reader past the note's start tag, so the enumerator's
			// loop continues from inside the note. A note without note-content gets an empty
			// string.
			if (reader.ReadToDescendant("note-content"))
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
					// Tag 'note'
					writer.WriteStartElement("note");
					writer.WriteAttributeString("page-number", pageNumber.ToString());
					writer.WriteAttributeString("removed", this.removed ? "true" : "false");
					writer.WriteAttributeString("modified", this.modified.ToString(DATE_TIME_FORMAT));
					// Tag 'note-content'
					writer.WriteStartElement("note-content");
					// The writer escapes the text, so markup characters in a note stay text
					// instead of becoming elements.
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
