using System;
using System.Xml;
using XmlWriter = System.Xml.XmlWriter;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /// <summary>
    /// Xml tag with learned course configuration data.
    /// </summary>
    internal class XmlTagLearnedCourseConfiguration : XmlTag
    {
        private int repetitionsPerDay;
        private int pagesPerDay;
        private string exercisesConfiguration;

        public int RepetitionsPerDay
        {
            get { return repetitionsPerDay; }
            set { repetitionsPerDay = value; }
        }

        public int PagesPerDay
        {
            get { return pagesPerDay; }
            set { pagesPerDay = value; }
        }

        public string ExercisesConfiguration
        {
            get { return exercisesConfiguration; }
            set { exercisesConfiguration = value; }
        }

        /// <summary>
        /// Clear runs at construction so every field starts from a known default.
        /// </summary>
        public XmlTagLearnedCourseConfiguration()
            : base("learned-course-configuration")
        {
            Clear();
        }

        /// <summary>
        /// Parses the XML record and sets the passed variables.
        /// </summary>
        /// <param name="reader">Reader to be used for reading the XML.</param>
        public override void Parse(XmlTextReader reader)
        {
            // Any other element, or a null reader, leaves the fields as they are.
            if (reader == null || reader.Name != name) { return; }

            // Read modified attribute
            string modifiedAttr = reader.GetAttribute("modified");
            if (modifiedAttr != null)
            {
                // A missing attribute keeps the previous or cleared value. For modified, that is
                // DateTime.MinValue.
                modified = DateTime.Parse(modifiedAttr);
            }

            // Read repetitions per day attribute
            string repetitionPerDayAttr = reader.GetAttribute("repetitions-per-day");
            if (repetitionPerDayAttr != null)
            {
                // XmlConvert throws on a malformed number instead of falling back to a default.
                repetitionsPerDay = XmlConvert.ToInt32(repetitionPerDayAttr);
            }

            // Read pages per day attribute
            string pagesPerDayAttr = reader.GetAttribute("pages-per-day");
            if (pagesPerDayAttr != null)
            {
                pagesPerDay = XmlConvert.ToInt32(pagesPerDayAttr);
            }

            // Read exercises configuration string
            exercisesConfiguration = reader.ReadToDescendant("exercises-config") ? reader.ReadString().Trim() : string.Empty;
        }

        /// <summary>
        /// Gets the XML content of the record based on the values stored in the variables.
        /// </summary>
        /// <returns>Returns the XML string deserialized from the variables.</returns>
        public override string ToXml()
        {
            using (System.IO.StringWriter buffer = new System.IO.StringWriter())
            using (XmlTextWriter writer = new XmlTextWriter(buffer))
            {
                writer.WriteStartElement("learned-course-configuration");
                writer.WriteAttributeString("repetitions-per-day", repetitionsPerDay.ToString());
                writer.WriteAttributeString("pages-per-day", pagesPerDay.ToString());
                writer.WriteAttributeString("modified", modified.ToString(DATE_TIME_FORMAT));

                // An empty configuration writes no child element, which Parse reads back as an
                // empty string.
                if (!string.IsNullOrEmpty(exercisesConfiguration))
                {
                    writer.WriteStartElement("exercises-config");
                    writer.WriteString(exercisesConfiguration);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();

                return buffer.ToString();
            }
        }

        /// <summary>
        /// Resets the variable values of the "class instance".
        /// </summary>
        public override void Clear()
        {
            repetitionsPerDay = 0;
            pagesPerDay = 0;
            exercisesConfiguration = string.Empty;
            // MinValue makes any parsed record count as newer in a newest-change comparison.
            modified = DateTime.MinValue;
        }
    }
}
