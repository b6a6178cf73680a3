using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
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

		/// <summary>The stand-in's course, and a file of it as shipped in its data folder.</summary>
		public const string CourseGuid = "6f1c2a3e-0b5d-4c1e-9a7f-2d3b4c5e6f70";
		public static string CourseFile(string path) => Path.Combine(bin, "platform-data", "courses", "everyday-words", "media", path);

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
				Platform = Mono("PlatformServer.exe", "--port 0 --data \"" + data + "\"", Config);
				PlatformAddress = Platform.StandardOutput.ReadLine().Replace("listening on ", "").Trim();
				Client = Mono("DORDANOR.exe", "", Config, PlatformAddress);
				Address = Client.StandardOutput.ReadLine().Trim();
				SignedIn();
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		/// <summary>
		/// Starts a built program under mono with its own XDG_CONFIG_HOME and temp folder (config), pointed at the
		/// platform stand-in when one is given.
		/// </summary>
		public static Process Mono(string exe, string args, string config, string platform = null)
		{
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, exe) + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true };
			psi.EnvironmentVariables["XDG_CONFIG_HOME"] = config;
			psi.EnvironmentVariables["TMPDIR"] = config;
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

		/// <summary>The first value of a query on the client's database, as a number.</summary>
		public long Number(string sql)
		{
			return Convert.ToInt64(Row(sql)[0]);
		}

		/// <summary>A change to the client's database, as a synchronization or the passing days would make it.</summary>
		public void Exec(string sql)
		{
			using (var c = new SQLiteConnection("Data Source=" + Database))
			{
				c.Open();
				new SQLiteCommand(sql, c).ExecuteNonQuery();
			}
		}

		private HttpWebRequest request(string method, string path)
		{
			var req = (HttpWebRequest)WebRequest.Create(Address + "/" + path.Replace("{u}", UserId.ToString()));
			req.Method = method;
			req.UserAgent = GlobalSettings.USER_AGENT;
			req.Timeout = 60000;
			if (SessionId != null)
			{
				req.Headers[HttpRequestHeader.Cookie] = "SMSESSIONID=" + SessionId;
			}
			return req;
		}

		private static HttpWebResponse response(HttpWebRequest req)
		{
			try
			{
				return (HttpWebResponse)req.GetResponse();
			}
			catch (WebException e) when (e.Response != null)
			{
				return (HttpWebResponse)e.Response;
			}
		}

		/// <summary>A call to the local API as the page makes it: the browser's user agent and the session cookie.</summary>
		public string Call(string method, string path, out int status, string body = null, string contentType = "application/json")
		{
			var req = request(method, path);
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
			using (var res = response(req))
			using (var reader = new StreamReader(res.GetResponseStream()))
			{
				status = (int)res.StatusCode;
				return reader.ReadToEnd();
			}
		}

		/// <summary>A file as the page's player asks for it: its bytes, from the given offset when there is one.</summary>
		public byte[] Bytes(string path, int? from, out int status)
		{
			var req = request("GET", path);
			if (from != null)
			{
				req.AddRange(from.Value);
			}
			using (var res = response(req))
			using (var ms = new MemoryStream())
			{
				res.GetResponseStream().CopyTo(ms);
				status = (int)res.StatusCode;
				return ms.ToArray();
			}
		}

		public int Status(string method, string path, string body = null)
		{
			Call(method, path, out int status, body);
			return status;
		}

		public string Get(string path)
		{
			string body = Call("GET", path, out int status);
			Assert.Equal(200, status);
			return body;
		}

		/// <summary>A number from a JSON answer.</summary>
		public static string Value(string json, string name)
		{
			return Regex.Match(json, "\"" + name + "\":(\\d+)").Groups[1].Value;
		}

		/// <summary>The body of a new or edited own page, as the page sends it.</summary>
		public static string PageJson(string question)
		{
			return "{\"question\":\"{\\\"content\\\":\\\"" + question + "\\\"}\",\"answer\":\"{\\\"content\\\":\\\"answer\\\"}\"}";
		}

		/// <summary>A new own page in the user's own course; returns its number.</summary>
		public int NewPage(string question, out int course)
		{
			string res = Call("POST", "api/users/{u}/pages?contentType=json", out int status, PageJson(question));
			Assert.Equal(200, status);
			course = int.Parse(Value(res, "courseId"));
			return int.Parse(Value(res, "pageNumber"));
		}

		/// <summary>The page's answer to page n of the course, graded (0, 3 or 5) in the given mode.</summary>
		public string Answer(int course, int n, string mode, int grade, int time = 1000)
		{
			string res = Call("PUT", "api/users/{u}/learntCourses/" + course + "/answer/" + n + "?mode=" + mode, out int status,
				"{\"value\":" + grade + ",\"time\":" + time + ",\"dontAskAgain\":false,\"dontMark\":false,\"partialTime\":{\"timeToCheck\":300,\"timeToGrade\":200}}");
			Assert.Equal(200, status);
			return res;
		}

		/// <summary>A call to the stand-in itself (its test-only paths, or its API as another device of the user); asserts 2xx.</summary>
		public string CallPlatform(string method, string path, string body = "")
		{
			using (var web = new WebClient { Encoding = Encoding.UTF8 })
			{
				web.Headers[HttpRequestHeader.Cookie] = "SMSESSIONID=" + SessionId;
				return method == "GET" ? web.DownloadString(PlatformAddress + path) : web.UploadString(PlatformAddress + path, method, body);
			}
		}

		/// <summary>Stops the stand-in: the platform is offline.</summary>
		public void Offline()
		{
			Platform.Kill();
			Platform.WaitForExit();
		}

		/// <summary>Asks a progress route until it reports "completed"; returns its last answer.</summary>
		public string Completed(string path)
		{
			string progress = "";
			for (int i = 0; i < 600 && !progress.Contains("\"completed\""); i++)
			{
				Thread.Sleep(i == 0 ? 0 : 100);
				progress = Call("GET", path, out _);
				Assert.DoesNotMatch("\"(error|stopped|oversized)\"", progress);
			}
			Assert.Contains("\"completed\"", progress);
			return progress;
		}

		/// <summary>Subscribes the stand-in's course as the page does (bootstrap); returns its local course id.</summary>
		public int Subscribe()
		{
			Get("api/bootstrap");
			object[] course = Row("SELECT Id FROM Courses WHERE Guid = '" + CourseGuid + "'");
			Assert.NotNull(course);
			return Convert.ToInt32(course[0]);
		}

		/// <summary>
		/// Gets the stand-in's course as the page does (bootstrap, prefetch, synchronize, each waited for);
		/// returns its local course id, then ACTIVE.
		/// </summary>
		public int GetCourse()
		{
			int id = Subscribe();
			string path = "api/users/{u}/courses/" + id;
			foreach (string job in new[] { "/prefetch", "/synchronize?mode=normal&async=true" })
			{
				Assert.Equal(200, Status("POST", path + job));
				Completed(path + job.Split('?')[0] + "/progress");
			}
			Assert.Equal(1, Number("SELECT Status FROM LearnedCourses WHERE CourseId = " + id));
			return id;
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
