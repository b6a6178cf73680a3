/*
 * Runs the HTTP server with its request processor and controllers, without a window, against a
 * fresh database. The fixture seeds a signed-in session, one learned course backed by an empty
 * archive and a note. xUnit's IClassFixture shares one fixture across all tests in
 * HttpServerTests, so state one test changes, such as the selected unit or saved files, is still
 * there for the tests after it. The tests cover resource files and user-agent filtering, exact
 * route matching including the query string, multipart note uploads, whole and ranged media, and
 * window commands. The window commands need a MainForm running on its own STA thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using DORDANOR.Controllers;
using DORDANOR.Controllers.Course;
using DORDANOR.Controllers.RequestProcessor;
using DORDANOR.Global;
using DORDANOR.Model;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Model.Databases.SQLiteProvider;
using DORDANOR.Utils.Converters;
using DORDANOR.View.Gui.Forms;
using System.Windows.Forms;
using Xunit;

namespace DORDANOR.Tests
{
	/// <summary>
	/// The program's wiring without the window: a fresh database holding one signed-in user with one
	/// learned course (empty archive) and a note on page 5, served by HttpServer.
	/// </summary>
	public sealed class HttpServerFixture : IDisposable
	{
		/// <summary>
		/// The user id matches the seeded session. CourseId is the id the first course inserted
		/// into the fresh database receives.
		/// </summary>
		public const int UserId = 7;
		public const int CourseId = 1;
		public readonly MainController Ctrl;
		/// <summary>
		/// Cookies are off so that each request carries only the headers added by hand, such as the
		/// session cookie used to sign in.
		/// </summary>
		public readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = TimeSpan.FromSeconds(60) };

		public HttpServerFixture()
		{
			string dir = TestDatabase.NewFolder();
			SQLiteDbSchema.Init(Path.Combine(dir, "UserData.dat"), null);
			new EntityUserSession { Id = "session-7", UserId = UserId, UserName = "user" }.Insert();
			// The course's Path is the path of the empty archive that CreateEmpty makes in the
			// test folder.
			new EntityCourse { Guid = "guid-1", Title = "Course", Path = new LearnedCourseStorage(null).CreateEmpty("guid-1", dir) }.Insert();
			new EntityLearnedCourse { UserId = UserId, CourseId = CourseId }.Insert();
			new EntityNote { UserId = UserId, CourseId = CourseId, PageNumber = 5, Content = "note", Modified = DateTime.Now }.Insert();

			Ctrl = new MainController();
			// The server is started through a static call, so one server serves the whole fixture
			// until Dispose stops it.
			HttpServer.Start(new SyroTroRequestProcessor(new SyroTroController(Ctrl)));

			// The page signs in with the session cookie, which switches the controllers to the user.
			var signIn = new HttpRequestMessage(HttpMethod.Get, "/api/v2/sessions");
			signIn.Headers.Add("Cookie", "SMSESSIONID=session-7");
			// The constructor fails unless sign-in succeeds, so every test starts as the seeded
			// user.
			Assert.Equal(HttpStatusCode.OK, Send(signIn).StatusCode);
		}

		public HttpResponseMessage Send(HttpRequestMessage req)
		{
			// Request paths are written relative, for example "/api/environment"; OriginalString
			// keeps that text so it can be appended to the server address.
			req.RequestUri = new Uri(HttpServer.ADRESS + req.RequestUri.OriginalString);
			// Every request carries the program's own user agent, because the server gives no
			// reply to any other.
			req.Headers.TryAddWithoutValidation("User-Agent", GlobalSettings.USER_AGENT);
			return Client.SendAsync(req).GetAwaiter().GetResult();
		}

		public HttpResponseMessage Send(HttpMethod method, string path, HttpContent body = null)
		{
			return Send(new HttpRequestMessage(method, path) { Content = body });
		}

		public void Dispose()
		{
			HttpServer.Stop();
			Client.Dispose();
			Ctrl.Dispose();
		}
	}

	public class HttpServerTests : IClassFixture<HttpServerFixture>
	{
		private readonly HttpServerFixture f;

		public HttpServerTests(HttpServerFixture fixture)
		{
			f = fixture;
		}

		private static string text(HttpResponseMessage res)
		{
			return res.Content.ReadAsStringAsync().Result;
		}

		private static byte[] bytes(HttpResponseMessage res)
		{
			return res.Content.ReadAsByteArrayAsync().Result;
		}

		[Fact]
		public void ResourceFilesAreServedOnlyToTheBrowser()
		{
			string page = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resources", "index-desktop.html"));
			foreach (string path in new[] { "/", "/index-desktop.html" })
			{
				var res = f.Send(HttpMethod.Get, path);
				Assert.Equal(HttpStatusCode.OK, res.StatusCode);
				Assert.Equal("text/html", res.Content.Headers.ContentType.MediaType);
				Assert.Equal(page, text(res));
			}
			Assert.Equal(HttpStatusCode.NotFound, f.Send(HttpMethod.Get, "/missing.html").StatusCode);

			// Another user agent is dropped without a reply.
			using (var other = new HttpClient { Timeout = TimeSpan.FromSeconds(3) })
			{
				other.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "Mozilla/5.0");
				// The server never replies to the foreign agent, so the 3-second timeout ends the
				// call. HttpClient reports a timeout as a cancellation.
				Assert.ThrowsAny<OperationCanceledException>(() => other.GetAsync(HttpServer.ADRESS + "/index-desktop.html").GetAwaiter().GetResult());
			}
		}

		[Fact]
		public void RoutesMatchTheWholeUrlWithItsQueryString()
		{
			var env = f.Send(HttpMethod.Get, "/api/environment");
			Assert.Equal(HttpStatusCode.OK, env.StatusCode);
			// The environment reply points its single sign-on address at the server's own page.
			Assert.Equal(HttpServer.ADRESS + "/index-desktop.html", Json.FromString<JEnvironment>(text(env)).ssoService);
			// A query string or an extra letter makes the URL differ from the route, which gives
			// 404.
			Assert.Equal(HttpStatusCode.NotFound, f.Send(HttpMethod.Get, "/api/environment?x=1").StatusCode);
			Assert.Equal(HttpStatusCode.NotFound, f.Send(HttpMethod.Get, "/api/environments").StatusCode);

			string course = "/api/users/" + HttpServerFixture.UserId + "/learntCourses/" + HttpServerFixture.CourseId;
			// A non-numeric value or an extra parameter fails to match and leaves the stored unit
			// at 0. The same URL sent with GET also gives 404 and leaves the stored 3.
			Assert.Equal(HttpStatusCode.NotFound, f.Send(HttpMethod.Put, course + "?selectedUnitNumber=three").StatusCode);
			Assert.Equal(HttpStatusCode.NotFound, f.Send(HttpMethod.Put, course + "?selectedUnitNumber=3&x=1").StatusCode);
			Assert.Equal(0, stored().SelectedUnitNum);
			Assert.Equal(HttpStatusCode.OK, f.Send(HttpMethod.Put, course + "?selectedUnitNumber=3").StatusCode);
			Assert.Equal(3, stored().SelectedUnitNum);
			Assert.Equal(HttpStatusCode.NotFound, f.Send(HttpMethod.Get, course + "?selectedUnitNumber=4").StatusCode);
			Assert.Equal(3, stored().SelectedUnitNum);
		}

		private static EntityLearnedCourse stored()
		{
			// Reads a fresh row from the database on each call, so each check sees what the server
			// stored.
			var lc = new EntityLearnedCourse();
			Assert.True(lc.Load(HttpServerFixture.UserId, HttpServerFixture.CourseId));
			return lc;
		}

		[Fact]
		public void MultipartNoteMediaIsStoredInTheCourse()
		{
			string url = "/api/users/" + HttpServerFixture.UserId + "/courses/" + HttpServerFixture.CourseId + "/pages/5/notes/media";
			// The 300 bytes are the values 0 to 255 and then 0 to 43, since the cast to byte
			// wraps.
			byte[] png = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();

			var noFile = new MultipartFormDataContent { { new StringContent("2"), "number" } };
			// A form without a file part is refused with 404.
			Assert.Equal(HttpStatusCode.NotFound, f.Send(HttpMethod.Put, url, noFile).StatusCode);

			var body = new MultipartFormDataContent();
			body.Add(new StringContent("2"), "number");
			body.Add(new ByteArrayContent(png), "file", "picture.png");
			Assert.Equal(HttpStatusCode.OK, f.Send(HttpMethod.Put, url, body).StatusCode);

			// The number field 2 becomes the file name 2.png, under the note's user and page, 7
			// and 5.
			string path = "media/notes/" + HttpServerFixture.UserId + "/5/2.png";
			Assert.Equal(png, f.Ctrl.Course.LearnedCourses.Storage.ReadFileBytes(HttpServerFixture.CourseId, path));
			// The upload is also recorded for synchronization, as an added file of 300 bytes whose
			// media id is the number field.
			var sync = new EntitySynchronizationFile();
			Assert.True(sync.Load(HttpServerFixture.CourseId, path));
			Assert.Equal("2", sync.MediaId);
			Assert.Equal(300, sync.Length);
			Assert.True(sync.Added);
		}

		[Fact]
		public void CourseMediaIsServedWholeOrFromARange()
		{
			var storage = f.Ctrl.Course.LearnedCourses.Storage;
			byte[] mp3 = Enumerable.Range(0, 100).Select(i => (byte)(i + 1)).ToArray();
			byte[] css = Encoding.UTF8.GetBytes("body { color: red; }");
			Assert.True(storage.SaveFile(HttpServerFixture.CourseId, 0, mp3, "sounds/a.mp3"));
			Assert.True(storage.SaveFile(HttpServerFixture.CourseId, 0, css, "styles/b.css"));
			string media = "/media/" + HttpServerFixture.CourseId + "/";

			// Unlike API routes, a media path still matches with a query string after it.
			var whole = f.Send(HttpMethod.Get, media + "styles/b.css?v=1");
			Assert.Equal(HttpStatusCode.OK, whole.StatusCode);
			Assert.Equal("text/css", whole.Content.Headers.ContentType.MediaType);
			Assert.Equal(css, bytes(whole));
			Assert.Equal(mp3, bytes(f.Send(HttpMethod.Get, media + "sounds/a.mp3")));
			Assert.Equal(HttpStatusCode.NotFound, f.Send(HttpMethod.Get, media + "sounds/none.mp3").StatusCode);

			var req = new HttpRequestMessage(HttpMethod.Get, media + "sounds/a.mp3");
			// An open-ended range from byte 40 of a 100-byte file returns bytes 40 to 99. That is
			// 60 bytes, with 206 and a Content-Range of "bytes 40-99/100".
			req.Headers.Add("Range", "bytes=40-");
			var part = f.Send(req);
			Assert.Equal(HttpStatusCode.PartialContent, part.StatusCode);
			Assert.Equal("bytes 40-99/100", part.Content.Headers.GetValues("Content-Range").Single());
			Assert.Equal("audio/mpeg", part.Content.Headers.ContentType.MediaType);
			Assert.Equal(mp3.Skip(40).ToArray(), bytes(part));
		}

		[Fact]
		public void FullScreenAndExitActOnTheWindow()
		{
			MainForm window = null;
			var shown = new System.Threading.ManualResetEvent(false);
			Exception failure = null;
			var ui = new System.Threading.Thread(() =>
			{
				try
				{
					window = new MainForm(f.Ctrl);
					// Shown tells the test thread that the window is up. A failure also sets the
					// event, so the wait does not run out its 30 seconds.
					window.Shown += (s, e) => shown.Set();
					// Setting the window as the controller's view lets the fullscreen and exit
					// routes act on it.
					f.Ctrl.View = window;
					Application.Run(window);
				}
				catch (Exception e)
				{
					failure = e;
					shown.Set();
				}
			});
			// Windows Forms needs a single-threaded apartment for its UI thread.
			ui.SetApartmentState(System.Threading.ApartmentState.STA);
			ui.Start();
			Assert.True(shown.WaitOne(30000));
			Assert.Null(failure);
			// The border style is read through Invoke, so the window is only touched on its own
			// thread.
			Func<FormBorderStyle> border = () => (FormBorderStyle)window.Invoke(new Func<FormBorderStyle>(() => window.FormBorderStyle));

			// Each fullscreen post toggles the window: the first removes the border and the second
			// restores a sizable one.
			Assert.Equal(HttpStatusCode.OK, f.Send(HttpMethod.Post, "/api/fullscreen", new ByteArrayContent(new byte[0])).StatusCode);
			Assert.Equal(FormBorderStyle.None, border());
			f.Send(HttpMethod.Post, "/api/fullscreen", new ByteArrayContent(new byte[0]));
			Assert.Equal(FormBorderStyle.Sizable, border());

			Assert.Equal(HttpStatusCode.OK, f.Send(HttpMethod.Post, "/api/exit", new ByteArrayContent(new byte[0])).StatusCode);
			// Exit closes the window, which ends Application.Run and lets the UI thread finish
			// within 30 seconds.
			Assert.True(ui.Join(30000));
		}
	}
}
