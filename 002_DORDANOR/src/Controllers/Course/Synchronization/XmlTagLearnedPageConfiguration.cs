/*
 * Reads and writes a learned-page-configuration element. The page number, removed flag and
 * modified time are attributes, and the exercise configuration is the text of an exercise-config
 * child. Clear gives every field a default, so on a new tag any attribute missing from the XML
 * keeps that default after Parse.
 */
using System;
using System.IO;
using System.Xml;

namespace DORDANOR.Controllers.Course.Synchronization
{
	internal class XmlTagLearnedPageConfiguration : XmlTag
	{
		private int pageNumber;
		private string exerciseConfiguration;
		private bool removed;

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

		public string ExerciseConfiguration
		{
			get
			{
				return exerciseConfiguration;
			}
			set
			{
				this.exerciseConfiguration = value;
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

		#endregion

		public XmlTagLearnedPageConfiguration() : base("learned-page-configuration")
		{
			Clear();
		}

		public override void Parse(XmlTextReader reader)
		{
			if (reader == null || reader.Name != name)
				return;

			string att;

			// The modified attribute is parsed with DateTime.Parse in the current culture, while
			// ToXml writes it with DATE_TIME_FORMAT.
			att = reader.GetAttribute("modified");
			if (att != null)
				modified = DateTime.Parse(att);

			att = reader.GetAttribute("page-number");
			if (att != null)
				pageNumber = XmlConvert.ToInt32(att);

			att = reader.GetAttribute("removed");
			if (att != null)
				removed = XmlConvert.ToBoolean(att.ToLowerInvariant());

			// ReadToDescendant moves the reader into the child, so the calling enumerator resumes
			// scanning from that point. The text is trimmed of surrounding whitespace.
			if (reader.ReadToDescendant("exercise-config"))
				exerciseConfiguration = reader.ReadString().Trim();
			else
				exerciseConfiguration = string.Empty;
		}

		public override string ToXml()
		{
			using (StringWriter stringWriter = new StringWriter())
			{
				using (XmlTextWriter writer = new XmlTextWriter(stringWriter))
				{
					// Tag 'learned-page-configuration'
					writer.WriteStartElement("learned-page-configuration");
					// XmlTextWriter escapes attribute and element text, so a configuration
					// containing characters such as < or & still forms valid XML.
					writer.WriteAttributeString("page-number", pageNumber.ToString());
					// bool.ToString gives "True" or "False", which Parse lowers before XmlConvert.ToBoolean
					// reads it back.
					writer.WriteAttributeString("removed", this.removed.ToString());
					writer.WriteAttributeString("modified", this.modified.ToString(DATE_TIME_FORMAT));
					// Tag 'exercise-config'
					writer.WriteStartElement("exercise-config");
					writer.WriteString(this.exerciseConfiguration);
					writer.WriteEndElement();
					writer.WriteEndElement();

					return stringWriter.ToString();
				}
			}
		}

		public override void Clear()
		{
			pageNumber = 0;
			exerciseConfiguration = string.Empty;
			removed = false;
			modified = DateTime.MinValue;
		}
	}
}
