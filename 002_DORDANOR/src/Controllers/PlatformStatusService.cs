/*
 * Checks whether a server answers its /api/status endpoint with HTTP 200, and passes that result
 * to ServiceAvailabilityChecker through SyroTroServiceAvailabilityChecker. The static checking
 * flag keeps checks from overlapping: while one request is in flight, other callers get the last
 * stored result instead of sending their own.
 */
using System;
using System.IO;
using System.Net;

using DORDANOR.data;
using DORDANOR.Global;
using DORDANOR.Utils.Network;

namespace DORDANOR.Controllers
{
	public static class PlatformStatusService
	{
		private static volatile bool checking;
		private static volatile bool available;

		public static bool IsOnline(string server)
		{
			if (string.IsNullOrEmpty(server))
			{
				return false;
			}

			if (checking)
			{
				return available;
			}

			// Any failure is logged and reported as offline. That includes a timeout after 60000
			// ms (60 seconds) and an error status thrown as a WebException. The finally block
			// clears the flag in every case.
			try
			{
				checking = true;

				var req = createHttpRequest($"{server}/api/status", "GET");

				using (var resp = (HttpWebResponse)req.GetResponse())
				{
					available = (resp.StatusCode == HttpStatusCode.OK);
				}

				req.Abort();
			}
			catch (Exception exc)
			{
				available = false;
				Txt.logException(exc);
			}
			finally
			{
				checking = false;
			}

			return available;
		}

		static HttpWebRequest createHttpRequest(string url, string method)
		{
			var req = (HttpWebRequest)WebRequest.Create(url);

			req.Method = method;
			req.Timeout = 60000;
			req.ReadWriteTimeout = 60000;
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
	}

	internal class SyroTroServiceAvailabilityChecker : ServiceAvailabilityChecker
	{
		private string host;

		public SyroTroServiceAvailabilityChecker(string host)
		{
			this.host = host;
		}

		public override bool CheckServiceAvailability()
		{
			return PlatformStatusService.IsOnline(host);
		}
	}
}
