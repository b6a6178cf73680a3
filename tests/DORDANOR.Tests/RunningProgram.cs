using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using DORDANOR.Global;
using Xunit;

namespace DORDANOR.Tests
{
	/// <summary>
	/// 002 started as the README starts it (mono DORDANOR.exe under the test run's X display), pointed at the
	/// platform stand-in by DORDANOR_PLATFORM_URL; the window signs the stand-in's user in by itself.
	/// </summary>
	public class RunningProgram : IDisposable
	{
		public readonly string Config = TestDatabase.NewFolder();
		public string Address, PlatformAddress, SessionId;
		public int UserId;
		public Process Client, Platform;

		public string Profile => Path.Combine(Config, @"SyroTro World\SyroTro.com");
		public string Database => Path.Combine(Profile, "UserData.dat");
		private static string bin => AppDomain.CurrentDomain.BaseDirectory;

		public RunningProgram()
		{
			string data = Path.Combine(Config, "platform");
			foreach (var f in Directory.GetFiles(Path.Combine(bin, "platform-data"), "*", SearchOption.AllDirectories))
			{
				string to = Path.Combine(data, f.Substring(Path.Combine(bin, "platform-data").Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(f, to);
			}
			try
			{
				Platform = start("PlatformServer.exe", "--port 0 --data \"" + data + "\"", null);
				PlatformAddress = Platform.StandardOutput.ReadLine().Replace("listening on ", "").Trim();
				Client = start("DORDANOR.exe", "", PlatformAddress);
				Address = Client.StandardOutput.ReadLine().Trim();
				SignedIn();
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		private Process start(string exe, string args, string platform)
		{
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, exe) + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true };
			psi.EnvironmentVariables["XDG_CONFIG_HOME"] = Config;
			if (platform != null)
			{
				psi.EnvironmentVariables["DORDANOR_PLATFORM_URL"] = platform;
			}
			return Process.Start(psi);
		}

		/// <summary>
		/// Waits until the window has signed the user in, then makes the page's first call, which makes that user
		/// the current one (the session row is stored a moment before the sign-in ends).
		/// </summary>
		public void SignedIn()
		{
			int status = 0;
			for (int i = 0; i < 300 && status != 200; i++)
			{
				Thread.Sleep(100);
				object[] row = Row("SELECT Id, UserId FROM UserSessions");
				if (row != null)
				{
					SessionId = (string)row[0];
					UserId = Convert.ToInt32(row[1]);
					Call("GET", "api/v2/sessions", out status);
				}
			}
			Assert.Equal(200, status);
		}

		/// <summary>The first row of a query on the client's database, or null.</summary>
		public object[] Row(string sql)
		{
			if (!File.Exists(Database))
			{
				return null;
			}
			using (var c = new SQLiteConnection("Data Source=" + Database))
			{
				c.Open();
				try
				{
					using (var r = new SQLiteCommand(sql, c).ExecuteReader())
					{
						if (!r.Read())
						{
							return null;
						}
						var row = new object[r.FieldCount];
						r.GetValues(row);
						return row;
					}
				}
				catch (SQLiteException)
				{
					return null;
				}
			}
		}

		/// <summary>A call to the local API as the page makes it: the browser's user agent and the session cookie.</summary>
		public string Call(string method, string path, out int status, string body = null, string contentType = "application/json", string userAgent = null)
		{
			var req = (HttpWebRequest)WebRequest.Create(Address + "/" + path.Replace("{u}", UserId.ToString()));
			req.Method = method;
			req.UserAgent = userAgent ?? GlobalSettings.USER_AGENT;
			req.Timeout = 60000;
			if (SessionId != null)
			{
				req.Headers[HttpRequestHeader.Cookie] = "SMSESSIONID=" + SessionId;
			}
			if (body != null)
			{
				req.ContentType = contentType;
				byte[] bytes = Encoding.UTF8.GetBytes(body);
				req.ContentLength = bytes.Length;
				using (var s = req.GetRequestStream())
				{
					s.Write(bytes, 0, bytes.Length);
				}
			}
			else if (method != "GET")
			{
				req.ContentLength = 0;
			}
			HttpWebResponse res;
			try
			{
				res = (HttpWebResponse)req.GetResponse();
			}
			catch (WebException e) when (e.Response != null)
			{
				res = (HttpWebResponse)e.Response;
			}
			using (res)
			using (var reader = new StreamReader(res.GetResponseStream()))
			{
				status = (int)res.StatusCode;
				return reader.ReadToEnd();
			}
		}

		public string Get(string path)
		{
			string body = Call("GET", path, out int status);
			Assert.Equal(200, status);
			return body;
		}

		/// <summary>
		/// Gets the stand-in's course as the page does (session, bootstrap, prefetch, synchronize, each waited for);
		/// returns its local course id, then ACTIVE.
		/// </summary>
		public int GetCourse()
		{
			Get("api/v2/sessions");
			Get("api/bootstrap");
			object[] course = Row("SELECT Id FROM Courses WHERE Guid = '6f1c2a3e-0b5d-4c1e-9a7f-2d3b4c5e6f70'");
			Assert.NotNull(course);
			string path = "api/users/{u}/courses/" + course[0];
			foreach (string job in new[] { "/prefetch", "/synchronize?mode=normal&async=true" })
			{
				Call("POST", path + job, out int status);
				Assert.Equal(200, status);
				string progress = null;
				for (int i = 0; i < 600 && !(progress ?? "").Contains("\"completed\""); i++)
				{
					Thread.Sleep(i == 0 ? 0 : 100);
					progress = Call("GET", path + job.Split('?')[0] + "/progress", out status);
					Assert.DoesNotMatch("\"(error|stopped|oversized)\"", progress);
				}
				Assert.Contains("\"completed\"", progress);
			}
			Assert.Equal(1, Convert.ToInt32(Row("SELECT Status FROM LearnedCourses WHERE CourseId = " + course[0])[0]));
			return Convert.ToInt32(course[0]);
		}

		public void Dispose()
		{
			foreach (var p in new[] { Client, Platform })
			{
				try
				{
					if (p != null && !p.HasExited)
					{
						p.Kill();
					}
				}
				catch (InvalidOperationException)
				{
				}
			}
		}
	}
}
