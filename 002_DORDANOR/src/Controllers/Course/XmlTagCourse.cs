/*
 * Holds the course GUID and its file entries; the file list is created once and filled by
 * StorageXmlParser.
 */
using System.Collections.Generic;
namespace DORDANOR.Controllers.Course
{
    public class XmlTagCourse
    {
        public string Guid { get; set; }
        public List<XmlTagFile> Files { get; }
        public XmlTagCourse()
        {
            this.Guid = string.Empty;
            this.Files = new List<XmlTagFile>();
        }
    }
}
