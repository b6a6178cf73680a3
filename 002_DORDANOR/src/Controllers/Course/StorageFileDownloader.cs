/*
 * Downloads the archive URL into the download path through HttpFileDownloader and copies each
 * progress callback into the context's progress. Download succeeds only if the file then exists
 * and its length equals the expected archive length.
 */
using DORDANOR.Utils.Network;
using System.IO;
namespace DORDANOR.Controllers.Course
{
    public class StorageFileDownloader
    { private string downloadPath;
        private StorageDownloadContext ctx;
        private HttpFileDownloader downloader;
        public StorageFileDownloader(string downloadPath, StorageDownloadContext ctx)
        {
            // A null context is replaced by a fresh one, so later member access does not fail on
            // null.
            this.ctx = ctx ?? new StorageDownloadContext();
            this.downloadPath = downloadPath ?? string.Empty;
            this.downloader = new HttpFileDownloader();
            this.downloader.ProgressUpdateEventHandler += downloader_ProgressUpdateEventHandler;
        }
        private void downloader_ProgressUpdateEventHandler(long bytesRead, long totalBytes)
        {
            this.ctx.Progress.BytesDone = bytesRead;
            // The total comes from the downloader, so it can differ from the expected archive
            // length while downloading.
            this.ctx.Progress.BytesTotal = totalBytes;
        }
        public bool Download()
        {
            downloader.Download(ctx.XmlTagArchive.Url, downloadPath, true, ctx.Cancel.Token);
            // Throws even when the downloader returned normally, so a cancelled run is reported as
            // STOPPED instead of failing the length check.
            ctx.Cancel.Token.ThrowIfCancellationRequested();
            FileInfo fi = new FileInfo(downloadPath);
            return fi.Exists && fi.Length == ctx.XmlTagArchive.Length;
        }
    }
}
