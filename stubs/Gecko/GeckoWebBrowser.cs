// Stand-in for the embedded Gecko browser control: it renders nothing, loads http(s) pages with a plain GET
// (its user agent and the cookie store's cookies for the host), follows redirects one hop at a time and shows
// the page text. Scripts given to it are recorded, not run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace Gecko
{
	public class GeckoWebBrowser : Control
	{
		private readonly TextBox page = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };

		/// <summary>
		/// Raised before each navigation and each redirect hop.
		/// </summary>
		public event EventHandler<GeckoNavigatingEventArgs> Navigating;

		public string UserAgent { get; set; }

		/// <summary>
		/// The address of the page being shown.
		/// </summary>
		private Uri shown;

		/// <summary>
		/// Scripts passed to the browser, in order.
		/// </summary>
		public List<string> Scripts { get; } = new List<string>();

		public GeckoWebBrowser()
		{
			Controls.Add(page);
		}

		public void Navigate(string url)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				return;
			}
			var e = new GeckoNavigatingEventArgs(uri);
			Navigating?.Invoke(this, e);
			if (e.Cancel)
			{
				return;
			}
			shown = uri;
			if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
			{
				ThreadPool.QueueUserWorkItem(_ => load(uri));
			}
		}

		public void EvaluateScript(string script)
		{
			Scripts.Add(script);
		}

		/// <summary>
		/// One GET; a redirect goes back through Navigate on the control's thread.
		/// </summary>
		private void load(Uri uri)
		{
			var request = (HttpWebRequest)WebRequest.Create(uri);
			request.AllowAutoRedirect = false;
			request.UserAgent = UserAgent;
			var cookie = CookieManager.GetHeader(uri);
			if (cookie != null)
			{
				request.Headers[HttpRequestHeader.Cookie] = cookie;
			}
			string text;
			try
			{
				HttpWebResponse response;
				try
				{
					response = (HttpWebResponse)request.GetResponse();
				}
				catch (WebException e) when (e.Response != null)
				{
					response = (HttpWebResponse)e.Response;
				}
				using (response)
				{
					var location = response.Headers[HttpResponseHeader.Location];
					if ((int)response.StatusCode / 100 == 3 && !string.IsNullOrEmpty(location))
					{
						post(() => Navigate(new Uri(uri, location).AbsoluteUri));
						return;
					}
					using (var reader = new StreamReader(response.GetResponseStream()))
					{
						text = reader.ReadToEnd();
					}
				}
			}
			catch (Exception e)
			{
				text = e.Message;
			}
			post(() =>
			{
				if (shown == uri)
				{
					page.Text = text;
				}
			});
		}

		/// <summary>
		/// Runs the action on the control's thread, unless the control is gone.
		/// </summary>
		private void post(Action action)
		{
			try
			{
				BeginInvoke(action);
			}
			catch (InvalidOperationException)
			{
			}
		}
	}
}
