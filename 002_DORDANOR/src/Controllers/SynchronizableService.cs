/*
 * Moves course synchronization data between this client and the synchronization server over HTTP.
 * The GETXml overloads fetch the items changed since a given time, either as a UTF-8 string or
 * copied into a caller's stream. The PUTXml overloads gzip a string or a stream into the request
 * body, and GETGuids fetches the guid list. Each public method first checks its arguments and
 * quietly returns empty or nothing when they fail, then gets a configured request from
 * createHttpRequest and makes one blocking call. A failing call surfaces as the WebException
 * thrown by GetResponse or GetRequestStream, which nothing here catches.
 */
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using DORDANOR.Controllers.Course.Synchronization;
using DORDANOR.Global;
using DORDANOR.data.course;
using DORDANOR.Utils.Converters;

namespace DORDANOR.Controllers {
    public static class SynchronizableService {

        #region public methods
        public static string GETXml(int userId, string sessionId,  string guid, string deviceId, System.DateTime from) {

            if (userId <= 0 || string.IsNullOrEmpty(guid)) {
                return string.Empty;
            }

            // The time carries its local UTC offset, for example "+02:00", and is escaped so the
            // '+' and ':' arrive as %2B and %3A; an unescaped '+' in a query is commonly read as a
            // space. deviceId goes in as given.
            string url = string.Format("{0}/api/users/{1}/courses/{2}/synchronizables?from={3}&platform=desktop&device={4}",
                URLZoneConfiguration.SYNCHRONIZATION_SERVER_URL, userId, guid, System.Uri.EscapeDataString(from.ToString("yyyy-MM-ddTHH:mm:sszzz")), deviceId);
            string returnValue = string.Empty;
            HttpWebRequest request = createHttpRequest(url, "GET", sessionId);
            // With AutomaticDecompression set, a gzip reply is inflated before the reader sees it,
            // so returnValue is plain text.
            request.Headers["Accept-Encoding"] = "gzip";
            request.AutomaticDecompression = DecompressionMethods.GZip;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
                    returnValue = sr.ReadToEnd();
                }
            }
            request.Abort();

