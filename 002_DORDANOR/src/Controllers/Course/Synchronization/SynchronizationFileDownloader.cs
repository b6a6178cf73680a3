using DORDANOR.Model.Databases.Entities;
using DORDANOR.Utils.Files;
using DORDANOR.Utils.Network;
using System.IO;
using System.Net;
using System.Threading;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /// <summary>
    /// Encapsulates downloading of synchronization files from the learning server.
    /// </summary>
    internal class SynchronizationFileDownloader
    {
        /// <summary>
        /// Downloads a synchronization file from the learning server.
        /// </summary>
        /// <param name="userId">Id of the course learner.</param>
        /// <param name="storage">Storage controller of the target learned course.</param>
        /// <param name="file">The file to be downloaded.</param>
        /// <param name="cancell">CancellationToken that might stop the downloading.</param>
        /// <param name="statusCode">Status code of the server response.</param>
        public void Download(int userId, LearnedCourseStorageController storage, EntitySynchronizationFile file, CancellationToken cancell, out HttpStatusCode statusCode)
        {
            // The status defaults to OK, so a skipped file still reports success.
            statusCode = HttpStatusCode.OK;
            if (storage == null || file == null) { return; }
            if (cancell.IsCancellationRequested) { return; }

            string path = SynchronizationFileHelper.GetLocalPath(userId, file);
            // An empty path means the file is outside the course folder or unknown, and it is
            // skipped.
            if (string.IsNullOrEmpty(path)) { return; }
            // if the file exist, check its hash
            if (file.Hash != string.Empty)
            {
                // GetFileMD5 returns an empty string when there is no local copy. In that case the
                // file is simply downloaded.
                string hash = storage.GetFileMD5(file.CourseId, path);
                if (hash != string.Empty)
                {
                    if (file.Hash == hash)
                    {
                        // files are the same, do nothing
                        return;
                    }
                    // hashes does not match, remove the old file
                    storage.RemoveFile(file.CourseId, path);
                }// file valid on the client machine
            }

            string url = URLZoneConfiguration.SYNCHRONIZATION_DOWNLOAD_SERVER_URL + file.Url;

            try
            {
                // Files above zero and under 512 KiB (1 << 19 = 524288 bytes) are kept in memory.
                // Files of unknown or zero length, and larger files, go through a temp file.
                if (file.Length > 0 && file.Length < (1 << 19))
                {
                    // let's download the data to memory, save them in a file in the course storage folder 
                    // once download is completed
                    downloadViaMemory(storage, file.CourseId, file.PageNumber, url, path, cancell);
                }
                else
                {
                    // let's use a temp file to download the data
                    downloadViaTempFile(storage, file.CourseId, file.PageNumber, url, path, cancell);
                }
            }
            catch (WebException e)
            {
                // ignore 404/not found, it can happens in case of some unexpected server errors
                if (e.Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.NotFound)
                {
                    // A 404 is treated as success and the file is skipped, and statusCode stays
                    // OK.
                    return;
                }
                throw e;
            }
        }

        private void downloadViaMemory(LearnedCourseStorageController storage, int courseId, int pageNumber, string url, string localPath, CancellationToken cancell)
        {
            using (WebClient myWebClient = new WebClient())
            {
                myWebClient.UseDefaultCredentials = true;
                myWebClient.Proxy = WebRequest.DefaultWebProxy;

                // let's download the data to memory
                byte[] buffer = myWebClient.DownloadData(url);

                // once download is completed, save them in a file in the course storage folder
                if (buffer != null && !cancell.IsCancellationRequested)
                {
                    // Nothing is saved after a cancellation, so partial data never reaches the
                    // course folder.
                    storage.SaveFile(courseId, pageNumber, buffer, localPath);
                }
            }
        }

        private void downloadViaTempFile(LearnedCourseStorageController storage, int courseId, int pageNumber, string url, string localPath, CancellationToken cancell)
        {
            string tempFile = FileHelper.GetTempFilePath();
            try
            {
                // let's use a temp file to download the data
                HttpFileDownloader downloader = new HttpFileDownloader();
                downloader.Download(url, tempFile, false, cancell);

                // once download is completed, save them in a file in the course storage folder
                if (File.Exists(tempFile) && !cancell.IsCancellationRequested)
                {
                    // The temp file is copied into storage only after a complete, uncancelled
                    // download.
                    storage.SaveFile(courseId, pageNumber, tempFile, localPath);
                }
            }
            catch { throw; }
            finally
            {
                // The temp file is deleted in every case, including failure and cancellation.
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }
        }
    }
}
