/*
 * Talks to the course access server over HTTP. GetAccessJson returns a user's access record for
 * one course as raw JSON, and PostActivateJson posts a JSON body signed with
 * GlobalSettings.PRIVATE_KEY. Both build their requests through createHttpRequest, which sets JSON
 * content type, default credentials and proxy, and turns off keep-alive and Expect: 100-continue.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

using DORDANOR.Global;

namespace DORDANOR.Controllers
{
	public static class AccessService
	{
		public static string GetAccessJson(int userId, string guid, string ticket)
		{
			var req = createHttpRequest($"{URLZoneConfiguration.ACCES_SERVER_URL}/api/users/{userId}/courses/{guid}/access", "GET");
			// The SSO service URL and the caller's ticket are sent as custom headers, not in the
			// query string.
			req.Headers["service"] = URLZoneConfiguration.SSO_SERVICE_URL;
			req.Headers["ticket"] = ticket;

			var answer = string.Empty;

			// A 4xx or 5xx status makes GetResponse throw a WebException, so in that case nothing
			// is returned.
			using (var resp = (HttpWebResponse)req.GetResponse())
			using (var respStream = new StreamReader(resp.GetResponseStream()))
			{
				answer = respStream.ReadToEnd();
			}

			req.Abort();

			return answer;
		}

		public static void PostActivateJson(string json)
		{
			var req = createHttpRequest("https://api.learning-platform.example/access/activate", "POST");
			// The signature is computed over the exact JSON string that is then written as UTF-8,
			// so the body must not change after signing.
			req.Headers["Signature"] = generateSignature(json);

			using (var reqStream = req.GetRequestStream())
			{
				var reqData = Encoding.UTF8.GetBytes(json);
				reqStream.Write(reqData, 0, reqData.Length);
				reqStream.Flush();
			}

			((HttpWebResponse)req.GetResponse()).StatusCode.ToString();

			req.Abort();
		}

		static HttpWebRequest createHttpRequest(string url, string method)
		{
			var req = (HttpWebRequest)WebRequest.Create(url);

			req.Method = method;
			req.ContentType = "application/json;charset=utf-8";
			req.Accept = "application/json, text/plain";
			req.Credentials = CredentialCache.DefaultCredentials;
			req.Proxy = WebRequest.DefaultWebProxy;
			req.KeepAlive = false;

			var servicePoint = ServicePointManager.FindServicePoint(req.RequestUri);
			if (servicePoint.Expect100Continue)
			{
				servicePoint.Expect100Continue = false;
			}

			return req;
		}

		static string generateSignature(string reqJson)
		{
			var openSSL = new OpenSSL(GlobalSettings.PRIVATE_KEY);

			return openSSL.Sign(reqJson);
		}
	}
}
