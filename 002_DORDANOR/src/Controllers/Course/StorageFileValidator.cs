/*
 * Checks a downloaded archive in order of cost. It compares the file length, then the header GUID
 * against the course GUID, then the MD5 of the whole file against the expected hash. Any mismatch
 * returns false. Hashing reports progress and stops on cancellation between reads.
 */
using DORDANOR.Utils;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
namespace DORDANOR.Controllers.Course
{
        public class StorageFileValidator
    {      public bool Validate(string storagePath, StorageDownloadContext ctx)
        {
            if (ctx == null || !ctx.IsValid())
            {
                return false;
            }
            // The controller checks that the file exists before calling this, since
            // FileInfo.Length throws for a missing file.
            if (StorageHelper.GetArchiveFileLength(storagePath) != ctx.XmlTagArchive.Length)
            {
                return false;
            }
            if (StorageHelper.GetArchiveFileGuid(storagePath) != ctx.LearnedCourse.Guid)
            {
                return false;
            }
            string hash = computeMD5Hash(storagePath, ctx.Progress, ctx.Cancel.Token);
            // string.Equals is ordinal and case-sensitive, so the expected hash must use the same
            // letter case as MD5Helper.ToHashString.
            return hash.Equals(ctx.XmlTagArchive.Hash);
        }
        private string computeMD5Hash(string path, StorageDownloadProgress progress, CancellationToken cancell)
        {
            if (!File.Exists(path))
            {
                return string.Empty;
            }
            using (MD5 md5 = MD5.Create())
            {
                using (Stream input = File.OpenRead(path))
                {
                    progress.BytesDone = 0;
                    progress.BytesTotal = input.Length;
                    md5.Initialize();
                    int bytesRead = 0;
                    byte[] buffer = new byte[8 * 1024];
                    while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Checked after each read, so a cancel takes effect within one 8 KiB
                        // block.
                        cancell.ThrowIfCancellationRequested();
                        md5.TransformBlock(buffer, 0, bytesRead, null, 0);
                        // Progress counts bytes hashed, for example reaching 16384 after two full
                        // buffers.
                        progress.BytesDone += bytesRead;
                    }
                    // An empty final block completes the digest after all data went through
                    // TransformBlock.
                    md5.TransformFinalBlock(buffer, 0, 0);
                    return MD5Helper.ToHashString(md5.Hash);
                }
            }
        }
    }
}
