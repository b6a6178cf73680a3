using System;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using DORDANOR.Utils.Converters;
using Xunit;

namespace DORDANOR.Tests
{
	/// <summary>
	/// Getting the platform stand-in's course: bootstrap, prefetch, synchronize, download of sync files, and reset.
	/// </summary>
	public class OnlineCourseTests
	{
		private const string GUID = "6f1c2a3e-0b5d-4c1e-9a7f-2d3b4c5e6f70";
		private const string ANSWER = "{\"value\":5,\"time\":3000,\"partialTime\":{\"timeToCheck\":1000,\"timeToGrade\":2000}}";

		private static int status(RunningProgram program, string method, string path)
		{
			program.Call(method, path, out int status);
			return status;
		}

		private static long scalar(RunningProgram program, string sql)
		{
			return Convert.ToInt64(program.Row(sql)[0]);
		}

		private static void exec(RunningProgram program, string sql)
		{
			using (var c = new SQLiteConnection("Data Source=" + program.Database))
			{
				c.Open();
				new SQLiteCommand(sql, c).ExecuteNonQuery();
			}
		}

		// The stand-in's own answer, as another device of the user asks it.
		private static string platform(RunningProgram program, string path)
		{
			using (var web = new WebClient { Encoding = Encoding.UTF8 })
			{
				web.Headers[HttpRequestHeader.Cookie] = "SMSESSIONID=" + program.SessionId;
				return web.DownloadString(program.PlatformAddress + path);
			}
		}

		private static string md5(string dataFile)
		{
			using (var md5 = MD5.Create())
			{
				string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "platform-data", "courses", "everyday-words", "media", dataFile);
				return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", "").ToLowerInvariant();
			}
		}

		private static void completed(RunningProgram program, string progressPath)
		{
			string progress = "";
			for (int i = 0; i < 300 && !progress.Contains("\"completed\""); i++)
			{
				Thread.Sleep(100);
				progress = program.Call("GET", progressPath, out int status);
			}
			Assert.Contains("\"completed\"", progress);
		}

		private static void offline(RunningProgram program)
		{
			program.Platform.Kill();
			program.Platform.WaitForExit();
		}

		private static int subscribe(RunningProgram program)
		{
			program.Get("api/v2/sessions");
			program.Get("api/bootstrap");
			return (int)scalar(program, "SELECT Id FROM Courses WHERE Guid = '" + GUID + "'");
		}

		[Fact]
		public void BootstrapSubscribesThePlatformsCourseAndDropsOldDrillsAndDays()
		{
			using (var program = new RunningProgram())
			{
				int today = DateInDays.Today, u = program.UserId;
				exec(program, "INSERT INTO Drills (UserId, CourseId, PageNumber, Date, Modified) VALUES (" + u + ", 1, 2, " + (today - 1) + ", 0), (" + u + ", 1, 3, " + today + ", 0)");
				exec(program, "INSERT INTO CalendarDays (UserId, Day, Disabled, Modified) VALUES (" + u + ", " + (today - 40) + ", 1, 0), (" + u + ", " + (today - 5) + ", 1, 0)");
				int id = subscribe(program);

				// INACTIVE, its default tree, its logo in a new archive headed by the course guid
				Assert.Equal(2, scalar(program, "SELECT Status FROM LearnedCourses WHERE CourseId = " + id));
				Assert.Equal("0d2e4f60-8a1b-4c3d-9e5f-7a8b9c0d1e2f", program.Row("SELECT Guid FROM Trees WHERE IsDefault AND CourseId = " + id)[0]);
				Assert.Equal(md5("logo.jpg"), program.Row("SELECT Hash FROM CoursesFiles WHERE PageNumber = 0 AND Path = 'logo.jpg' AND CourseId = " + id)[0]);
				string archive = (string)program.Row("SELECT Path FROM Courses WHERE Id = " + id)[0];
				Assert.StartsWith(GUID.PadRight(40), Encoding.ASCII.GetString(File.ReadAllBytes(archive)));
				string list = program.Get("api/users/{u}/learntCourses");
				Assert.Contains("\"logoUrl\":\"\\/media\\/" + id + "\\/logo.jpg\"", list);
				Assert.Contains("\"status\":\"inactive\"", list);

				Assert.Equal(1, scalar(program, "SELECT COUNT(*) FROM Drills"));
				Assert.Equal(today, scalar(program, "SELECT Date FROM Drills"));
				Assert.Equal((today - 5).ToString(), program.Row("SELECT group_concat(Day) FROM CalendarDays")[0]);

				// offline the local list stands
				offline(program);
				program.Get("api/bootstrap");
				Assert.Equal(1, scalar(program, "SELECT COUNT(*) FROM LearnedCourses"));
			}
		}