            return returnValue;
        }

        /// <summary>
        /// Streams the decompressed body into dest from its current position without holding it in
        /// memory. dest is neither rewound nor disposed, so the caller owns it and must seek back
        /// before reading it.
        /// </summary>
        public static  void GETXml(int userId, string sessionId,  string guid, string deviceId, System.DateTime from, System.IO.Stream dest) {

            if (userId <= 0 || string.IsNullOrEmpty(guid)) {
                return;
            }

            if (dest == null || !dest.CanWrite) {
                return;
            }

            string url = string.Format("{0}/api/users/{1}/courses/{2}/synchronizables?from={3}&platform=desktop&device={4}",
                URLZoneConfiguration.SYNCHRONIZATION_SERVER_URL, userId, guid, System.Uri.EscapeDataString(from.ToString("yyyy-MM-ddTHH:mm:sszzz")), deviceId);
            HttpWebRequest request = createHttpRequest(url, "GET", sessionId);
            request.Headers["Accept-Encoding"] = "gzip";
            request.AutomaticDecompression = DecompressionMethods.GZip;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                response.GetResponseStream().CopyTo(dest);
            }
            request.Abort();
        }

        public static  void PUTXml(int userId, string sessionId,  string guid, string deviceId, string xml) {

            if (userId <= 0 || string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(xml)) {
                return;
            }

            string url = string.Format("{0}/api/users/{1}/courses/{2}/synchronizables?compression=gzip&platform=desktop&device={3}",
                URLZoneConfiguration.SYNCHRONIZATION_SERVER_URL, userId, guid, deviceId);
            HttpWebRequest request = createHttpRequest(url, "PUT", sessionId);
            // The writer, the GZipStream and the request stream are all disposed before
            // GetResponse, because closing the GZipStream writes the gzip trailer and closing the
            // request stream completes the body.
            using (System.IO.Compression.GZipStream dataStream = new System.IO.Compression.GZipStream(request.GetRequestStream(), System.IO.Compression.CompressionMode.Compress)) {
                using (StreamWriter sw = new StreamWriter(dataStream, Encoding.UTF8)) {
                    sw.Write(xml);
                    sw.Flush();
                }
            }

            // GetResponse throws WebException on an error status, so returning normally means the
            // server accepted the upload.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            string statusCodeString = response.StatusCode.ToString();

            request.Abort();
        }

        /// <summary>
        /// Unlike the string overload, this one also sends the course type, as converted by
        /// EnumStringConverter, in the query.
        /// </summary>
        public static  void PUTXml(int userId, string sessionId, string guid, string deviceId, DORDANOR.data.course.COURSE_TYPE type, Stream src) {

            if (src == null || userId <= 0 || string.IsNullOrEmpty(guid)) {
                return;
            }

            string courseType = EnumStringConverter.ToString<COURSE_TYPE>(type);
            string url = string.Format("{0}/api/users/{1}/courses/{2}/synchronizables?compression=gzip&courseType={3}&platform=desktop&device={4}",
                URLZoneConfiguration.SYNCHRONIZATION_SERVER_URL, userId, guid, courseType, deviceId);
            HttpWebRequest request = createHttpRequest(url, "PUT", sessionId);
            using (System.IO.Compression.GZipStream dataStream = new System.IO.Compression.GZipStream(request.GetRequestStream(), System.IO.Compression.CompressionMode.Compress)) {
                // Rewinding sends the whole stream even if it was read before. src must therefore
                // be seekable, or setting Position throws NotSupportedException.
                src.Position = 0;
                src.CopyTo(dataStream);
            }

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            string statusCodeString = response.StatusCode.ToString();

            request.Abort();
        }

        public static string GETGuids(int userId, string sessionId) {
            if((0 < userId) == false) {
                return string.Empty;
            }

            string url = string.Format("{0}/api/users/{1}/courses/synchronizables-guids", URLZoneConfiguration.SYNCHRONIZATION_SERVER_URL, userId);
            string returnValue = string.Empty;
            HttpWebRequest request = createHttpRequest(url, "GET", sessionId);
            request.Headers["Accept-Encoding"] = "gzip";
            request.AutomaticDecompression = DecompressionMethods.GZip;

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
                    returnValue = sr.ReadToEnd();
                }
            }
            request.Abort();

            return returnValue;
        }
        #endregion
        
        #region Private

        /// <summary>
        /// Every request gets an XML content type, the default credentials and proxy, and the
        /// session as the SMSESSIONID cookie. The service header holds the SSO service URL even
        /// though the target is the synchronization server. KeepAlive is off, so each call opens
        /// its own connection. The 60-second ReadWriteTimeout limits stream reads and writes, while
        /// Timeout keeps its default.
        /// </summary>
        private  static System.Net.HttpWebRequest createHttpRequest(string url, string method, string sessionId) {

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.ContentType = "application/xml;charset=utf-8";
            request.Credentials = CredentialCache.DefaultCredentials;
            request.Proxy = WebRequest.DefaultWebProxy;
            request.KeepAlive = false;
            request.ReadWriteTimeout = 60000; //60sec
            request.Headers["service"] = URLZoneConfiguration.SSO_SERVICE_URL;
            request.Headers["Cookie"] = "SMSESSIONID=" + sessionId;

            // The service point is shared by all requests to the same host. Turning off
            // Expect100Continue therefore lets every later PUT body go out without waiting for a
            // 100 Continue reply.
            var ep = ServicePointManager.FindServicePoint(request.RequestUri);
            if (ep.Expect100Continue) {
                ep.Expect100Continue = false;
            }

            return request;
        }
        #endregion Private
    }
}
