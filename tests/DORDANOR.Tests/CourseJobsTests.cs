using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DORDANOR.Global;
using Xunit;

namespace DORDANOR.Tests
{
	/// <summary>
	/// Learned courses (job 7) and units and pages (job 9) over the local API, on the platform stand-in's course.
	/// </summary>
	public class CourseJobsTests
	{
		private const string guid = "6f1c2a3e-0b5d-4c1e-9a7f-2d3b4c5e6f70";
		private static readonly string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "platform-data", "courses", "everyday-words", "media");

		private static int status(RunningProgram program, string method, string path)
		{
			program.Call(method, path, out int status);
			return status;
		}

		private static long row(RunningProgram program, string sql)
		{
			return Convert.ToInt64(program.Row(sql)[0]);
		}

		private static string xdotool(string args)
		{
			var psi = new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true };
			using (var p = Process.Start(psi))
			{
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output.Trim();
			}
		}

		/// <summary>A media file as the page's player asks for it (bytes, optional Range).</summary>
		private static byte[] media(RunningProgram program, string path, int? from, out int status)
		{
			var req = (HttpWebRequest)WebRequest.Create(program.Address + "/" + path);
			req.UserAgent = GlobalSettings.USER_AGENT;
			if (from != null)
			{
				req.AddRange(from.Value);
			}
			try
			{
				using (var res = (HttpWebResponse)req.GetResponse())
				using (var ms = new MemoryStream())
				{
					res.GetResponseStream().CopyTo(ms);
					status = (int)res.StatusCode;
					return ms.ToArray();
				}
			}
			catch (WebException e) when (e.Response != null)
			{
				status = (int)((HttpWebResponse)e.Response).StatusCode;
				return null;
			}
		}

		[Fact]
		public async Task LearnedCoursesAreListedSetDismissedRelocatedAndRemoved()
		{
			using (var program = new RunningProgram())
			{
				int id = program.GetCourse();
				string course = "api/users/{u}/learntCourses/" + id;
				// the user's own course makes the list two long
				program.Call("POST", "api/users/{u}/pages?contentType=json", out int made, "{\"question\":\"{\\\"content\\\":\\\"q\\\"}\",\"answer\":\"{\\\"content\\\":\\\"a\\\"}\"}");
				Assert.Equal(200, made);
				string list = program.Get("api/users/{u}/learntCourses");
				Assert.Contains("\"guid\":\"" + guid + "\"", list);
				Assert.Contains("\"guid\":\"memocards_" + program.UserId + "\"", list);
				Assert.Contains("\"allPages\":3", program.Get(course));
				Assert.Equal(404, status(program, "GET", "api/users/{u}/learntCourses/0"));
				Assert.Equal(500, status(program, "GET", "api/users/" + (program.UserId + 1) + "/learntCourses"));
				Assert.Contains("\"" + id + "\":{\"doneNewPages\":0", program.Get("api/users/{u}/learntCourses/stats"));

				Assert.Equal(200, status(program, "PUT", course + "?selectedUnitNumber=1"));
				Assert.Equal(200, status(program, "PUT", course + "?selectedUnitNumber=0"));
				Assert.Equal(1, row(program, "SELECT SelectedUnitNum FROM LearnedCourses WHERE CourseId = " + id));

				// a second tree of the course, as a synchronization would bring it
				using (var c = new SQLiteConnection("Data Source=" + program.Database))
				{
					c.Open();
					new SQLiteCommand("INSERT INTO Trees (CourseId, Number, Guid, Type, Name, IsDefault, Modified) VALUES (" + id + ", 2, 'second', 0, 'Second', 0, '2024-01-01')", c).ExecuteNonQuery();
				}
				Assert.Equal(200, status(program, "PUT", "api/users/{u}/learntCourses/" + guid + "/trees/2"));
				Assert.Equal(200, status(program, "PUT", "api/users/{u}/learntCourses/" + guid + "/trees/3"));
				Assert.Equal(2, row(program, "SELECT TreeNumber FROM LearnedCourses WHERE CourseId = " + id));

				// dismissed pages are graded known once; a page put back is not dismissed
				Assert.Equal(200, status(program, "DELETE", course + "/page/2"));
				Assert.Equal(200, status(program, "DELETE", course + "/page/3"));
				Assert.Equal(200, status(program, "PUT", course + "/page/2"));
				Assert.Equal(500, status(program, "DELETE", course + "/page/0"));
				Assert.Equal("3", program.Row("SELECT GROUP_CONCAT(PageNumber) FROM Repetitions WHERE Dismissed AND CourseId = " + id)[0]);
				Assert.Equal(2, row(program, "SELECT COUNT(*) FROM LearnedPages WHERE CourseId = " + id));

				// relocate: the window's folder dialog is answered with the one folder on the test's desktop
				string desktop = Path.Combine(program.Config, "Desktop"), old = (string)program.Row("SELECT Path FROM Courses WHERE Id = " + id)[0];
				Directory.CreateDirectory(Path.Combine(desktop, "moved"));
				File.WriteAllText(Path.Combine(program.Config, "user-dirs.dirs"), "XDG_DESKTOP_DIR=\"" + desktop + "\"\n");
				Assert.Equal(500, status(program, "POST", "api/users/{u}/courses/0/relocate"));
				var relocate = Task.Run(() => status(program, "POST", "api/users/{u}/courses/" + id + "/relocate"));
				string dialog = "";
				for (int i = 0; i < 300 && dialog == ""; i++)
				{
					Thread.Sleep(100);
					dialog = xdotool("search --name \"Browse For Folder\"");
				}
				Thread.Sleep(2000);
				// Desktop's row, then past Personal, My Computer and My Network to the desktop's folder
				xdotool("mousemove --window " + dialog + " 80 70 click 1");
				xdotool("key --delay 200 Down Down Down Down Return");
				Assert.Equal(200, await relocate);
				string moved = Path.Combine(desktop, "moved", guid, "course.bin");
				Assert.Equal(moved, program.Row("SELECT Path FROM Courses WHERE Id = " + id)[0]);
				Assert.True(File.Exists(moved));
				Assert.False(Directory.Exists(Path.GetDirectoryName(old)));

				// removed: the course's pages and learning go, the archive keeps its header and logo
				Assert.Equal(200, status(program, "DELETE", "api/users/{u}/learntCourses?guid=unknown"));
				Assert.Equal(200, status(program, "DELETE", "api/users/{u}/learntCourses?guid=" + guid));
				Assert.Equal(0, row(program, "SELECT COUNT(*) FROM Pages WHERE CourseId = " + id));
				Assert.Equal(0, row(program, "SELECT COUNT(*) FROM Repetitions WHERE CourseId = " + id));
				Assert.Equal(2, row(program, "SELECT Status FROM LearnedCourses WHERE CourseId = " + id));
				Assert.Equal(40 + new FileInfo(Path.Combine(data, "logo.jpg")).Length, new FileInfo(moved).Length);
			}
		}

		[Fact]
		public void UnitsPagesAndMediaAreServed()
		{
			using (var program = new RunningProgram())
			{
				int id = program.GetCourse();
				string courses = "api/users/{u}/courses/" + id;
				string units = program.Get(courses + "/units");
				Assert.Contains("\"name\":\"Unit 1: Greetings\",\"number\":1,\"pagesNumber\":3", units);
				Assert.Equal(3, Regex.Matches(units, "\"depth\":2").Count);
				Assert.Equal(404, status(program, "GET", "api/users/{u}/courses/0/units"));
				Assert.Contains("\"courseId\":" + id + ",", program.Get(courses + "/units/1"));
				Assert.Contains("\"content-type\":\"interactive-video\"", program.Get("api/courses/" + id + "/movies/1"));
				Assert.Equal(404, status(program, "GET", "api/courses/" + id + "/movies/0"));

				Func<string, string> numbers = json => string.Join(",", Regex.Matches(json, "\"number\":(\\d+)").Cast<Match>().Select(m => m.Groups[1].Value));
				string pages = program.Get("api/users/{u}/learntCourses/" + id + "/pages?lt=1&rt=8");
				Assert.Equal("2,3,4", numbers(pages));
				Assert.Equal(3, Regex.Matches(pages, "\"mode\":\"new_material\"").Count);
				Assert.Equal("3", numbers(program.Get("api/users/{u}/learntCourses/" + id + "/pages?lt=3&rt=6")));

				string page = program.Get(courses + "/pages/2");
				Assert.Contains("\"question\":\"hola\"", page);
				Assert.Contains("\"files\":[\"\\/media\\/" + id + "\\/snd\\/hello.mp3\"]", page);
				Assert.Contains("\"background\":\"media\\/" + id + "\\/misc\\/backgrounds\\/00001b.jpg\"", program.Get(courses + "/pages/2?mode=mixed-repetitions"));
				Assert.Equal(404, status(program, "GET", courses + "/pages/0"));
				Assert.Contains("\"number\":2,", program.Get(courses + "/pages/next?from=1"));
				Assert.Contains("\"question\":\"gracias\"", program.Get(courses + "/pages/next?from=5"));
				Assert.Equal(404, status(program, "GET", courses + "/pages/next?from=8"));

				Assert.Equal("[{\"file\":\"snd\\/hello.mp3\",\"hash\":\"\",\"id\":0,\"path\":" + id + ",\"type\":\"\"}]", program.Get(courses + "/pages/2/files"));
				Assert.Equal("[]", program.Get(courses + "/pages/3/files"));
				Assert.Equal(204, status(program, "GET", courses + "/pages/0/files"));

				byte[] mp3 = File.ReadAllBytes(Path.Combine(data, "snd", "hello.mp3"));
				Assert.Equal(mp3, media(program, "media/" + id + "/snd/hello.mp3", null, out int code));
				Assert.Equal(200, code);
				Assert.Equal(mp3.Skip(100).ToArray(), media(program, "media/" + id + "/snd/hello.mp3", 100, out code));
				Assert.Equal(206, code);
				Assert.Equal(File.ReadAllBytes(Path.Combine(data, "logo.jpg")), media(program, "media/" + id + "/logo.jpg", null, out code));
				media(program, "media/" + id + "/snd/missing.mp3", null, out code);
				Assert.Equal(404, code);
			}
		}
	}
}
