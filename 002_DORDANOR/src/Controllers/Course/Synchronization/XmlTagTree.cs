/*
 * Reads and writes the tree element of the synchronization XML. Parse copies the guid, number,
 * name, default flag, type and modified time from a reader on a tree element. ToXml writes them
 * back as one self-closing element, and Clear resets them to defaults. Attributes missing from the
 * element leave the current values, so Clear must run before an instance is reused.
 */
using System;
using System.Xml;

using DORDANOR.data;
using DORDANOR.data.course;
using DORDANOR.data.files.helpers;
using DORDANOR.Utils.Converters;


namespace DORDANOR.Controllers.Course.Synchronization
{
    internal class XmlTagTree : XmlTag
    {
        /// <summary>
        /// Parsed with XmlConvert.ToInt16, so a value outside -32768 to 32767 throws
        /// OverflowException.
        /// </summary>
        short number;
        string guid;
        bool isDefault;
        string tocName;
        TOC_TYPE type;

        #region Props

        public short Number
        {
            get { return number; }
            set { number = value; }
        }

        public string Guid
        {
            get { return guid; }
            set { guid = value; }
        }

        public bool IsDefault
        {
            get { return isDefault; }
            set { isDefault = value; }
        }

        public string TocName
        {
            get { return tocName; }
            set { tocName = value; }
        }

        public TOC_TYPE Type
        {
            get { return type; }
            set { type = value; }
        }

        #endregion

        #region Init

        public XmlTagTree() : base("tree")
        {
            this.Clear();
        }

        #endregion

        /// <summary>
        /// Ignores a null reader or any element other than tree.
        /// </summary>
        public override void Parse(XmlTextReader reader)
        {
            if (reader == null || reader.Name != name)
            {
                return;
            }

            String val = reader.GetAttribute("modified");
            if (val != null)
            {
                this.modified = DateTime.Parse(val);
            }

            val = reader.GetAttribute("number");
            if (val != null)
            {
                this.number = XmlConvert.ToInt16(val);
            }

            val = reader.GetAttribute("guid");
            if (val != null)
            {
                // The guid and name are trimmed; only the name is escaped in ToXml.
                this.guid = val.Trim();
            }

            val = reader.GetAttribute("name");
            if (val != null)
            {
                this.tocName = val.Trim();
            }

            val = reader.GetAttribute("default");
            if (val != null)
            {
                this.isDefault = XmlConvert.ToBoolean(val);
            }

            val = reader.GetAttribute("type");
            if (val != null)
            {
                // The type text goes through EnumStringConverter both ways, so parsing and writing
                // must use the same string forms.
                this.type = EnumStringConverter.FromString<TOC_TYPE>(val);
            }
        }

        public override string ToXml()
        {
            return $@"<tree guid=""{guid}"" number=""{number}"" name=""{XmlHelper.escapeEntities(tocName)}"" default=""{(isDefault ? "true" : "false")}"" type=""{EnumStringConverter.ToString<TOC_TYPE>(type)}"" modified=""{modified.ToString(XmlTag.DATE_TIME_FORMAT)}"" />";
        }

        /// <summary>
        /// Sets IsDefault through its property, which has the same effect as setting the field.
        /// REGULAR is the type assumed when the attribute is absent.
        /// </summary>
        public override void Clear()
        {
            this.number = 0;
            this.guid = string.Empty;
            this.tocName = string.Empty;
            this.IsDefault = false;
            this.type = TOC_TYPE.REGULAR;
            this.modified = DateTime.MinValue;
        }

    }
}
