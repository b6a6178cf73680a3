/*
 * Reads and writes the tree-node element that links a page number to a tree number together with
 * the lt, rt and depth integers. Parse fills only the attributes present, ToXml writes every
 * field, and Clear zeroes them all and sets modified to MinValue. All values are plain numbers, so
 * nothing needs escaping.
 */
using System;
using System.Xml;

using DORDANOR.data.files.helpers;


namespace DORDANOR.Controllers.Course.Synchronization
{
    internal class XmlTagTreeNode : XmlTag
    {
        /// <summary>
        /// Short like XmlTagTree.Number, so both must agree on the range -32768 to 32767.
        /// </summary>
        private short treeNumber;
        private int pageNumber;
        private int lt;
        private int rt;
        private int depth;

        #region Props

        public short TreeNumber
        {
            get { return treeNumber; }
            set { treeNumber = value; }
        }

        public int PageNumber
        {
            get { return pageNumber; }
            set { pageNumber = value; }
        }

        public int LT
        {
            get { return lt; }
            set { lt = value; }
        }

        public int RT
        {
            get { return rt; }
            set { rt = value; }
        }

        public int Depth
        {
            get { return depth; }
            set { depth = value; }
        }

        #endregion

        #region Init

        public XmlTagTreeNode() : base("tree-node")
        {
            this.Clear();
        }

        #endregion

        /// <summary>
        /// Returns without change unless the reader is on a tree-node element.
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

            val = reader.GetAttribute("tree-number");
            if (val != null)
            {
                // XmlConvert.ToInt16 throws on overflow, so a tree-number above 32767 stops the
                // parse.
                this.treeNumber = XmlConvert.ToInt16(val);
            }

            val = reader.GetAttribute("page-number");
            if (val != null)
            {
                this.pageNumber = XmlConvert.ToInt32(val);
            }

            val = reader.GetAttribute("lt");
            if (val != null)
            {
                this.lt = XmlConvert.ToInt32(val);
            }

            val = reader.GetAttribute("rt");
            if (val != null)
            {
                this.rt = XmlConvert.ToInt32(val);
            }

            val = reader.GetAttribute("depth");
            if (val != null)
            {
                this.depth = XmlConvert.ToInt32(val);
            }
        }

        /// <summary>
        /// Integers are written with the current culture's default formatting; the modified time
        /// uses XmlTag.DATE_TIME_FORMAT.
        /// </summary>
        public override string ToXml()
        {
            return $@"<tree-node tree-number=""{treeNumber}"" page-number=""{pageNumber}"" lt=""{lt}"" rt=""{rt}"" depth=""{depth}"" modified=""{modified.ToString(XmlTag.DATE_TIME_FORMAT)}"" />";
        }

        /// <summary>
        /// Zero is the default for every number, so a node parsed from an element with no
        /// attributes keeps all zeros.
        /// </summary>
        public override void Clear()
        {
            this.treeNumber = 0;
            this.pageNumber = 0;
            this.lt = 0;
            this.rt = 0;
            this.depth = 0;
            this.modified = DateTime.MinValue;
        }

    }
}
