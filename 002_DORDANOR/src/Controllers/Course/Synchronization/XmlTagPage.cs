/*
 * Reads and writes the page element of the synchronization XML. Parse copies attributes from a
 * reader positioned on a page element into typed fields, and ToXml writes all fields back as one
 * self-closing element. Clear restores the defaults the constructor also uses. Parse changes only
 * attributes that are present, so reusing an instance without Clear keeps the old values for
 * missing attributes.
 */
using System;
using System.Xml;

using DORDANOR.data;
using DORDANOR.data.course.items;
using DORDANOR.data.files.helpers;


namespace DORDANOR.Controllers.Course.Synchronization
{
    /// <summary>
    /// Uses name and modified from the base XmlTag; name is "page" here.
    /// </summary>
    internal class XmlTagPage : XmlTag
    {
        int number;
        ITEM_TYPE type;
        CONTENT_TYPE contentType;
        ITEM_TAG tag;
        string pageName;
        string keywords;
        int lockedBy;
        ITEM_LEVEL level;
        bool disabled;

        #region Props

        /// <summary>
        /// Only a page with a non-zero number is kept apart from another by Number; 0 is the
        /// cleared default.
        /// </summary>
        public int Number
        {
            get { return number; }
            set { number = value; }
        }

        public ITEM_TYPE Type
        {
            get { return type; }
            set { type = value; }
        }

        public CONTENT_TYPE ContentType
        {
            get { return contentType; }
            set { contentType = value; }
        }

        public ITEM_TAG Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public string PageName
        {
            get { return pageName; }
            set { pageName = value; }
        }

        public string Keywords
        {
            get { return keywords; }
            set { keywords = value; }
        }

        public int LockedBy
        {
            get { return lockedBy; }
            set { lockedBy = value; }
        }

        public ITEM_LEVEL Level
        {
            get { return level; }
            set { level = value; }
        }

        public bool Disabled
        {
            get { return disabled; }
            set { disabled = value; }
        }

        #endregion

        #region Init

        public XmlTagPage() : base("page")
        {
            this.Clear();
        }

        #endregion

        /// <summary>
        /// Returns without change if the reader is null or on a different element, so callers may
        /// pass any node.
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
                // Parsed with DateTime.Parse under the current culture, while ToXml writes with
                // XmlTag.DATE_TIME_FORMAT; the two must stay readable by each other.
                this.modified = DateTime.Parse(val);
            }

            val = reader.GetAttribute("number");
            if (val != null)
            {
                // XmlConvert.ToInt32 throws on a malformed or out-of-range number, and the
                // exception reaches the caller.
                this.number = XmlConvert.ToInt32(val);
            }

            val = reader.GetAttribute("type");
            if (val != null)
            {
                this.type = ItemType.FromString(val);
            }

            val = reader.GetAttribute("content-type");
            if (val != null)
            {
                this.contentType = ItemContentType.FromString(val);
            }

            val = reader.GetAttribute("tag");
            if (val != null)
            {
                this.tag = ItemTag.FromString(val);
            }

            val = reader.GetAttribute("name");
            if (val != null)
            {
                // Names and keywords are trimmed here and escaped on output, so leading and
                // trailing spaces do not survive a round trip.
                this.pageName = val.Trim();
            }

            val = reader.GetAttribute("level");
            if (val != null)
            {
                this.level = ItemLevel.FromString(val);
            }

            val = reader.GetAttribute("keywords");
            if (val != null)
            {
                this.keywords = val.Trim();
            }

            val = reader.GetAttribute("locked-by");
            if (val != null)
            {
                this.lockedBy = XmlConvert.ToInt32(val);
            }

            val = reader.GetAttribute("disabled");
            if (val != null)
            {
                // XmlConvert accepts "true", "false", "1" and "0"; ToXml always writes the word
                // form.
                this.disabled = XmlConvert.ToBoolean(val);
            }
        }

        /// <summary>
        /// Every field is written even when it still holds its default, so a cleared page
        /// serializes with number 0 and the modified time MinValue.
        /// </summary>
        public override string ToXml()
        {
            return $@"<page number=""{number}"" type=""{ItemType.ToString(type)}"" content-type=""{ItemContentType.ToString(contentType)}"" name=""{XmlHelper.escapeEntities(pageName)}"" tag=""{ItemTag.ToString(tag)}"" locked-by=""{lockedBy}"" level=""{ItemLevel.ToString(level)}"" keywords=""{XmlHelper.escapeEntities(keywords)}"" disabled=""{(disabled ? "true" : "false")}"" modified=""{modified.ToString(XmlTag.DATE_TIME_FORMAT)}"" />";
        }

        /// <summary>
        /// Sets the defaults used for attributes a parsed element leaves out, for example content
        /// type SMXML and type EXERCISE_REPEATIBLE.
        /// </summary>
        public override void Clear()
        {
            this.number = 0;
            this.pageName = string.Empty;
            this.contentType = CONTENT_TYPE.SMXML;
            this.keywords = string.Empty;
            this.level = ITEM_LEVEL.UNDEFINED;
            this.type = ITEM_TYPE.EXERCISE_REPEATIBLE;
            this.tag = ITEM_TAG.UNDEFINED;
            this.lockedBy = 0;
            this.disabled = false;
            this.modified = DateTime.MinValue;
        }

    }
}
