/*
 * Holds the archive element's URL, hash and expected byte length, plus the course element; the
 * course object is created once and cannot be replaced.
 */
namespace DORDANOR.Controllers.Course
{
    public class XmlTagArchive
    {
        public string Url { get; set; }
        public string Hash { get; set; }
        public long Length { get; set; }
        public XmlTagCourse Course { get; }
        public XmlTagArchive()
        {
            this.Url = string.Empty;
            this.Hash = string.Empty;
            this.Course = new XmlTagCourse();
        }
    }
}
