/*
 * Represents the course element of a synchronization XML document. Parse fills the fields from a
 * reader positioned on a course element, ToXml writes them back as a course element string, and
 * Clear resets them to defaults. Date, language, type and version travel as attributes. Titles,
 * people, description and the default exercise config travel as child elements, whose text is read
 * by element name. The constructor calls Clear, so a fresh instance holds defaults that Parse
 * overwrites only where the input supplies a value.
 */
using System;

using DORDANOR.Utils.Converters;
using DORDANOR.data;


namespace DORDANOR.Controllers.Course.Synchronization
{
	internal class XmlTagCourse : XmlTag
	{
		private string title;
		private string titlePrefix;
		private string titleSubtitle;
		private int languageSource;
		private int languageTaught;
		private DateTime createDate;
		private string author;
		private string translator;
		private string rightsOwner;
		private string description;
		private string defaultExerciseConfig;
		private Version version;
		private DORDANOR.data.course.COURSE_TYPE type;

		public string Title { get { return this.title; } set { this.title = value; } }
		public string TitlePrefix { get { return this.titlePrefix; } set { this.titlePrefix = value; } }
		public string TitleSubtitle { get { return this.titleSubtitle; } set { this.titleSubtitle = value; } }
		public int LanguageSource { get { return this.languageSource; } set { this.languageSource = value; } }
		public int LanguageTaught { get { return this.languageTaught; } set { this.languageTaught = value; } }
		public DateTime CreateDate { get { return this.createDate; } set { this.createDate = value; } }
		public string Author { get { return this.author; } set { this.author = value; } }
		public string Translator { get { return this.translator; } set { this.translator = value; } }
		public string RightsOwner { get { return this.rightsOwner; } set { this.rightsOwner = value; } }
		public string Description { get { return this.description; } set { this.description = value; } }
		public string DefaultExerciseConfig { get { return this.defaultExerciseConfig; } set { this.defaultExerciseConfig = value; } }
		public Version Version { get { return this.version; } set { this.version = value; } }
		public DORDANOR.data.course.COURSE_TYPE Type { get { return this.type; } set { this.type = value; } }


		/// <summary>
		/// Clear runs here so every field has a defined value before Parse or ToXml is called.
		/// </summary>
		public XmlTagCourse() : base("course")
		{
			this.Clear();
		}

		public override void Parse(System.Xml.XmlTextReader reader)
		{
			// Nothing changes for a null reader or one whose current name differs from this.name.
			// Parse does not call Clear, so absent attributes or elements keep their earlier
			// values.
			if (reader == null || reader.Name != this.name)
				return;
			string s;

			s = reader.GetAttribute("modified");
			// DateTime.Parse reads the value with the current culture and throws on text it cannot
			// read, as the Version constructor does below.
			if(s != null)
				this.modified = DateTime.Parse(s);

			s = reader.GetAttribute("create-date");
			if(s != null)
				this.createDate = DateTime.Parse(s);

			s = reader.GetAttribute("language-source");
			if(s != null)
				this.languageSource = Language.FromString(s);

			s = reader.GetAttribute("language-taught");
			if(s != null)
				this.languageTaught = Language.FromString(s);

			s = reader.GetAttribute("type");
			if(s != null)
				this.type = EnumStringConverter.FromString<DORDANOR.data.course.COURSE_TYPE>(s);

			s = reader.GetAttribute("version");
			if(s != null)
				this.version = new Version(s);

			// ReadSubtree limits reading to this course element and its descendants; disposing it
			// leaves the outer reader at the element's end.
			using (System.Xml.XmlReader subtree = reader.ReadSubtree())
			{
				// Remembers the most recent start tag, so each text node is assigned by the
				// element that opened last; unknown names are ignored.
				string lastStartTag = string.Empty;

				while (subtree.Read())
				{
					switch (subtree.NodeType)
					{
						case System.Xml.XmlNodeType.Element:
							lastStartTag = subtree.Name;
							break;

						// Only Text nodes are read; an empty element has no text node, so its
						// field keeps its current value.
						case System.Xml.XmlNodeType.Text:
							switch (lastStartTag)
							{
								case "title":
									this.title = subtree.Value;
									break;
								case "title-subtitle":
									this.titleSubtitle = subtree.Value;
									break;
								case "title-prefix":
									this.titlePrefix = subtree.Value;
									break;
								case "author":
									this.author = subtree.Value;
									break;
								case "translator":
									this.translator = subtree.Value;
									break;
								case "rights-owner":
									this.rightsOwner = subtree.Value;
									break;
								case "description":
									this.description = subtree.Value;
									break;
								case "default-exercise-config":
									this.defaultExerciseConfig = subtree.Value;
									break;
							}
							break;
					}
				}
			}
		}

		public override string ToXml()
		{
			using (var writer = new System.IO.StringWriter())
			using (var output = new System.Xml.XmlTextWriter(writer))
			{
				output.WriteStartElement("course");
				// create-date is written with DATE_FORMAT and modified with DATE_TIME_FORMAT,
				// while Parse reads both with DateTime.Parse.
				output.WriteAttributeString("create-date", this.createDate.ToString(XmlTag.DATE_FORMAT));
				output.WriteAttributeString("language-source", Language.ToString(this.languageSource));
				output.WriteAttributeString("language-taught", Language.ToString(this.languageTaught));
				output.WriteAttributeString("type", EnumStringConverter.ToString(this.type));
				// Version.ToString writes only the components it was built with, so the default
				// from Clear comes out as 1.0.0.
				output.WriteAttributeString("version", this.version.ToString());
				output.WriteAttributeString("modified", this.modified.ToString(XmlTag.DATE_TIME_FORMAT));

				// Every child element is written even when its value is empty; Parse matches them
				// by name, not by position.
				output.WriteStartElement("title");
				output.WriteString(this.title);
				output.WriteEndElement();

				output.WriteStartElement("title-prefix");
				output.WriteString(this.titlePrefix);
				output.WriteEndElement();

				output.WriteStartElement("title-subtitle");
				output.WriteString(this.titleSubtitle);
				output.WriteEndElement();

				output.WriteStartElement("author");
				output.WriteString(this.author);
				output.WriteEndElement();

				output.WriteStartElement("translator");
				output.WriteString(this.translator);
				output.WriteEndElement();

				output.WriteStartElement("rights-owner");
				output.WriteString(this.rightsOwner);
				output.WriteEndElement();

				output.WriteStartElement("description");
				output.WriteString(this.description);
				output.WriteEndElement();

				output.WriteStartElement("default-exercise-config");
				output.WriteString(this.defaultExerciseConfig);
				output.WriteEndElement();

				output.WriteEndElement();

				return writer.ToString();
			}
		}

		public override void Clear()
		{
			this.title = string.Empty;
			this.titlePrefix = string.Empty;
			this.titleSubtitle = string.Empty;
			// Both languages start at -1 and the creation date at DateTime.MinValue; ToXml writes
			// these values as they are if Parse never replaced them.
			this.languageSource = -1;
			this.languageTaught = -1;
			this.createDate = DateTime.MinValue;
			this.author = string.Empty;
			this.translator = string.Empty;
			this.rightsOwner = string.Empty;
			this.description = string.Empty;
			this.defaultExerciseConfig = string.Empty;
			this.version = new Version(1, 0, 0);
			this.type = DORDANOR.data.course.COURSE_TYPE.REGULAR;
			// modified is inherited and is reset here together with this class's own fields.
			this.modified = DateTime.MinValue;
		}
	}
}
