/*
 * Describes one file inside the archive: its page, its byte offset and length within the archive,
 * its hash and its path.
 */
namespace DORDANOR.Controllers.Course
{
    public class XmlTagFile
    {
        public int PageNumber { get; set; }
        public long Offset { get; set; }
        public long Length { get; set; }
        public string Hash { get; set; }
        public string Path { get; set; }
        public XmlTagFile()
        {
            this.Hash = string.Empty;
            this.Path = string.Empty;
        }
        /// <summary>
        /// Rejects offsets inside the header, non-positive lengths, negative pages and empty hash
        /// or path; for example, a length of 0 always fails.
        /// </summary>
        public bool IsValid()
        {
            if (PageNumber < 0 || Offset < LearnedCourseStorage.ARCH_HEADER_SIZE || Length <= 0)
            {
                return false;
            }
            if (string.IsNullOrEmpty(Hash) || string.IsNullOrEmpty(Path))
            {
                return false;
            }
            return true;
        }
    }
}
