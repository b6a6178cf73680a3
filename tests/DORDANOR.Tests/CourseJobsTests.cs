/*
 * Drives a running instance of the program through its local HTTP API and checks each result in
 * the reply and also directly in its database and on disk. One test takes a learned course through
 * listing, unit and tree selection, page dismissal, relocation and removal. For the relocation it
 * answers a native folder dialog by driving the mouse and keyboard with xdotool. The other test
 * reads units, page lists, single pages, next-page lookups, page file lists and media, including a
 * read from an offset. Steps within a test build on what earlier steps stored, so their order
 * matters.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace DORDANOR.Tests
{
	/// <summary>
	/// Learned courses (job 7) and units and pages (job 9) over the local API, on the platform stand-in's course.
	/// </summary>
	public class CourseJobsTests
	{
		/// <summary>
		/// Runs xdotool with the given arguments and returns its trimmed standard output. A search
		/// that finds no window prints nothing, so the relocation loop treats an empty string as
		/// "dialog not shown yet".
		/// </summary>
		private static string xdotool(string args)
		{
			var psi = new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true };
			using (var p = Process.Start(psi))
			{
				// The output is read to the end before waiting for exit, so a child that fills the
				// output pipe cannot block while the test waits on it.
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output.Trim();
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
				program.NewPage("q", out _);
				// The list carries the course's guid and also a personal course whose guid is
				// "memocards_" followed by the user's id.
				string list = program.Get("api/users/{u}/learntCourses");
				Assert.Contains("\"guid\":\"" + RunningProgram.CourseGuid + "\"", list);
				Assert.Contains("\"guid\":\"memocards_" + program.UserId + "\"", list);
				Assert.Contains("\"allPages\":3", program.Get(course));
				// An unknown course id gives 404, while another user's list gives 500.
				Assert.Equal(404, program.Status("GET", "api/users/{u}/learntCourses/0"));
				Assert.Equal(500, program.Status("GET", "api/users/" + (program.UserId + 1) + "/learntCourses"));
				Assert.Contains("\"" + id + "\":{\"doneNewPages\":0", program.Get("api/users/{u}/learntCourses/stats"));

				// Both selections answer 200, but the stored value after selecting 1 and then 0 is
				// still 1, so unit 0 is accepted without being saved.
				Assert.Equal(200, program.Status("PUT", course + "?selectedUnitNumber=1"));
				Assert.Equal(200, program.Status("PUT", course + "?selectedUnitNumber=0"));
				Assert.Equal(1, program.Number("SELECT SelectedUnitNum FROM LearnedCourses WHERE CourseId = " + id));

				// a second tree of the course, as a synchronization would bring it
				program.Exec("INSERT INTO Trees (CourseId, Number, Guid, Type, Name, IsDefault, Modified) VALUES (" + id + ", 2, 'second', 0, 'Second', 0, '2024-01-01')");
				// Tree 2 exists once the row is inserted and is stored. Tree 3 does not exist, yet
				// the request still answers 200 and leaves 2 in place.
				Assert.Equal(200, program.Status("PUT", "api/users/{u}/learntCourses/" + RunningProgram.CourseGuid + "/trees/2"));
				Assert.Equal(200, program.Status("PUT", "api/users/{u}/learntCourses/" + RunningProgram.CourseGuid + "/trees/3"));
				Assert.Equal(2, program.Number("SELECT TreeNumber FROM LearnedCourses WHERE CourseId = " + id));

				// dismissed pages are graded known once; a page put back is not dismissed
				Assert.Equal(200, program.Status("DELETE", course + "/page/2"));
				Assert.Equal(200, program.Status("DELETE", course + "/page/3"));
				Assert.Equal(200, program.Status("PUT", course + "/page/2"));
				// Page 0 is refused with 500, unlike the real pages before it.
				Assert.Equal(500, program.Status("DELETE", course + "/page/0"));
				// Only page 3 stays dismissed after page 2 is put back. Both touched pages still
				// leave two LearnedPages rows for the course.
				Assert.Equal("3", program.Row("SELECT GROUP_CONCAT(PageNumber) FROM Repetitions WHERE Dismissed AND CourseId = " + id)[0]);
				Assert.Equal(2, program.Number("SELECT COUNT(*) FROM LearnedPages WHERE CourseId = " + id));

				// relocate: the window's folder dialog is answered with the one folder on the test's desktop
				string desktop = Path.Combine(program.Config, "Desktop"), old = (string)program.Row("SELECT Path FROM Courses WHERE Id = " + id)[0];
				Directory.CreateDirectory(Path.Combine(desktop, "moved"));
				// The XDG user-dirs file points the desktop at the test's own folder, so the
				// dialog's Desktop entry holds only "moved".
				File.WriteAllText(Path.Combine(program.Config, "user-dirs.dirs"), "XDG_DESKTOP_DIR=\"" + desktop + "\"\n");
				// Course id 0 fails with 500 before any dialog opens.
				Assert.Equal(500, program.Status("POST", "api/users/{u}/courses/0/relocate"));
				// The relocate request blocks until the dialog is answered, so it runs on another
				// task while this thread drives the dialog.
				var relocate = Task.Run(() => program.Status("POST", "api/users/{u}/courses/" + id + "/relocate"));
				string dialog = "";
				// Polls up to 300 times at 100 ms, about 30 seconds, until a visible window with
				// that title gives its id.
				for (int i = 0; i < 300 && dialog == ""; i++)
				{
					Thread.Sleep(100);
					dialog = xdotool("search --onlyvisible --name \"Browse For Folder\"");
				}
				// Desktop's row, then past Personal, My Computer and My Network to the desktop's folder
				xdotool("mousemove --window " + dialog + " 80 70 click 1");
				xdotool("key --delay 200 Down Down Down Down Return");
				Assert.Equal(200, await relocate);
				// The new location is the chosen folder, then the course guid, then course.bin,
				// for example Desktop/moved/<guid>/course.bin.
				string moved = Path.Combine(desktop, "moved", RunningProgram.CourseGuid, "course.bin");
				Assert.Equal(moved, program.Row("SELECT Path FROM Courses WHERE Id = " + id)[0]);
				Assert.True(File.Exists(moved));
				Assert.False(Directory.Exists(Path.GetDirectoryName(old)));

				// removed: the course's pages and learning go, the archive keeps its header and logo
				Assert.Equal(200, program.Status("DELETE", "api/users/{u}/learntCourses?guid=unknown"));
				Assert.Equal(200, program.Status("DELETE", "api/users/{u}/learntCourses?guid=" + RunningProgram.CourseGuid));
				Assert.Equal(0, program.Number("SELECT COUNT(*) FROM Pages WHERE CourseId = " + id));
				Assert.Equal(0, program.Number("SELECT COUNT(*) FROM Repetitions WHERE CourseId = " + id));
				Assert.Equal(2, program.Number("SELECT Status FROM LearnedCourses WHERE CourseId = " + id));
				// The expected size is 40 bytes of header plus the logo's length, so nothing else
				// stays in the archive.
				Assert.Equal(40 + new FileInfo(RunningProgram.CourseFile("logo.jpg")).Length, new FileInfo(moved).Length);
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
				// Exactly three entries of the unit list carry depth 2.
				Assert.Equal(3, Regex.Matches(units, "\"depth\":2").Count);
				Assert.Equal(404, program.Status("GET", "api/users/{u}/courses/0/units"));
				Assert.Contains("\"courseId\":" + id + ",", program.Get(courses + "/units/1"));
				Assert.Contains("\"content-type\":\"interactive-video\"", program.Get("api/courses/" + id + "/movies/1"));
				Assert.Equal(404, program.Status("GET", "api/courses/" + id + "/movies/0"));

				// Collects every "number" value in document order and joins them with commas, so
				// pages 2, 3 and 4 give "2,3,4".
				Func<string, string> numbers = json => string.Join(",", Regex.Matches(json, "\"number\":(\\d+)").Cast<Match>().Select(m => m.Groups[1].Value));
				string pages = program.Get("api/users/{u}/learntCourses/" + id + "/pages?lt=1&rt=8");
				Assert.Equal("2,3,4", numbers(pages));
				Assert.Equal(3, Regex.Matches(pages, "\"mode\":\"new_material\"").Count);
				Assert.Equal("3", numbers(program.Get("api/users/{u}/learntCourses/" + id + "/pages?lt=3&rt=6")));

				string page = program.Get(courses + "/pages/2");
				Assert.Contains("\"question\":\"hola\"", page);
				// The JSON escapes each slash as "\/", so the expected strings escape them too.
				Assert.Contains("\"files\":[\"\\/media\\/" + id + "\\/snd\\/hello.mp3\"]", page);
				// In mixed-repetitions mode the page also names a background, given without a
				// leading slash.
				Assert.Contains("\"background\":\"media\\/" + id + "\\/misc\\/backgrounds\\/00001b.jpg\"", program.Get(courses + "/pages/2?mode=mixed-repetitions"));
				Assert.Equal(404, program.Status("GET", courses + "/pages/0"));
				// From page 1 the next page is 2, from 5 it is the page asking "gracias", and from
				// 8 there is none, which gives 404.
				Assert.Contains("\"number\":2,", program.Get(courses + "/pages/next?from=1"));
				Assert.Contains("\"question\":\"gracias\"", program.Get(courses + "/pages/next?from=5"));
				Assert.Equal(404, program.Status("GET", courses + "/pages/next?from=8"));

				Assert.Equal("[{\"file\":\"snd\\/hello.mp3\",\"hash\":\"\",\"id\":0,\"path\":" + id + ",\"type\":\"\"}]", program.Get(courses + "/pages/2/files"));
				Assert.Equal("[]", program.Get(courses + "/pages/3/files"));
				// An unknown page's file list answers 204, not 404 as the other lookups do.
				Assert.Equal(204, program.Status("GET", courses + "/pages/0/files"));

				byte[] mp3 = File.ReadAllBytes(RunningProgram.CourseFile("snd/hello.mp3"));
				// With no offset the whole file comes back with 200. With offset 100 the reply is
				// the file minus its first 100 bytes, with 206.
				Assert.Equal(mp3, program.Bytes("media/" + id + "/snd/hello.mp3", null, out int code));
				Assert.Equal(200, code);
				Assert.Equal(mp3.Skip(100).ToArray(), program.Bytes("media/" + id + "/snd/hello.mp3", 100, out code));
				Assert.Equal(206, code);
				Assert.Equal(File.ReadAllBytes(RunningProgram.CourseFile("logo.jpg")), program.Bytes("media/" + id + "/logo.jpg", null, out code));
				program.Bytes("media/" + id + "/snd/missing.mp3", null, out code);
				Assert.Equal(404, code);
			}
		}
	}
}
