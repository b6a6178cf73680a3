using System.IO;
using System.Net;
using System.Threading;

namespace DORDANOR.Utils.Network {
    /// <summary>
    /// Downloads a URL into a file with a plain GET.
    /// </summary>
    public class HttpFileDownloader {
        public event ProgressUpdateDelegate ProgressUpdateEventHandler;

        /// <summary>
        /// With resume, a partial file is continued by a Range request; a server that sends the
        /// whole file (200) has it written from the start. A cancellation stops the transfer and
        /// leaves the part written so far.
        /// </summary>
        public void Download(string url, string filePath, bool resume, CancellationToken ct) {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Proxy = WebRequest.DefaultWebProxy;
            request.Credentials = CredentialCache.DefaultCredentials;
            request.ReadWriteTimeout = 60000;

            long existing = resume && File.Exists(filePath) ? new FileInfo(filePath).Length : 0;
            if (existing > 0)
                request.AddRange(existing);

            using (var response = (HttpWebResponse)request.GetResponse()) {
                if (response.StatusCode != HttpStatusCode.PartialContent)
                    existing = 0;
                long bytesRead = existing;
                long totalBytes = response.ContentLength < 0 ? -1 : existing + response.ContentLength;

                using (Stream input = response.GetResponseStream())
                using (var output = new FileStream(filePath, existing > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.None)) {
                    var buffer = new byte[8192];
                    int count;
                    while (!ct.IsCancellationRequested && (count = input.Read(buffer, 0, buffer.Length)) > 0) {
                        output.Write(buffer, 0, count);
                        bytesRead += count;
                        ProgressUpdateEventHandler?.Invoke(bytesRead, totalBytes);
                    }
                }
            }
        }
    }
}
