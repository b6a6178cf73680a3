/*
 * Reads facts about an archive file on disk: the GUID from its fixed-size ASCII header, its MD5
 * hash string, and its byte length.
 */
using DORDANOR.Utils;
using System.IO;
using System.Text;
namespace DORDANOR.Controllers.Course
{
    internal class StorageHelper
    {
            public static string GetArchiveFileGuid(string archivePath)
            {
            if (!File.Exists(archivePath))
            {
                return string.Empty;
            }
            using (FileStream stream = new FileStream(archivePath, FileMode.Open, FileAccess.Read))
            {
                byte[] buffer = new byte[LearnedCourseStorage.ARCH_HEADER_SIZE];
                // Reads one header-sized block from the start of the file.
                stream.Read(buffer, 0, buffer.Length);
                // The header's ASCII text, trimmed of surrounding whitespace, is what the
                // validator compares with the course GUID.
                return Encoding.ASCII.GetString(buffer).Trim();
            }
        }
        public static string GetArchiveFileHash(string archivePath)
        {
            return MD5Helper.ComputeMD5HashString(archivePath);
        }
        public static long GetArchiveFileLength(string archivePath)
        {
            if (string.IsNullOrEmpty(archivePath))
            {
                // An empty path gives 0, but a missing file throws from FileInfo.Length.
                return 0;
            }
            return new FileInfo(archivePath).Length;
        }
    }
}
