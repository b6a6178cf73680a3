// Stand-in for the remote learning platform: a small HTTP server on 127.0.0.1 answering the desktop client.
//
// Start:   mono PlatformServer.exe [--port N] [--data DIR]
//          (else the environment: PLATFORM_SERVER_PORT, PLATFORM_SERVER_DATA). No port, or 0, takes a free one;
//          the data folder defaults to stubs/PlatformServer/data. Once serving it prints
//          "listening on http://127.0.0.1:<port>", and logs each request on stderr. State lives in memory; files
//          sent to it go to <data>/uploads, which is emptied at start.
// Sign-in: GET /authorization/application?applicationLogin=true&platform=desktop issues a session for the user of
//          <data>/settings.json and answers 302 to the window's return address, exactly:
//              http://127.0.0.1:<port>/sso/return?sessionId=<session id>&service=<url-escaped http://127.0.0.1:<port>>
//          (the window takes sessionId from it for User.Login and does not load it); it also sets the cookie
//          SMSESSIONID=<session id>.
// Test-only admin paths (the client never calls them; purchases exist only where a test set them):
//   POST /_test/accesses              body: one access (JSON), added to what GET /api/users/N/accesses answers
//                                     for the user of settings.json
//   POST /_test/codes?code=C          body: the code's details (JSON); C can then be read and redeemed once
//   POST /_test/branding              body: the branding (JSON)
//   POST /_test/notifications         body: one notification (JSON with "id"); replaces one of the same id
//   POST /_test/update?version=V      body: the installer; the update check then offers V
//   GET  /_test/mails                 the mails posted so far (JSON)
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace PlatformServer
{
	class Call
	{
		public HttpListenerContext Ctx;
		public Match M;
		public Session Session;

		public HttpListenerRequest Req { get { return Ctx.Request; } }
		public int Uid { get { return int.Parse(M.Groups["u"].Value); } }
		public string Guid { get { return M.Groups["g"].Value; } }
		public string Base { get { return "http://" + Req.Url.Authority; } }

		public string Q(string name)
		{
			return Req.QueryString[name] ?? string.Empty;
		}

		public byte[] Body()
		{
			using (var ms = new MemoryStream())
			{
				Req.InputStream.CopyTo(ms);
				return ms.ToArray();
			}
		}

		public string Text()
		{
			return Encoding.UTF8.GetString(Body()).Trim();
		}
	}

	static class Program
	{
		const int NONE = 0, SESSION = 1, ANY = 2;
		static Store store;
		static readonly object gate = new object();
		static readonly Encoding latin1 = Encoding.GetEncoding(28591);

		static readonly List<Tuple<string, Regex, int, Action<Call>>> routes = new List<Tuple<string, Regex, int, Action<Call>>>();

		static void route(string method, string path, int auth, Action<Call> run)
		{
			routes.Add(Tuple.Create(method, new Regex("^" + path + "$"), auth, run));
		}

		static int Main(string[] args)
		{
			string port = Environment.GetEnvironmentVariable("PLATFORM_SERVER_PORT");
			string data = Environment.GetEnvironmentVariable("PLATFORM_SERVER_DATA");
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--port") port = args[i + 1];
				else if (args[i] == "--data") data = args[i + 1];
			}
			store = new Store(Path.GetFullPath(string.IsNullOrEmpty(data) ? Path.Combine(sourceDir(), "data") : data));
			int p = string.IsNullOrEmpty(port) ? 0 : int.Parse(port);
			if (p == 0)
			{
				var free = new TcpListener(IPAddress.Loopback, 0);
				free.Start();
				p = ((IPEndPoint)free.LocalEndpoint).Port;
				free.Stop();
			}
			addRoutes();
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
			listener.Start();
			Console.WriteLine("listening on http://127.0.0.1:" + p);
			Console.Out.Flush();
			while (true)
			{
				var ctx = listener.GetContext();
				ThreadPool.QueueUserWorkItem(_ => serve(ctx));
			}
		}

		static string sourceDir([CallerFilePath] string file = "")
		{
			return Path.GetDirectoryName(file);
		}

		/// <summary>
		/// Runs the first route matching method and path; routes with a session need a known SMSESSIONID
		/// cookie (401) of the user named in the path (403).
		/// </summary>
		static void serve(HttpListenerContext ctx)
		{
			try
			{
				string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath);
				lock (gate)
				{
					foreach (var r in routes)
					{
						var m = r.Item2.Match(path);
						if (r.Item1 != ctx.Request.HttpMethod || !m.Success)
						{
							continue;
						}
						var call = new Call { Ctx = ctx, M = m };
						if (r.Item3 != NONE)
						{
							string id = Regex.Match(ctx.Request.Headers["Cookie"] ?? string.Empty, @"(?:^|;)\s*SMSESSIONID=([^;]*)").Groups[1].Value.Trim();
							store.Sessions.TryGetValue(id, out call.Session);
							if (call.Session == null && (r.Item3 == SESSION || id != string.Empty))
							{
								send(call, 401, "text/plain", "unknown session");
								return;
							}
							if (call.Session != null && m.Groups["u"].Success && call.Uid != call.Session.UserId)
							{
								send(call, 403, "text/plain", "another user's data");
								return;
							}
						}
						r.Item4(call);
						return;
					}
				}
				send(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("no such path"));
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				try
				{
					send(ctx, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
				}
				catch (Exception)
				{
				}
			}
		}

		static void addRoutes()
		{
			const string U = @"/api/users/(?<u>\d+)", V2 = @"/api/v2/users/(?<u>\d+)";
			route("GET", "/api/status", NONE, c => send(c, 200, "text/plain", "OK"));

			// sign-in
			route("GET", "/authorization/application", NONE, login);
			route("GET", "/authorization/error/(?<e>[^/]+)", NONE, c => send(c, 200, "text/html", "<html><body><p>Sign-in failed: " +
				WebUtility.HtmlEncode(c.M.Groups["e"].Value) + " " + WebUtility.HtmlEncode(c.Q("msg")) + "</p></body></html>"));
			route("GET", "/api/sessions", SESSION, session);

			// courses
			route("GET", U + "/learntCourses", SESSION, learntCourses);
			route("POST", U + "/learntCourses/(?<g>[^/]+)/reset", SESSION, c => {
				if (!store.Known(c.Uid, c.Guid)) { send(c, 404, "text/plain", "no such course"); return; }
				store.Reset(c.Uid, c.Guid);
				send(c, 200, "text/plain", string.Empty);
			});
			route("GET", "/api/courses/(?<g>[^/]+)/prefetch", NONE, c => withCourse(c, course =>
				send(c, 200, "application/xml;charset=utf-8", course.Manifest(c.Base + "/api/courses/" + course.Guid + "/course.bin"))));
			route("GET", "/api/courses/(?<g>[^/]+)/course\\.bin", NONE, c => withCourse(c, course => sendRange(c, "application/octet-stream", course.Archive)));
			route("GET", @"/media/(?<n>\d+)/(?<p>.+)", NONE, media);

			// synchronization
			route("GET", U + "/courses/synchronizables-guids", SESSION, c => send(c, 200, "application/xml;charset=utf-8", store.Guids(c.Uid)));
			route("GET", U + "/courses/(?<g>[^/]+)/synchronizables", SESSION, getSync);
			route("PUT", U + "/courses/(?<g>[^/]+)/synchronizables", SESSION, putSync);
			route("PUT", U + "/courses/(?<g>[^/]+)/synchronizables/media", SESSION, putMedia);

			// pass-throughs
			route("GET", U + "/accesses", SESSION, c => send(c, 200, "application/json", "[" + string.Join(",", list(store.Accesses, c.Uid)) + "]"));
			route("GET", U + "/codes", SESSION, c => {
				Code code;
				if (!store.Codes.TryGetValue(c.Q("code"), out code)) { send(c, 404, "text/plain", "no such code"); return; }
				send(c, 200, "application/json", code.Details);
			});
			route("POST", V2 + "/codes", SESSION, redeem);
			route("GET", "/api/agreements", ANY, c => send(c, 200, "application/json",
				"[" + string.Join(",", list(store.Agreements, c.Q("userId") + "|" + c.Q("platform"))) + "]"));
			route("POST", "/api/agreements", ANY, c => {
				string body = c.Text();
				if (body == string.Empty) { send(c, 400, "text/plain", "no agreement"); return; }
				list(store.Agreements, (c.Session == null ? string.Empty : c.Session.UserId.ToString()) + "|" + c.Q("platform")).Add(body);
				send(c, 200, "text/plain", string.Empty);
			});
			route("POST", U + "/mails", SESSION, c => {
				var mail = new Mail { userId = c.Uid, type = c.Q("type"), brandName = c.Q("brandName"), body = c.Text() };
				if ((mail.type != "feedback" && mail.type != "partnerFeedback") || mail.body == string.Empty) { send(c, 400, "text/plain", "no mail"); return; }
				store.Mails.Add(mail);
				send(c, 200, "text/plain", string.Empty);
			});
			route("GET", U + "/branding", SESSION, c => {
				if (store.Branding == null) { send(c, 404, "text/plain", "no branding"); return; }
				send(c, 200, "application/json", store.Branding);
			});
			route("GET", U + "/notifications", SESSION, notifications);
			route("DELETE", U + @"/notifications/(?<n>\d+)", SESSION, c => {
				if (!store.Notifications.Any(n => n.id.ToString() == c.M.Groups["n"].Value)) { send(c, 404, "text/plain", "no such notification"); return; }
				store.DisabledNotifications.Add(c.Uid + "|" + c.M.Groups["n"].Value);
				send(c, 200, "text/plain", string.Empty);
			});
			route("GET", U + "/dictionary/search", SESSION, c => {
				string phrase = c.Q("phrase").Trim(), guid = c.Q("guid");
				var hits = phrase == string.Empty ? new List<DictionaryHit>() : store.Courses.Where(k => guid == string.Empty || k.Guid == guid)
					.SelectMany(k => k.Search(phrase).Select(p => new DictionaryHit { guid = k.Guid, pageNumber = p.Number, name = p.Element.GetAttribute("name"),
						question = text(p.Element, "question"), answer = text(p.Element, "answer") })).ToList();
				send(c, 200, "application/json;charset=utf-8", Json.ToString(hits));
			});
			route("GET", V2 + "/learnStats", SESSION, c => {
				DateTime from, to;
				if (!DateTime.TryParse(c.Q("dateFrom"), out from)) from = DateTime.MinValue;
				if (!DateTime.TryParse(c.Q("dateTo"), out to)) to = DateTime.MaxValue;
				send(c, 200, "application/json", Json.ToString(store.LearnStats(c.Uid, from.Date, to.Date)));
			});

			// update
			route("POST", "/api/applications/pc", NONE, update);
			route("GET", "/updates/(?<v>[^/]+)/setup\\.exe", NONE, c => {
				if (store.Update == null || store.Update.Version != c.M.Groups["v"].Value) { send(c, 404, "text/plain", "no such update"); return; }
				sendRange(c, "application/octet-stream", store.Update.Data);
			});

			// test-only admin
			route("POST", "/_test/accesses", NONE, c => {
				list(store.Accesses, store.Settings.UserId).Add(c.Text());
				send(c, 200, "text/plain", string.Empty);
			});
			route("POST", "/_test/codes", NONE, c => {
				store.Codes[c.Q("code")] = new Code { Details = c.Text() };
				send(c, 200, "text/plain", string.Empty);
			});
			route("POST", "/_test/branding", NONE, c => {
				store.Branding = c.Text();
				send(c, 200, "text/plain", string.Empty);
			});
			route("POST", "/_test/notifications", NONE, c => {
				var n = Json.FromString<Notification>(c.Text());
				store.Notifications.RemoveAll(o => o.id == n.id);
				store.Notifications.Add(n);
				send(c, 200, "text/plain", string.Empty);
			});
			route("POST", "/_test/update", NONE, c => {
				store.Update = new UpdateOffer { Version = c.Q("version"), Data = c.Body() };
				send(c, 200, "text/plain", string.Empty);
			});
			route("GET", "/_test/mails", NONE, c => send(c, 200, "application/json", Json.ToString(store.Mails)));
		}

		static void login(Call c)
		{
			// No credentials are asked for and no page is shown. Each call makes a fresh session
			// for the settings.json user, and earlier sessions stay valid, since nothing removes
			// them from store.Sessions.
			var s = store.NewSession();
			c.Ctx.Response.AppendHeader("Set-Cookie", "SMSESSIONID=" + s.Id + "; Path=/; HttpOnly");
			c.Ctx.Response.RedirectLocation = c.Base + "/sso/return?sessionId=" + s.Id + "&service=" + Uri.EscapeDataString(c.Base);
			send(c, 302, "text/plain", string.Empty);
		}

		static void session(Call c)
		{
			var s = c.Session;
			s.Counter++;
			send(c, 200, "application/json", Json.ToString(new JSession {
				id = s.Id, serviceTicket = s.Ticket, userId = s.UserId, username = store.Settings.UserName, userEmail = store.Settings.UserEmail,
				counter = s.Counter, created = unixMs(s.Created), modified = unixMs(s.Created)
			}));
		}

		static void learntCourses(Call c)
		{
			var result = store.Courses.Select(k => {
				short tree = short.Parse(k.Tree.GetAttribute("number"));
				var modified = k.Modified;
				return new JLearnedCourse {
					id = k.Id, guid = k.Guid, title = k.Text("title"), titlePrefix = k.Text("title-prefix"), titleSubtitle = k.Text("title-subtitle"),
					author = k.Text("author"), rightsOwner = k.Text("rights-owner"), type = k.Type, version = k.Version, status = "active",
					logoUrl = k.FindFile("logo.jpg") == null ? string.Empty : "media/" + k.Id + "/logo.jpg", createDate = k.CreateDate,
					languageSource = string.Empty, languageTaught = string.Empty, pagesConfiguration = string.Empty,
					treeNumber = tree, defTreeNumber = tree, treeGuid = k.Tree.GetAttribute("guid"), defTreeGuid = k.Tree.GetAttribute("guid"),
					allPages = k.Nodes.Count(n => n.Depth >= 2), introducedPages = store.IntroducedPages(c.Uid, k.Guid),
					selectedUnitNumber = int.TryParse(store.Attribute(c.Uid, k.Guid, "learned-course", "selected-unit-number"), out int unit) ? unit : 0,
					courseSize = k.Archive.Length, modified = Course.Format(modified), modifiedUTC = modified.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"),
					trees = new List<JTree> { new JTree { courseId = k.Id, number = tree, name = k.Tree.GetAttribute("name"), guid = k.Tree.GetAttribute("guid"),
						typeName = k.Tree.GetAttribute("type"), defaultTree = true } }
				};
			}).ToList();
			send(c, 200, "application/json", Json.ToString(result));
		}

		static void withCourse(Call c, Action<Course> run)
		{
			var course = store.Find(c.Guid);
			if (course == null)
			{
				send(c, 404, "text/plain", "no such course");
				return;
			}
			run(course);
		}

		/// <summary>
		/// A file a user sent, by its url, else a course file by course id and path.
		/// </summary>
		static void media(Call c)
		{
			string path = c.M.Groups["p"].Value, file;
			string type = Path.GetExtension(path) == ".mp3" ? "audio/mpeg" : Path.GetExtension(path) == ".jpg" ? "image/jpeg" : "application/octet-stream";
			if (store.Media.TryGetValue("/media/" + c.M.Groups["n"].Value + "/" + path, out file))
			{
				sendRange(c, type, File.ReadAllBytes(file));
				return;
			}
			var course = store.Courses.FirstOrDefault(k => k.Id.ToString() == c.M.Groups["n"].Value);
			var found = course == null ? null : course.FindFile(path);
			if (found == null)
			{
				send(c, 404, "text/plain", "no such file");
				return;
			}
			sendRange(c, type, found.Data);
		}

		static void getSync(Call c)
		{
			if (!store.Known(c.Uid, c.Guid))
			{
				send(c, 404, "text/plain", "no such course");
				return;
			}
			DateTime from;
			if (c.Q("from").StartsWith("0001-") || !DateTime.TryParse(c.Q("from"), out from))
			{
				from = DateTime.MinValue;
			}
			var ms = new MemoryStream();
			using (var w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
			{
				store.Write(w, c.Uid, c.Guid, c.Q("device"), from);
			}
			send(c, 200, "application/xml;charset=utf-8", Encoding.UTF8.GetString(ms.ToArray()));
		}

		static void putSync(Call c)
		{
			if (!store.Known(c.Uid, c.Guid))
			{
				send(c, 404, "text/plain", "no such course");
				return;
			}
			var doc = new XmlDocument();
			try
			{
				Stream body = new MemoryStream(c.Body());
				doc.Load(c.Q("compression") == "gzip" ? new GZipStream(body, CompressionMode.Decompress) : body);
			}
			catch (Exception e)
			{
				send(c, 400, "text/plain", e.Message);
				return;
			}
			bool kept = store.Put(c.Uid, c.Guid, c.Q("device"), c.Q("courseType") == string.Empty ? null : c.Q("courseType"), doc);
			send(c, kept ? 200 : 400, "text/plain", string.Empty);
		}

		/// <summary>
		/// multipart/form-data: fields name, hash, mediaId, pageNumber, type and the part "file".
		/// </summary>
		static void putMedia(Call c)
		{
			if (!store.Known(c.Uid, c.Guid))
			{
				send(c, 404, "text/plain", "no such course");
				return;
			}
			var fields = new Dictionary<string, string>();
			byte[] file = null;
			string boundary = Regex.Match(c.Req.ContentType ?? string.Empty, "boundary=\"?([^\";]+)\"?").Groups[1].Value;
			foreach (string part in latin1.GetString(c.Body()).Split(new[] { "--" + boundary }, StringSplitOptions.None))
			{
				int split = part.IndexOf("\r\n\r\n");
				if (boundary == string.Empty || split < 0)
				{
					continue;
				}
				string head = part.Substring(0, split), name = Regex.Match(head, "[;\\s]name=\"?([^\";\r\n]+)\"?").Groups[1].Value;
				byte[] content = latin1.GetBytes(part.Substring(split + 4, part.Length - split - 4 - (part.EndsWith("\r\n") ? 2 : 0)));
				if (name == "file")
				{
					file = content;
				}
				else
				{
					fields[name] = Encoding.UTF8.GetString(content);
				}
			}
			if (file == null || new[] { "name", "hash", "mediaId", "pageNumber", "type" }.Any(f => !fields.ContainsKey(f)))
			{
				send(c, 400, "text/plain", "incomplete upload");
				return;
			}
			bool kept = store.PutMedia(c.Uid, c.Guid, fields, file);
			send(c, kept ? 200 : 413, "text/plain", kept ? string.Empty : "quota exceeded");
		}

		static void redeem(Call c)
		{
			Code code;
			if (!store.Codes.TryGetValue(c.Q("code"), out code))
			{
				send(c, 404, "text/plain", "no such code");
				return;
			}
			if (code.RedeemedBy != 0)
			{
				send(c, 409, "text/plain", "code already used");
				return;
			}
			code.RedeemedBy = c.Uid;
			list(store.Accesses, c.Uid).Add(code.Details);
			send(c, 200, "text/plain", string.Empty);
		}

		static void notifications(Call c)
		{
			var result = store.Notifications.Where(n => string.IsNullOrEmpty(n.platform) || n.platform == c.Q("platform")).ToList();
			foreach (var n in result)
			{
				n.disabled = store.DisabledNotifications.Contains(c.Uid + "|" + n.id);
			}
			send(c, 200, "application/json", Json.ToString(result));
		}

		/// <summary>
		/// Offers the update a test set when it is newer than the asking application.
		/// </summary>
		static void update(Call c)
		{
			if (c.Q("platform") != "smcom-pc")
			{
				send(c, 404, "text/plain", "no such platform");
				return;
			}
			UpdateRequest req;
			Version asked, offered;
			try
			{
				req = Json.FromString<UpdateRequest>(c.Text());
				// a version with a suffix ("1.0.0+abc") is compared by its numbers
				asked = new Version(Regex.Match(req.application.version, @"^\d+(\.\d+){1,3}").Value);
			}
			catch (Exception e)
			{
				send(c, 400, "text/plain", e.Message);
				return;
			}
			var result = new List<UpdateReply>();
			if (store.Update != null && Version.TryParse(store.Update.Version, out offered) && offered > asked)
			{
				result.Add(new UpdateReply { size = store.Update.Data.Length, version = store.Update.Version, crc = Course.Md5(store.Update.Data),
					url = c.Base + "/updates/" + store.Update.Version + "/setup.exe" });
			}
			send(c, 200, "application/json", Json.ToString(result));
		}

		static List<string> list<T>(Dictionary<T, List<string>> lists, T key)
		{
			List<string> result;
			if (!lists.TryGetValue(key, out result))
			{
				result = lists[key] = new List<string>();
			}
			return result;
		}

		static string text(XmlElement page, string name)
		{
			var e = page.SelectSingleNode(name);
			return e == null ? string.Empty : e.InnerText;
		}

		static long unixMs(DateTime utc)
		{
			return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		}

		/// <summary>
		/// Text reply, gzip-compressed when the client accepts it.
		/// </summary>
		static void send(Call c, int status, string type, string text)
		{
			byte[] body = Encoding.UTF8.GetBytes(text);
			if (body.Length > 0 && (c.Req.Headers["Accept-Encoding"] ?? string.Empty).Contains("gzip"))
			{
				var ms = new MemoryStream();
				using (var gz = new GZipStream(ms, CompressionMode.Compress))
				{
					gz.Write(body, 0, body.Length);
				}
				body = ms.ToArray();
				c.Ctx.Response.AddHeader("Content-Encoding", "gzip");
			}
			send(c.Ctx, status, type, body);
		}

		/// <summary>
		/// Binary reply; a "Range: bytes=a-[b]" request gets 206 with that part, or 416 past the end.
		/// </summary>
		static void sendRange(Call c, string type, byte[] data)
		{
			c.Ctx.Response.AddHeader("Accept-Ranges", "bytes");
			// Only a single "bytes=a-b" or "bytes=a-" range is honoured. A suffix range such as
			// "bytes=-500", several ranges or another unit fall through to the whole body with
			// 200, which HTTP permits a server to send instead of 206.
			var m = Regex.Match(c.Req.Headers["Range"] ?? string.Empty, @"^bytes=(\d+)-(\d*)$");
			if (!m.Success)
			{
				send(c.Ctx, 200, type, data);
				return;
			}
			long start = long.Parse(m.Groups[1].Value), end = m.Groups[2].Value == string.Empty ? data.Length - 1 : Math.Min(long.Parse(m.Groups[2].Value), data.Length - 1);
			if (start > end)
			{
				c.Ctx.Response.AddHeader("Content-Range", "bytes */" + data.Length);
				send(c.Ctx, 416, type, new byte[0]);
				return;
			}
			c.Ctx.Response.AddHeader("Content-Range", "bytes " + start + "-" + end + "/" + data.Length);
			send(c.Ctx, 206, type, data.Skip((int)start).Take((int)(end - start + 1)).ToArray());
		}

		static void send(HttpListenerContext ctx, int status, string type, byte[] body)
		{
			Console.Error.WriteLine(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " " + status);
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = type;
			ctx.Response.ContentLength64 = body.Length;
			ctx.Response.OutputStream.Write(body, 0, body.Length);
			ctx.Response.Close();
		}
	}
}
