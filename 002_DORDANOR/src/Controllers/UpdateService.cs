/*
 * Posts a JSON request to the update server and returns the raw reply text.
 * JUpdateResponseApplication is a data contract with size, version, crc and url members that
 * default to zero or empty. GetResponse builds its request through createHttpRequest, writes the
 * body, and then reads the reply. generateSignature signs a request string through OpenSSL with
 * GlobalSettings.PRIVATE_KEY.
 */
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using DORDANOR.Global;

namespace DORDANOR.Controllers {

    [DataContract]
    internal class JUpdateResponseApplication {
        [DataMember(Name = "size")]
        public long size = 0;

        [DataMember(Name = "version")]
        public string version = string.Empty;

        [DataMember(Name = "crc")]
        public string crc = string.Empty;

        [DataMember(Name = "url")]
        public string url = string.Empty;
    }

    internal class UpdateService {

        /// <summary>
        /// reqJson is sent as UTF-8 bytes, and a null reqJson makes GetBytes throw
        /// ArgumentNullException. No session cookie is added, and an error status surfaces as
        /// WebException from GetResponse.
        /// </summary>
        public string GetResponse(string reqJson) {

            HttpWebRequest request = createHttpRequest(URLZoneConfiguration.UPDATE_SERVER_URL, "POST");
            using (Stream dataStream = request.GetRequestStream()) {
                byte[] postData = Encoding.UTF8.GetBytes(reqJson);
                dataStream.Write(postData, 0, postData.Length);
                dataStream.Flush();
            }

            string returnValue = string.Empty;


            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
                    returnValue = sr.ReadToEnd();
                }
            }

            request.Abort();

            return returnValue;
        }

        /// <summary>
        /// Uses a JSON content type, the default credentials and proxy, and KeepAlive off.
        /// Expect100Continue is cleared on the host's shared service point.
        /// </summary>
        private HttpWebRequest createHttpRequest(string url, string method) {

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.ContentType = "application/json";
            request.Credentials = CredentialCache.DefaultCredentials;
            request.Proxy = WebRequest.DefaultWebProxy;
            request.KeepAlive = false;

            ServicePoint ep = ServicePointManager.FindServicePoint(request.RequestUri);
            if (ep.Expect100Continue) {
                ep.Expect100Continue = false;
            }

            return request;
        }

        /// <summary>
        /// Returns whatever OpenSSL.Sign produces for reqJson with the configured key.
        /// </summary>
        private string generateSignature(string reqJson) {
            OpenSSL openSSL = new OpenSSL(GlobalSettings.PRIVATE_KEY);
            return openSSL.Sign(reqJson);
        }
    }
}
