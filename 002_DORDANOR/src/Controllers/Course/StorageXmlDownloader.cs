/*
 * Fetches the archive description for a course GUID from the SSO service's prefetch endpoint and
 * parses it with StorageXmlParser. Returns null without logging on a 404, and after logging on any
 * other failure, including parse errors. The request is aborted in finally on every path.
 */
using DORDANOR.data;
using System;
using System.Net;
using System.Text;
namespace DORDANOR.Controllers.Course
{
    internal class StorageXmlDownloader
    {
        public XmlTagArchive Download(string guid)
        {
            HttpWebRequest httpRequest = createHttpRequest(guid);
            try
            {
                using (HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse())
                {
                    // Parsing happens inside the using block so the response stream is read before
                    // the response is disposed.
                    return new StorageXmlParser().FromStream(httpResponse.GetResponseStream());
                }
            }
            catch (WebException ex) when (ex.Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.NotFound)
            {
            }
            catch (Exception ex)
            {
                Txt.logException(ex);
            }
            finally
            {
                // Runs after a successful return too, releasing the connection once parsing has
                // finished.
                httpRequest.Abort();
            }
            return null;
        }
        private HttpWebRequest createHttpRequest(string guid)
        {
            // The GUID is concatenated into the URL path as it is, without escaping.
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(URLZoneConfiguration.SSO_SERVICE_URL + "/api/courses/" + guid + "/prefetch?platform=desktop");
            httpRequest.Method = "GET";
            httpRequest.ContentType = "application/xml;charset=utf-8";
            httpRequest.Credentials = CredentialCache.DefaultCredentials;
            httpRequest.Proxy = WebRequest.DefaultWebProxy;
            // With keep-alive off, each request opens its own connection.
            httpRequest.KeepAlive = false;
            httpRequest.Headers["Accept-Encoding"] = "gzip";
            // Asks for gzip and decompresses it automatically, so the parser reads plain XML.
            httpRequest.AutomaticDecompression = DecompressionMethods.GZip;
            ServicePoint sp = ServicePointManager.FindServicePoint(httpRequest.RequestUri);
            if (sp.Expect100Continue)
            {
                // Setting this on the service point affects every request to the same host, not
                // just this one.
                sp.Expect100Continue = false;
            }
            return httpRequest;
        }
    }
}
