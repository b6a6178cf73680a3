using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DORDANOR.Utils {
    /// <summary>
    /// MD5 hashes as lower-case hex text, the form of the course manifests.
    /// </summary>
    public static class MD5Helper {
        public static string ComputeMD5HashString(byte[] data) {
            // A new instance per call keeps concurrent calls apart.
            using (MD5 md5 = MD5.Create())
                return ToHashString(md5.ComputeHash(data));
        }

        public static string ComputeMD5HashString(Stream s) {
            // Hashes from the stream's current position to its end. The stream is neither rewound
            // nor closed.
            using (MD5 md5 = MD5.Create())
                return ToHashString(md5.ComputeHash(s));
        }

        public static string ComputeMD5HashString(string filePath) {
            using (Stream s = File.OpenRead(filePath))
                return ComputeMD5HashString(s);
        }

        public static string ToHashString(byte[] hash) {
            var sb = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