		[Fact]
		public void PrefetchBringsTheCourseArchive()
		{
			using (var program = new RunningProgram())
			{
				string course = "api/users/{u}/courses/" + subscribe(program);
				Assert.Equal(404, status(program, "POST", "api/users/{u}/courses/0/prefetch"));
				Assert.Equal(404, status(program, "POST", "api/users/{u}/courses/999/prefetch"));
				Assert.Equal(500, status(program, "POST", course.Replace("{u}", "999") + "/prefetch"));

				Assert.Equal(200, status(program, "POST", course + "/prefetch?async=true"));
				completed(program, course + "/prefetch/progress");
				Assert.Equal(4, scalar(program, "SELECT Status FROM LearnedCourses"));
				Assert.Equal(md5("snd/hello.mp3"), program.Row("SELECT Hash FROM CoursesFiles WHERE PageNumber = 2 AND Path = 'snd/hello.mp3'")[0]);
				Assert.Equal(md5("logo.jpg"), program.Row("SELECT Hash FROM CoursesFiles WHERE PageNumber = 0 AND Path = 'logo.jpg'")[0]);
				string archive = (string)program.Row("SELECT Path FROM Courses")[0];
				Assert.Equal(scalar(program, "SELECT MAX(Offset + Length) FROM CoursesFiles"), new FileInfo(archive).Length);
				Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(archive), "course.download")));
				Assert.Equal(200, status(program, "PATCH", course + "/prefetch"));
				Assert.Equal(200, status(program, "DELETE", course + "/prefetch"));
				Assert.Equal(4, scalar(program, "SELECT Status FROM LearnedCourses"));

				offline(program);
				Assert.Equal(404, status(program, "POST", course + "/prefetch"));
			}
		}

		[Fact]
		public void SynchronizeStoresTheCourseAndUploadsWhatWasLearned()
		{
			using (var program = new RunningProgram())
			{
				string course = "api/users/{u}/courses/" + program.GetCourse();
				Assert.Equal(4, scalar(program, "SELECT COUNT(*) FROM Pages"));
				Assert.Equal(4, scalar(program, "SELECT COUNT(*) FROM PagesContent"));
				Assert.Equal(4, scalar(program, "SELECT COUNT(*) FROM TreeNodes WHERE TreeNumber = 1"));
				Assert.Equal("hello", program.Row("SELECT Name FROM Pages WHERE Number = 2")[0]);
				string date = program.Get(course + "/synchronize/date");
				Assert.DoesNotContain("\"date\":\"\"", date);
				Assert.Equal(500, status(program, "POST", "api/users/{u}/courses/999/synchronize"));

				// a second synchronization sends the pages learned since
				foreach (string page in new[] { "2", "3" })
				{
					program.Call("PUT", course.Replace("courses", "learntCourses") + "/answer/" + page + "?mode=new_material", out int answered, ANSWER);
					Assert.Equal(200, answered);
				}
				Assert.Contains("\"introducedPages\":0", platform(program, "/api/users/" + program.UserId + "/learntCourses"));
				Assert.Equal(200, status(program, "POST", course + "/synchronize?mode=normal"));
				Assert.Contains("\"introducedPages\":2", platform(program, "/api/users/" + program.UserId + "/learntCourses"));

				// offline nothing is synchronized
				date = program.Get(course + "/synchronize/date");
				offline(program);
				Assert.Equal(200, status(program, "POST", course + "/synchronize?mode=full&async=true"));
				Assert.Equal(date, program.Get(course + "/synchronize/date"));
			}
		}

		[Fact]
		public void DownloadFetchesTheFilesTheSynchronizationListed()
		{
			using (var program = new RunningProgram())
			{
				// synchronized without the archive: its media file waits and the course stays INACTIVE
				string course = "api/users/{u}/courses/" + subscribe(program);
				Assert.Equal(204, status(program, "GET", course + "/download"));
				Assert.Equal(205, status(program, "POST", course + "/synchronize"));
				completed(program, course + "/synchronize/progress");
				Assert.Equal(2, scalar(program, "SELECT Status FROM LearnedCourses"));
				Assert.Equal(200, status(program, "GET", course + "/download"));
				Assert.Equal(500, status(program, "POST", "api/users/{u}/courses/999/download"));

				Assert.Equal(200, status(program, "POST", course + "/download?async=true"));
				completed(program, course + "/download/progress");
				Assert.Equal(1, scalar(program, "SELECT Status FROM LearnedCourses"));
				Assert.Equal(md5("snd/hello.mp3"), program.Row("SELECT Hash FROM CoursesFiles WHERE PageNumber = 2 AND Path = 'snd/hello.mp3'")[0]);
				Assert.Equal(0, scalar(program, "SELECT COUNT(*) FROM SynchronizationFiles"));
				Assert.Equal(204, status(program, "GET", course + "/download"));
				Assert.Equal(200, status(program, "PATCH", course + "/download"));
				Assert.Equal(200, status(program, "DELETE", course + "/download"));
			}
		}

		[Fact]
		public void ResetClearsTheProgressOnTheNextSynchronization()
		{
			using (var program = new RunningProgram())
			{
				int id = program.GetCourse();
				foreach (string page in new[] { "2", "3" })
				{
					program.Call("PUT", "api/users/{u}/learntCourses/" + id + "/answer/" + page + "?mode=new_material", out int answered, ANSWER);
					Assert.Equal(200, answered);
				}
				Assert.Equal(2, scalar(program, "SELECT COUNT(*) FROM LearnedPages"));
				Assert.Equal(500, status(program, "POST", "api/users/{u}/learntCourses/no-such-course/reset"));
				// the platform's dates are whole seconds
				Thread.Sleep(2100);

				string reset = program.Call("POST", "api/users/{u}/learntCourses/" + GUID + "/reset", out int code);
				Assert.Equal(200, code);
				Assert.Contains("\"guid\":\"" + GUID + "\"", reset);
				Assert.Contains("clear-date=", platform(program, "/api/users/" + program.UserId + "/courses/synchronizables-guids"));
				Assert.Equal(200, status(program, "POST", "api/users/{u}/courses/" + id + "/synchronize"));
				Assert.Equal(0, scalar(program, "SELECT COUNT(*) FROM LearnedPages"));
				Assert.Equal(0, scalar(program, "SELECT COUNT(*) FROM Repetitions"));

				offline(program);
				Assert.Equal(500, status(program, "POST", "api/users/{u}/learntCourses/" + GUID + "/reset"));
			}
		}
	}
}
