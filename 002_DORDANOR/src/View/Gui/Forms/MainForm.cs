using System;
using System.Net;
using System.Web;
using System.Windows.Forms;

using Gecko;

using DORDANOR.data;
using DORDANOR.Global;
using DORDANOR.Model;
using DORDANOR.Controllers;

namespace DORDANOR.View.Gui.Forms
{
	/// <summary>
	/// Main window: holds the browser that shows the local web interface and the sign-in pages
	/// </summary>
	public class MainForm : Form, IMainView
	{
		private readonly MainController ctrl;
		private readonly GeckoWebBrowser browser;
		/// <summary>
		/// Window state before full screen
		/// </summary>
		private FormWindowState lastState;

		/// <summary>
		/// The start page is served by the local HTTP server.
		/// </summary>
		private static string StartPage => HttpServer.ADRESS + "/index-desktop.html";

		public MainForm(MainController ctrl)
		{
			this.ctrl = ctrl;
			Text = "SyroTro.com";
			ClientSize = new System.Drawing.Size(1024, 768);
			browser = new GeckoWebBrowser { Dock = DockStyle.Fill, UserAgent = GlobalSettings.USER_AGENT };
			browser.Navigating += onNavigating;
			Controls.Add(browser);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// With no signed-in user (id 0 or less), the window opens the sign-in page.
			browser.Navigate(ctrl.User.Current.UserId <= 0 ? URLZoneConfiguration.LOGIN_SERVER_URL : StartPage);
		}

		/// <summary>
		/// Catches the sign-in service's return address (e.g. "https://{sign-in host}/sso/return?sessionId=..&service=..")
		/// and signs the user in
		/// </summary>
		private void onNavigating(object sender, GeckoNavigatingEventArgs e)
		{
			var query = HttpUtility.ParseQueryString(e.Uri.Query);
			var sessionId = query["sessionId"];
			// Navigations without a sessionId pass through. So do the local server's own pages,
			// even when they carry one.
			if (string.IsNullOrEmpty(sessionId) || e.Uri.AbsoluteUri.StartsWith(HttpServer.ADRESS + "/"))
			{
				return;
			}
			// The return address itself is never loaded; the start page or the error page is
			// loaded instead.
			e.Cancel = true;
			try
			{
				// The zone follows the host that returned the session, and it is set before Login
				// runs.
				URLZoneConfiguration.SetZoneBySSOHost(e.Uri.Host);
				ctrl.User.Login(sessionId, query["service"]);
				browser.Navigate(StartPage);
			}
			catch (Exception exc)
			{
				Txt.logException(exc);
				// An HTTP error status from a WebException is passed on. Anything else reports
				// 500.
				var code = ((exc as WebException)?.Response as HttpWebResponse)?.StatusCode ?? HttpStatusCode.InternalServerError;
				// The message is URL-escaped before it goes into the error page's query.
				browser.Navigate(URLZoneConfiguration.LOGIN_SERVER_ERROR_URL
					.Replace("{error-code}", ((int)code).ToString())
					.Replace("{error-message}", Uri.EscapeDataString(exc.Message)));
			}
		}

		/// <summary>
		/// Runs the action on the window's thread (calls arrive on the HTTP server's threads)
		/// </summary>
		private T ui<T>(Func<T> action)
		{
			// Invoke waits for the window's thread and returns the result. Exceptions from the
			// action reach the caller.
			return InvokeRequired ? (T)Invoke(action) : action();
		}

		private void ui(Action action)
		{
			// The action is wrapped so both overloads share one marshalling path.
			ui(() => { action(); return 0; });
		}

		public void SwitchFullScreen()
		{
			ui(() =>
			{
				// A borderless window means full screen, and leaving it restores the saved state.
				if (FormBorderStyle == FormBorderStyle.None)
				{
					FormBorderStyle = FormBorderStyle.Sizable;
					WindowState = lastState;
				}
				else
				{
					// The state is saved before maximizing, so leaving returns to a normal or
					// maximized window.
					lastState = WindowState;
					FormBorderStyle = FormBorderStyle.None;
					WindowState = FormWindowState.Maximized;
				}
			});
		}

		public void AddCookie(string host, string path, string name, string value, bool isSecure, bool isHttpOnly, bool isSession, long expiry)
		{
			ui(() => CookieManager.Add(host, path, name, value, isSecure, isHttpOnly, isSession, expiry));
		}

		public void RemoveCookie(string host, string path, string name, bool blocked)
		{
			// CookieManager.Remove takes the name before the path.
			ui(() => CookieManager.Remove(host, name, path, blocked));
		}

		public void Exit()
		{
			ui(Close);
		}

		public string BrowseDirectory(string selectedDir, string description)
		{
			return ui(() =>
			{
				using (var dialog = new FolderBrowserDialog { SelectedPath = selectedDir, Description = description })
				{
					// Cancel gives null. The dialog is owned by this window, so it stays above it.
					return dialog.ShowDialog(this) == DialogResult.OK ? dialog.SelectedPath : null;
				}
			});
		}

		public void Navigate(string url)
		{
			ui(() => browser.Navigate(url));
		}

		public void EvaluateJavaScript(string method)
		{
			ui(() => browser.EvaluateScript(method));
		}
	}
}
