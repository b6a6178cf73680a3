namespace DORDANOR.Controllers.Course.Synchronization {
    using System;
    using System.Xml;

    using Model.Core;
    using Model.Databases.Entities;

    using Utils.Converters;
    using Utils.Compression;

    /// <summary>
    /// Base XmlTag class.
    /// </summary>
    public abstract class XmlTag {
        /// <summary>
        /// Tag name.
        /// </summary>
        protected string name;

        /// <summary>
        /// Modified.
        /// </summary>
        protected DateTime modified;

        /// <summary>
        /// XML date format.
        /// </summary>
        public static readonly string DATE_FORMAT = @"yyyy-MM-dd";

        /// <summary>
        /// XML date-time format.
        /// </summary>
        public static readonly string DATE_TIME_FORMAT = @"yyyy-MM-ddTHH:mm:sszzz";

        /// <summary>
        /// Gets tag name.
        /// </summary>
        public string Name {
            get { return this.name; }
        }

        /// <summary>
        /// Gets or sets Modified.
        /// </summary>
        public DateTime Modified {
            get { return this.modified; }
            set { this.modified = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlTag"/> class.
        /// </summary>
        /// <param name="name">Tag name.</param>
        protected XmlTag(string name) {
            // A null name becomes empty, so Name never returns null.
            this.name = name ?? string.Empty;
            // DateTime.MinValue marks a tag whose modified time has not been set or parsed.
            this.modified = DateTime.MinValue;
        }

        /// <summary>
        /// Parses object from XML.
        /// </summary>
        /// <param name="reader">XmlTextReader object to read.</param>
        public abstract void Parse(XmlTextReader reader);

        /// <summary>
        /// Transforms object to XML.
        /// </summary>
        /// <returns>An XML string.</returns>
        public abstract string ToXml();

        /// <summary>
        /// Clears tag.
        /// </summary>
        public abstract void Clear();
    }


    /// <summary>
    /// Represents drill XmlTag.
    /// </summary>
    internal class XmlTagDrill : XmlTag {
        /// <summary>
        /// Days in format <see cref="DateInDays.INITIAL_DATE"/>.
        /// </summary>
        private int date;

        /// <summary>
        /// Number of incorrect answers.
        /// </summary>
        private int counter;

        /// <summary>
        /// Indicates whether the drill is done for current day.
        /// </summary>
        private bool done;

        /// <summary>
        /// Page number of the drill.
        /// </summary>
        private int pageNumber;

        /// <summary>
        /// Gets or sets Days in format <see cref="DateInDays.INITIAL_DATE"/>.
        /// </summary>
        public int Date {
            get { return this.date; }
            set { this.date = value; }
        }

        /// <summary>
        /// Gets or sets number of incorrect answers.
        /// </summary>
        public int Counter {
            get { return this.counter; }
            set { this.counter = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the drill is done for current day.
        /// </summary>
        public bool Done {
            get { return this.done; }
            set { this.done = value; }
        }

        /// <summary>
        /// Gets or sets Page number of the drill.
        /// </summary>
        public int PageNumber {
            get { return this.pageNumber; }
            set { this.pageNumber = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlTagDrill"/> class.
        /// </summary>
        public XmlTagDrill() : base("drill") {
            this.Clear();
        }

        /// <summary>
        /// Parses tag from XML.
        /// </summary>
        /// <param name="reader">XmlTextReader object to read.</param>
        public override void Parse(XmlTextReader reader) {
            // Parse must be called with the reader on this tag's own start element; any other
            // position leaves the tag unchanged.
            if (reader == null || reader.Name != this.name)
                return;

            // A missing attribute keeps the value set by Clear rather than failing. Modified is
            // read with culture-dependent DateTime.Parse, while ToXml writes it with
            // DATE_TIME_FORMAT.
            string attr = reader.GetAttribute("modified");
            if (attr != null)
                this.modified = DateTime.Parse(attr);

            attr = reader.GetAttribute("page-number");
            if (attr != null)
                this.pageNumber = XmlConvert.ToInt32(attr);

            attr = reader.GetAttribute("counter");
            if (attr != null)
                this.counter = XmlConvert.ToInt32(attr);

            attr = reader.GetAttribute("done");
            if (attr != null)
                this.done = XmlConvert.ToBoolean(attr);

            attr = reader.GetAttribute("date");
            if (attr != null) {
                // Dates go over the wire as yyyy-MM-dd but are held as a day count; ToXml turns
                // them back with DateInDays.FromDays.
                var date = XmlConvert.ToDateTime(attr, DATE_FORMAT);
                this.date = DateInDays.ToDays(date);
            }
        }

        /// <summary>
        /// Transforms object to XML.
        /// </summary>
        /// <returns>An XML string.</returns>
        public override string ToXml() {
            // Attribute order does not matter to Parse, which reads each attribute by name.
            return string.Format("<drill page-number=\"{0}\" modified=\"{1}\" date=\"{2}\" " +
                                 "done=\"{3}\" counter=\"{4}\" />",
                this.pageNumber, this.modified.ToString(DATE_TIME_FORMAT),
                DateInDays.FromDays(this.date).ToString(DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture),
                this.done ? "true" : "false", this.counter);
        }

        /// <summary>
        /// Clears tag.
        /// </summary>
        public override void Clear() {
            // Zero-day dates and MinValue are the defaults that Parse keeps when an attribute is
            // missing.
            this.date = 0;
            this.counter = 0;
            this.done = false;
            this.pageNumber = 0;

            this.modified = DateTime.MinValue;
        }
    }


    /// <summary>
    /// Represents learned course XmlTag.
    /// </summary>
    internal class XmlTagLearnedCourse : XmlTag {
        /// <summary>
        /// Last learned page number in unit tree.
        /// </summary>
        private int lastPageNum;

        /// <summary>
        /// Seleted by user unit number.
        /// </summary>
        private int selectedUnitNum;

        /// <summary>
        /// Tree number.
        /// </summary>
        private short treeNumber;

        /// <summary>
        /// Revision of the OptRec and LastPageNum.
        /// </summary>
        private long revision;

        /// <summary>
        /// Optimization unit tree.
        /// </summary>
        private OptimizationRecord optRec;

        /// <summary>
        /// Gets or sets last learned page number in unit tree.
        /// </summary>
        public int LastPageNum {
            get { return this.lastPageNum; }
            set { this.lastPageNum = value; }
        }

        /// <summary>
        /// Gets or sets seleted by user unit number.
        /// </summary>
        public int SelectedUnitNum {
            get { return this.selectedUnitNum; }
            set { this.selectedUnitNum = value; }
        }

        /// <summary>
        /// Gets or sets tree number.
        /// </summary>
        public short TreeNumber {
            get { return this.treeNumber; }
            set { this.treeNumber = value; }
        }

        /// <summary>
        /// Gets or sets revision of the OptRec and LastPageNum.
        /// </summary>
        public long Revision {
            get { return this.revision; }
            set { this.revision = value; }
        }

        /// <summary>
        /// Gets or sets Optimization unit tree.
        /// </summary>
        public OptimizationRecord OptRec {
            get { return this.optRec; }
            set { this.optRec = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlTagLearnedCourse"/> class.
        /// </summary>
        public XmlTagLearnedCourse() : base("learned-course") {
            this.Clear();
        }

        /// <summary>
        /// Parses tag from XML.
        /// </summary>
        /// <param name="reader">XmlTextReader object to read.</param>
        public override void Parse(XmlTextReader reader) {
            if (reader == null || reader.Name != this.name)
                return;

            string attr = reader.GetAttribute("modified");
            if (attr != null)
                this.modified = DateTime.Parse(attr);

            attr = reader.GetAttribute("tree-number");
            if (attr != null)
                this.treeNumber = XmlConvert.ToInt16(attr);

            attr = reader.GetAttribute("revision");
            if (attr != null)
                this.revision = XmlConvert.ToInt64(attr);

            attr = reader.GetAttribute("last-page-number");
            if (attr != null)
                this.lastPageNum = XmlConvert.ToInt32(attr);

            attr = reader.GetAttribute("selected-unit-number");
            if (attr != null)
                this.selectedUnitNum = XmlConvert.ToInt32(attr);

            // ReadToDescendant moves the reader into the element's children. An empty opt-rec
            // decodes to zero bytes, which leaves optRec as null.
            if (reader.ReadToDescendant("opt-rec")) {
                var optRecBits = Convert.FromBase64String(reader.ReadString());
                if (optRecBits.Length > 0) {
                    // Decoding reverses ToXml: Base64, then Deflate decompression, then
                    // deserialization.
                    optRecBits = DeflateCompressor.Decompress(optRecBits);
                    this.optRec = OptimizationRecordSerializer.Deserialize(optRecBits);
                }
            }
        }

        /// <summary>
        /// Transforms object to XML.
        /// </summary>
        /// <returns>An XML string.</returns>
        public override string ToXml() {
            // A null optRec is written as an empty opt-rec element, which Parse reads back as
            // null.
            string xmlOptRec = string.Empty;
            if (this.optRec != null) {
                var btOptRec = OptimizationRecordSerializer.Serialize(this.optRec);
                var encBtOptRec = DeflateCompressor.Compress(btOptRec);

                xmlOptRec = Convert.ToBase64String(encBtOptRec);
            }

            // The opt-rec text is Base64 and needs no XML escaping; the other values are numbers
            // or a formatted date.
            return string.Format("<learned-course revision=\"{0}\" tree-number=\"{1}\" last-page-number=\"{2}\" " +
                                 "selected-unit-number=\"{3}\" modified=\"{4}\">" +
                                 "<opt-rec>{5}</opt-rec>" +
                                 "</learned-course>",
                this.revision, this.treeNumber, this.lastPageNum,
                this.selectedUnitNum, this.modified.ToString(DATE_TIME_FORMAT), xmlOptRec);
        }

        /// <summary>
        /// Clears tag.
        /// </summary>
        public override void Clear() {
            this.revision = 0;
            this.treeNumber = 0;
            this.optRec = null;
            this.lastPageNum = 0;
            this.selectedUnitNum = 0;
            this.modified = DateTime.MinValue;
        }
    }


    /// <summary>
    /// Represents learned page XmlTag.
    /// </summary>
    internal class XmlTagLearnedPage : XmlTag {
        /// <summary>
        /// Days in format <see cref="DateInDays.INITIAL_DATE"/>.
        /// </summary>
        private int date;

        /// <summary>
        /// Number of the page.
        /// </summary>
        private int pageNumber;

        /// <summary>
        /// Gets or sets days in format <see cref="DateInDays.INITIAL_DATE"/>.
        /// </summary>
        public int Date {
            get { return this.date; }
            set { this.date = value; }
        }

        /// <summary>
        /// Gets or sets Number of the page.
        /// </summary>
        public int PageNumber {
            get { return this.pageNumber; }
            set { this.pageNumber = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlTagLearnedPage"/> class.
        /// </summary>
        public XmlTagLearnedPage() : base("learned-page") {
            this.Clear();
        }

        /// <summary>
        /// Parses tag from XML.
        /// </summary>
        /// <param name="reader">XmlTextReader object to read.</param>
        public override void Parse(XmlTextReader reader) {
            if (reader == null || reader.Name != this.name)
                return;

            string attr = reader.GetAttribute("modified");
            if (attr != null)
                this.modified = DateTime.Parse(attr);

            // Dates go over the wire as yyyy-MM-dd but are held as a day count.
            attr = reader.GetAttribute("date");
            if (attr != null) {
                var date = XmlConvert.ToDateTime(attr, DATE_FORMAT);
                this.date = DateInDays.ToDays(date);
            }

            attr = reader.GetAttribute("page-number");
            if (attr != null)
                this.pageNumber = XmlConvert.ToInt32(attr);
        }

        /// <summary>
        /// Transforms object to XML.
        /// </summary>
        /// <returns>An XML string.</returns>
        public override string ToXml() {
            return string.Format("<learned-page page-number=\"{0}\" date=\"{1}\" modified=\"{2}\" />",
                this.pageNumber, DateInDays.FromDays(this.date).ToString(DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture),
                this.modified.ToString(DATE_TIME_FORMAT));
        }

        /// <summary>
        /// Clears tag.
        /// </summary>
        public override void Clear() {
            this.date = 0;
            this.pageNumber = 0;

            this.modified = DateTime.MinValue;
        }
    }


    /// <summary>
    /// Represents page content XmlTag.
    /// </summary>
    internal class XmlTagPageContent : XmlTag {
        /// <summary>
        /// Number of a page.
        /// </summary>
        private int pageNumber;

        /// <summary>
        /// Lesson title.
        /// </summary>
        private string lessonTitle;

        /// <summary>
        /// Page question title.
        /// </summary>
        private string questionTitle;

        /// <summary>
        /// English page question title.
        /// </summary>
        private string questionTitleEn;

        /// <summary>
        /// Chapter title.
        /// </summary>
        private string chapterTitle;

        /// <summary>
        /// Page question.
        /// </summary>
        private string question;

        /// <summary>
        /// English page question.
        /// </summary>
        private string questionEn;

        /// <summary>
        /// Page answer.
        /// </summary>
        private string answer;

        /// <summary>
        /// English page answer.
        /// </summary>
        private string answerEn;

        /// <summary>
        /// Page speech.
        /// </summary>
        private string speech;

        /// <summary>
        /// Gets or sets number of a page.
        /// </summary>
        public int PageNumber {
            get { return this.pageNumber; }
            set { this.pageNumber = value; }
        }

        /// <summary>
        /// Gets or sets lesson title.
        /// </summary>
        public string LessonTitle {
            get { return this.lessonTitle; }
            set { this.lessonTitle = value; }
        }

        /// <summary>
        /// Gets or sets page question title.
        /// </summary>
        public string QuestionTitle {
            get { return this.questionTitle; }
            set { this.questionTitle = value; }
        }

        /// <summary>
        /// Gets or sets english page question title.
        /// </summary>
        public string QuestionTitleEn {
            get { return this.questionTitleEn; }
            set { this.questionTitleEn = value; }
        }

        /// <summary>
        /// Gets or sets chapter title.
        /// </summary>
        public string ChapterTitle {
            get { return this.chapterTitle; }
            set { this.chapterTitle = value; }
        }

        /// <summary>
        /// Gets or sets page question.
        /// </summary>
        public string Question {
            get { return this.question; }
            set { this.question = value; }
        }

        /// <summary>
        /// Gets or sets english page question.
        /// </summary>
        public string QuestionEn {
            get { return this.questionEn; }
            set { this.questionEn = value; }
        }

        /// <summary>
        /// Gets or sets page answer.
        /// </summary>
        public string Answer {
            get { return this.answer; }
            set { this.answer = value; }
        }

        /// <summary>
        /// Gets or sets english page answer.
        /// </summary>
        public string AnswerEn {
            get { return this.answerEn; }
            set { this.answerEn = value; }
        }

        /// <summary>
        /// Gets or sets page speech.
        /// </summary>
        public string Speech {
            get { return this.speech; }
            set { this.speech = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlTagPageContent"/> class.
        /// </summary>
        public XmlTagPageContent() : base("page-content") {
            this.Clear();
        }

        /// <summary>
        /// Parses tag from XML.
        /// </summary>
        /// <param name="reader">XmlTextReader object to read.</param>
        public override void Parse(XmlTextReader reader) {
            if (reader == null || reader.Name != this.name)
                return;

            var attr = reader.GetAttribute("modified");
            if (attr != null)
                this.modified = DateTime.Parse(attr);

            attr = reader.GetAttribute("page-number");
            if (attr != null)
                this.pageNumber = XmlConvert.ToInt32(attr);

            // Reads child elements until this tag's end element. If that end is never found, it
            // reads on to the end of the document.
            while (reader.Read()) {
                // Empty child elements are skipped, so the field keeps its cleared empty-string
                // value.
                if (reader.IsEmptyElement)
                    continue;

                switch (reader.NodeType) {
                    case XmlNodeType.Element: {
                            // Unknown child names are ignored; speech is never read here.
                            switch(reader.Name) {
                                case "lesson-title":
                                    this.lessonTitle = reader.ReadString();
                                    break;
                                case "question-title":
                                    this.questionTitle = reader.ReadString();
                                    break;
                                case "question-title-en":
                                    this.questionTitleEn = reader.ReadString();
                                    break;
                                case "chapter-title":
                                    this.chapterTitle = reader.ReadString();
                                    break;
                                case "question":
                                    this.question = reader.ReadString();
                                    break;
                                case "question-en":
                                    this.questionEn = reader.ReadString();
                                    break;
                                case "answer":
                                    this.answer = reader.ReadString();
                                    break;
                                case "answer-en":
                                    this.answerEn = reader.ReadString();
                                    break;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == this.name)
                            return;

                        break;
                }
            }
        }

        /// <summary>
        /// Transforms object to XML.
        /// </summary>
        /// <returns>An XML string.</returns>
        public override string ToXml() {
            // XmlTextWriter escapes the titles, questions and answers, unlike the string.Format
            // used by the other tags. Speech is not written.
            using (System.IO.StringWriter buffer = new System.IO.StringWriter()) {
                using (XmlTextWriter w = new XmlTextWriter(buffer)) {
                    w.WriteStartElement("page-content");
                    w.WriteAttributeString("page-number", this.pageNumber.ToString());
                    w.WriteAttributeString("modified", this.modified.ToString(DATE_TIME_FORMAT));

                    w.WriteStartElement("lesson-title");
                    w.WriteString(this.lessonTitle);
                    w.WriteEndElement();

                    w.WriteStartElement("question-title");
                    w.WriteString(this.questionTitle);
                    w.WriteEndElement();

                    w.WriteStartElement("question-title-en");
                    w.WriteString(this.questionTitleEn);
                    w.WriteEndElement();

                    w.WriteStartElement("chapter-title");
                    w.WriteString(this.chapterTitle);
                    w.WriteEndElement();

                    w.WriteStartElement("question");
                    w.WriteString(this.question);
                    w.WriteEndElement();

                    w.WriteStartElement("question-en");
                    w.WriteString(this.questionEn);
                    w.WriteEndElement();

                    w.WriteStartElement("answer");
                    w.WriteString(this.answer);
                    w.WriteEndElement();

                    w.WriteStartElement("answer-en");
                    w.WriteString(this.answerEn);
                    w.WriteEndElement();

                    w.WriteEndElement();
                    // The buffer is read before the writer is disposed; the end element was
                    // written explicitly, so the text is complete.
                    return buffer.ToString();
                }
            }
        }

        /// <summary>
        /// Clears tag.
        /// </summary>
        public override void Clear() {
            this.pageNumber = 0;
            // Text fields are reset to empty, not null, so WriteString always gets a string.
            this.lessonTitle = string.Empty;
            this.questionTitle = string.Empty;
            this.questionTitleEn = string.Empty;
            this.chapterTitle = string.Empty;
            this.question = string.Empty;
            this.questionEn = string.Empty;
            this.answer = string.Empty;
            this.answerEn = string.Empty;
            this.speech = string.Empty;

            this.modified = DateTime.MinValue;
        }
    }


    /// <summary>
    /// XML enumerator of XmlTag.
    /// </summary>
    /// <typeparam name="T">Required XmlTag.</typeparam>
    internal class XmlTagCourseEnumerator<T> : System.Collections.Generic.IEnumerable<T>
        where T : XmlTag, new() {
        /// <summary>
        /// Course's XML.
        /// </summary>
        private string courseXml;

        /// <summary>
        /// Tag name.
        /// </summary>
        private string tagName;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlTagCourseEnumerator{T}"/> class.
        /// </summary>
        /// <param name="courseXml">Course's XML.</param>
        public XmlTagCourseEnumerator(string courseXml) {
            this.courseXml = courseXml;
            // A throwaway instance supplies the tag name, which is why T needs a parameterless
            // constructor.
            this.tagName = new T().Name;
        }

        /// <summary>
        /// Gets the appropriate enumerator.
        /// </summary>
        /// <returns>Enumerator of the requested type.</returns>
        public System.Collections.Generic.IEnumerator<T> GetEnumerator() {
            // The XML is reparsed on every enumeration, and tags are yielded lazily while the
            // reader stays open.
            using (var sr = new System.IO.StringReader(this.courseXml))
            using (var r = new System.Xml.XmlTextReader(sr)) {
                r.WhitespaceHandling = WhitespaceHandling.None;
                r.DtdProcessing = DtdProcessing.Ignore;

                while(r.Read()) {
                    // Tags are matched by name at any depth, so a tag nested inside another
                    // element is also returned.
                    if (r.NodeType == XmlNodeType.Element && r.Name == this.tagName) {
                        var tag = new T();
                        // Parse may move the reader forward; the next Read carries on from that
                        // position.
                        tag.Parse(r);

                        yield return tag;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the appropriate enumerator.
        /// </summary>
        /// <returns>Enumerator of the requested type.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }
    }


    /// <summary>
    /// XmlTag parser.
    /// </summary>
    internal static class XmlTagParser {
        /// <summary>
        /// Indicates whether specific XML file is empty.
        /// Empty XML is considered the one which doesn't have any XmlTag in it or Modified attribute.
        /// </summary>
        /// <param name="xmlFilePath">XML file path to test.</param>
        /// <returns>True if the file is empty, otherwise False.</returns>
        public static bool IsEmpty(string xmlFilePath) {
            // A missing path or file counts as empty.
            if (string.IsNullOrEmpty(xmlFilePath) || !System.IO.File.Exists(xmlFilePath))
                return true;

            using (var stream = System.IO.File.OpenRead(xmlFilePath))
            using (var reader = new XmlTextReader(stream)) {
                reader.WhitespaceHandling = WhitespaceHandling.None;
                reader.DtdProcessing = DtdProcessing.Ignore;
                reader.Namespaces = false;

                while (reader.Read()) {
                    if (reader.NodeType == XmlNodeType.Element) {
                        switch (reader.Name) {
                            // A course element counts as content only when it has a modified
                            // attribute; a bare course element does not.
                            case "course":
                                var modifiedAttr = reader.GetAttribute("modified");
                                if (modifiedAttr != null)
                                    return false;
                                break;

                            // Any one of these elements means the file has content, so the scan
                            // stops at the first match.
                            case "learned-course":
                            case "learned-page":
                            case "repetition":
                            case "repetition-history":
                            case "drill":
                            case "tree":
                            case "page":
                            case "page-content":
                            case "file":
                            case "note":
                            case "calendar-day":
                            case "learned-page-configuration":
                            case "learned-course-configuration":
                                return false;
                        }
                    }
                }

                // Reached only when the whole file was read without finding either condition.
                return true;
            }
        }
    }


    /// <summary>
    /// Represents repetition XmlTag.
    /// </summary>
    internal class XmlTagRepetition : XmlTag {
        /// <summary>
        /// Page number.
        /// </summary>
        private int pageNumber;

        /// <summary>
        /// Last repetition date.
        /// </summary>
        private int lastRepetition;

        /// <summary>
        /// Interval.
        /// </summary>
        private int interval;

        /// <summary>
        /// Dismissed state.
        /// </summary>
        private bool dismissed;

        /// <summary>
        /// A-factor.
        /// </summary>
        private float aFactor;

        /// <summary>
        /// U-factor.
        /// </summary>
        private float uFactor;

        /// <summary>
        /// Estimated format index.
        /// </summary>
        private float estimatedFI;

        /// <summary>
        /// Expected format index.
        /// </summary>
        private float expectedFI;

        /// <summary>
        /// Normalized grade.
        /// </summary>
        private float normalizedGrade;

        /// <summary>
        /// Category of the page.
        /// </summary>
        private short repetitionCategory;

        /// <summary>
        /// First grade.
        /// </summary>
        private short firstGrade;

        /// <summary>
        /// Last grade.
        /// </summary>
        private short lastGrade;

        /// <summary>
        /// Number of lapses.
        /// </summary>
        private short lapses;

        /// <summary>
        /// Number of repetitions.
        /// </summary>
        private short repetitions;

        /// <summary>
        /// Interval history.
        /// </summary>
        private string intervalHistory;

        /// <summary>
        /// Gets or sets page number.
        /// </summary>
        public int PageNumber {
            get { return this.pageNumber; }
            set { this.pageNumber = value; }
        }

        /// <summary>
        /// Gets or sets last repetition date.
        /// </summary>
        public int LastRepetition {
            get { return this.lastRepetition; }
            set { this.lastRepetition = value; }
        }

        /// <summary>
        /// Gets or sets interval.
        /// </summary>
        public int Interval {
            get { return this.interval; }
            set { this.interval = value; }
        }

        /// <summary>
        /// Gets or sets dismissed state.
        /// </summary>
        public bool Dismissed {
            get { return this.dismissed; }
            set { this.dismissed = value; }
        }

        /// <summary>
        /// Gets or sets a-Factor.
        /// </summary>
        public float AFactor {
            get { return this.aFactor; }
            set { this.aFactor = value; }
        }

        /// <summary>
        /// Gets or sets u-Factor.
        /// </summary>
        public float UFactor {
            get { return this.uFactor; }
            set { this.uFactor = value; }
        }

        /// <summary>
        /// Gets or sets Estimated format index.
        /// </summary>
        public float EstimatedFI {
            get { return this.estimatedFI; }
            set { this.estimatedFI = value; }
        }

        /// <summary>
        /// Gets or sets Expected format index.
        /// </summary>
        public float ExpectedFI {
            get { return this.expectedFI; }
            set { this.expectedFI = value; }
        }

        /// <summary>
        /// Gets or sets Normalized grade.
        /// </summary>
        public float NormalizedGrade {
            get { return this.normalizedGrade; }
            set { this.normalizedGrade = value; }
        }

        /// <summary>
        /// Gets or sets category of the page.
        /// </summary>
        public short RepetitionCategory {
            get { return this.repetitionCategory; }
            set { this.repetitionCategory = value; }
        }

        /// <summary>
        /// Gets or sets first grade.
        /// </summary>
        public short FirstGrade {
            get { return this.firstGrade; }
            set { this.firstGrade = value; }
        }

        /// <summary>
        /// Gets or sets last grade.
        /// </summary>
        public short LastGrade {
            get { return this.lastGrade; }
            set { this.lastGrade = value; }
        }

        /// <summary>
        /// Gets or sets number of lapses.
        /// </summary>
        public short Lapses {
            get { return this.lapses; }
            set { this.lapses = value; }
        }

        /// <summary>
        /// Gets or sets number of repetitions.
        /// </summary>
        public short Repetitions {
            get { return this.repetitions; }
            set { this.repetitions = value; }
        }

        /// <summary>
        /// Gets or sets interval history.
        /// </summary>
        public string IntervalHistory {
            get { return this.intervalHistory; }
            set { this.intervalHistory = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlTagRepetition"/> class.
        /// </summary>
        public XmlTagRepetition() : base("repetition") {
            this.Clear();
        }

        /// <summary>
        /// Parses tag from XML.
        /// </summary>
        /// <param name="reader">XmlTextReader object to read.</param>
        public override void Parse(XmlTextReader reader) {
            if (reader == null || reader.Name != this.name)
                return;

            var attr = reader.GetAttribute("modified");
            if (attr != null)
                this.modified = DateTime.Parse(attr);

            attr = reader.GetAttribute("page-number");
            if (attr != null)
                this.pageNumber = XmlConvert.ToInt32(attr);

            // last-repetition is sent as a date but stored as a day count, like drill dates.
            attr = reader.GetAttribute("last-repetition");
            if (attr != null) {
                var lr = XmlConvert.ToDateTime(attr, DATE_FORMAT);
                this.lastRepetition = DateInDays.ToDays(lr);
            }

            attr = reader.GetAttribute("interval");
            if (attr != null)
                this.interval = XmlConvert.ToInt32(attr);

            attr = reader.GetAttribute("dismissed");
            if (attr != null)
                this.dismissed = XmlConvert.ToBoolean(attr);

            attr = reader.GetAttribute("a-factor");
            if (attr != null)
                this.aFactor = XmlConvert.ToSingle(attr);

            attr = reader.GetAttribute("u-factor");
            if (attr != null)
                this.uFactor = XmlConvert.ToSingle(attr);

            attr = reader.GetAttribute("estimated-fi");
            if (attr != null)
                this.estimatedFI = XmlConvert.ToSingle(attr);

            attr = reader.GetAttribute("expected-fi");
            if (attr != null)
                this.expectedFI = XmlConvert.ToSingle(attr);

            attr = reader.GetAttribute("normalized-grade");
            if (attr != null)
                this.normalizedGrade = XmlConvert.ToSingle(attr);

            attr = reader.GetAttribute("repetitions-category");
            if (attr != null)
                this.repetitionCategory = XmlConvert.ToInt16(attr);

            attr = reader.GetAttribute("first-grade");
            if (attr != null)
                this.firstGrade = XmlConvert.ToInt16(attr);

            attr = reader.GetAttribute("last-grade");
            if (attr != null)
                this.lastGrade = XmlConvert.ToInt16(attr);

            attr = reader.GetAttribute("lapses");
            if (attr != null)
                this.lapses = XmlConvert.ToInt16(attr);

            attr = reader.GetAttribute("repetitions");
            if (attr != null)
                this.repetitions = XmlConvert.ToInt16(attr);

            attr = reader.GetAttribute("interval-history");
            // interval-history is kept as the raw attribute text.
            if (attr != null)
                this.intervalHistory = attr;
        }

        /// <summary>
        /// Transforms object to XML.
        /// </summary>
        /// <returns>An XML string.</returns>
        public override string ToXml() {
            // Floats are written with the invariant culture so that XmlConvert.ToSingle can read
            // them back. interval-history is written as raw text without XML escaping.
            return string.Format("<repetition page-number=\"{0}\" modified=\"{1}\" last-repetition=\"{2}\" interval=\"{3}\" dismissed=\"{4}\" " +
                                 "a-factor=\"{5}\" u-factor=\"{6}\" estimated-fi=\"{7}\" expected-fi=\"{8}\" normalized-grade=\"{9}\" " +
                                 "repetitions-category=\"{10}\" first-grade=\"{11}\" last-grade=\"{12}\" lapses=\"{13}\" repetitions=\"{14}\" " +
                                 "interval-history =\"{15}\" />", 
                this.pageNumber, this.modified.ToString(DATE_TIME_FORMAT), DateInDays.FromDays(this.lastRepetition).ToString(DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture),
                this.interval, this.dismissed? "true" : "false", this.aFactor.ToString(System.Globalization.CultureInfo.InvariantCulture), 
                this.uFactor.ToString(System.Globalization.CultureInfo.InvariantCulture), this.estimatedFI.ToString(System.Globalization.CultureInfo.InvariantCulture), 
                this.expectedFI.ToString(System.Globalization.CultureInfo.InvariantCulture), this.normalizedGrade.ToString(System.Globalization.CultureInfo.InvariantCulture), 
                this.repetitionCategory, this.firstGrade, this.lastGrade, this.lapses, this.repetitions, this.intervalHistory);
        }

        /// <summary>
        /// Clears tag.
        /// </summary>
        public override void Clear() {
            this.pageNumber = 0;
            this.lastRepetition = 0;
            this.interval = 0;
            this.dismissed = false;
            // The a-factor and first grade reset to EntityRepetition defaults, not zero; Parse
            // keeps these when the attributes are missing.
            this.aFactor = EntityRepetition.DEF_AFACTOR;
            this.firstGrade = EntityRepetition.DEF_FIRSTGRADE;

            this.lastGrade = 0;
            this.uFactor = 0;
            this.estimatedFI = 0;
            this.expectedFI = 0;
            this.normalizedGrade = 0;
            this.repetitionCategory = 0;
            this.lapses = 0;
            this.repetitions = 0;
            this.intervalHistory = string.Empty;

            this.modified = DateTime.MinValue;
        }
    }
}
