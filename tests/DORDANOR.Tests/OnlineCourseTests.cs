using System;
using System.IO;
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
		/// <summary>
		/// Hex MD5 of the shipped copy of a course file, compared with the Hash column the client
		/// stores. BitConverter gives "AB-01", which becomes "ab01" after the dashes are removed
		/// and the text is lowercased.
		/// </summary>
		private static string md5(string dataFile)
		{
			using (var md5 = MD5.Create())
			{
				return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(RunningProgram.CourseFile(dataFile)))).Replace("-", "").ToLowerInvariant();
			}
		}

		[Fact]
		public void BootstrapSubscribesThePlatformsCourseAndDropsOldDrillsAndDays()
		{
			using (var program = new RunningProgram())
			{
				// Day numbers from DateInDays and the user id are concatenated straight into the
				// SQL below.
				int today = DateInDays.Today, u = program.UserId;
				// One drill is from yesterday and one from today; after bootstrap only today's is
				// expected to remain.
				program.Exec("INSERT INTO Drills (UserId, CourseId, PageNumber, Date, Modified) VALUES (" + u + ", 1, 2, " + (today - 1) + ", 0), (" + u + ", 1, 3, " + today + ", 0)");
				// Only the day five days back is expected to survive, so bootstrap's cutoff for
				// disabled days lies between 5 and 40 days back.
				program.Exec("INSERT INTO CalendarDays (UserId, Day, Disabled, Modified) VALUES (" + u + ", " + (today - 40) + ", 1, 0), (" + u + ", " + (today - 5) + ", 1, 0)");
				int id = program.Subscribe();

				// INACTIVE, its default tree, its logo in a new archive headed by the course guid
				Assert.Equal(2, program.Number("SELECT Status FROM LearnedCourses WHERE CourseId = " + id));
				Assert.Equal("0d2e4f60-8a1b-4c3d-9e5f-7a8b9c0d1e2f", program.Row("SELECT Guid FROM Trees WHERE IsDefault AND CourseId = " + id)[0]);
				// The logo is stored as page 0 of the course.
				Assert.Equal(md5("logo.jpg"), program.Row("SELECT Hash FROM CoursesFiles WHERE PageNumber = 0 AND Path = 'logo.jpg' AND CourseId = " + id)[0]);
				string archive = (string)program.Row("SELECT Path FROM Courses WHERE Id = " + id)[0];
				// The course guid has 36 characters, so PadRight(40) adds 4 spaces; the new
				// archive must begin with those 40 ASCII bytes.
				Assert.StartsWith(RunningProgram.CourseGuid.PadRight(40), Encoding.ASCII.GetString(File.ReadAllBytes(archive)));
				string list = program.Get("api/users/{u}/learntCourses");
				// The JSON escapes slashes, so a course id of 1 appears as \/media\/1\/logo.jpg.
				Assert.Contains("\"logoUrl\":\"\\/media\\/" + id + "\\/logo.jpg\"", list);
				Assert.Contains("\"status\":\"inactive\"", list);

				Assert.Equal(1, program.Number("SELECT COUNT(*) FROM Drills"));
				Assert.Equal(today, program.Number("SELECT Date FROM Drills"));
				Assert.Equal((today - 5).ToString(), program.Row("SELECT group_concat(Day) FROM CalendarDays")[0]);

				// offline the local list stands
				program.Offline();
				// Get asserts 200, so bootstrap must still succeed offline and keep the one local
				// course row.
				program.Get("api/bootstrap");
				Assert.Equal(1, program.Number("SELECT COUNT(*) FROM LearnedCourses"));
			}
		}

		[Fact]
		public void PrefetchBringsTheCourseArchive()
		{
			using (var program = new RunningProgram())
			{
				// "{u}" is left in the path; request replaces it with UserId on every call.
				string course = "api/users/{u}/courses/" + program.Subscribe();
				// Unknown course ids give 404 for the current user, while an unknown user id in
				// the path gives 500.
				Assert.Equal(404, program.Status("POST", "api/users/{u}/courses/0/prefetch"));
				Assert.Equal(404, program.Status("POST", "api/users/{u}/courses/999/prefetch"));
				Assert.Equal(500, program.Status("POST", course.Replace("{u}", "999") + "/prefetch"));

				// With async=true the POST answers 200 at once; Completed polls the progress route
				// and fails on error, stopped or oversized.
				Assert.Equal(200, program.Status("POST", course + "/prefetch?async=true"));
				program.Completed(course + "/prefetch/progress");
				// Prefetch alone moves the status from 2 to 4.
				Assert.Equal(4, program.Number("SELECT Status FROM LearnedCourses"));
				Assert.Equal(md5("snd/hello.mp3"), program.Row("SELECT Hash FROM CoursesFiles WHERE PageNumber = 2 AND Path = 'snd/hello.mp3'")[0]);
				Assert.Equal(md5("logo.jpg"), program.Row("SELECT Hash FROM CoursesFiles WHERE PageNumber = 0 AND Path = 'logo.jpg'")[0]);
				string archive = (string)program.Row("SELECT Path FROM Courses")[0];
				// The archive has no bytes past its last stored file; files at offset 0 length 100
				// and offset 100 length 50 mean a 150-byte archive.
				Assert.Equal(program.Number("SELECT MAX(Offset + Length) FROM CoursesFiles"), new FileInfo(archive).Length);
				Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(archive), "course.download")));
				// PATCH and DELETE on a finished prefetch still answer 200 and leave the status at
				// 4.
				Assert.Equal(200, program.Status("PATCH", course + "/prefetch"));
				Assert.Equal(200, program.Status("DELETE", course + "/prefetch"));
				Assert.Equal(4, program.Number("SELECT Status FROM LearnedCourses"));

				program.Offline();
				Assert.Equal(404, program.Status("POST", course + "/prefetch"));
			}
		}

		[Fact]
		public void SynchronizeStoresTheCourseAndUploadsWhatWasLearned()
		{
			using (var program = new RunningProgram())
			{
				// GetCourse has already prefetched and synchronized, so the course is ACTIVE here.
				int id = program.GetCourse();
				string course = "api/users/{u}/courses/" + id;
				Assert.Equal(4, program.Number("SELECT COUNT(*) FROM Pages"));
				Assert.Equal(4, program.Number("SELECT COUNT(*) FROM PagesContent"));
				Assert.Equal(4, program.Number("SELECT COUNT(*) FROM TreeNodes WHERE TreeNumber = 1"));
				Assert.Equal("hello", program.Row("SELECT Name FROM Pages WHERE Number = 2")[0]);
				string date = program.Get(course + "/synchronize/date");
				Assert.DoesNotContain("\"date\":\"\"", date);
				// Synchronizing an unknown course gives 500, where prefetch gives 404.
				Assert.Equal(500, program.Status("POST", "api/users/{u}/courses/999/synchronize"));

				// a second synchronization sends the pages learned since
				program.Answer(id, 2, "new_material", 5, 3000);
				program.Answer(id, 3, "new_material", 5, 3000);
				Assert.Contains("\"introducedPages\":0", program.CallPlatform("GET", "/api/users/" + program.UserId + "/learntCourses"));
				Assert.Equal(200, program.Status("POST", course + "/synchronize?mode=normal"));
				Assert.Contains("\"introducedPages\":2", program.CallPlatform("GET", "/api/users/" + program.UserId + "/learntCourses"));

				// offline nothing is synchronized
				date = program.Get(course + "/synchronize/date");
				program.Offline();
				// Offline the async call still answers 200 but must leave the stored
				// synchronization date unchanged.
				Assert.Equal(200, program.Status("POST", course + "/synchronize?mode=full&async=true"));
				Assert.Equal(date, program.Get(course + "/synchronize/date"));
			}
		}

		[Fact]
		public void DownloadFetchesTheFilesTheSynchronizationListed()
		{
			using (var program = new RunningProgram())
			{
				// synchronized without the archive: its media file waits and the course stays INACTIVE
				string course = "api/users/{u}/courses/" + program.Subscribe();
				// 204 means no files are waiting to download yet.
				Assert.Equal(204, program.Status("GET", course + "/download"));
				// Without a prefetched archive, synchronize answers 205 and the course stays at
				// status 2.
				Assert.Equal(205, program.Status("POST", course + "/synchronize"));
				program.Completed(course + "/synchronize/progress");
				Assert.Equal(2, program.Number("SELECT Status FROM LearnedCourses"));
				// After the synchronization the listed media file is waiting, so the route answers
				// 200.
				Assert.Equal(200, program.Status("GET", course + "/download"));
				Assert.Equal(500, program.Status("POST", "api/users/{u}/courses/999/download"));

				Assert.Equal(200, program.Status("POST", course + "/download?async=true"));
				program.Completed(course + "/download/progress");
				// Fetching the waiting files makes the course ACTIVE.
				Assert.Equal(1, program.Number("SELECT Status FROM LearnedCourses"));
				Assert.Equal(md5("snd/hello.mp3"), program.Row("SELECT Hash FROM CoursesFiles WHERE PageNumber = 2 AND Path = 'snd/hello.mp3'")[0]);
				// Downloaded files are removed from SynchronizationFiles, so the GET below is back
				// to 204.
				Assert.Equal(0, program.Number("SELECT COUNT(*) FROM SynchronizationFiles"));
				Assert.Equal(204, program.Status("GET", course + "/download"));
				Assert.Equal(200, program.Status("PATCH", course + "/download"));
				Assert.Equal(200, program.Status("DELETE", course + "/download"));
			}
		}

		[Fact]
		public void ResetClearsTheProgressOnTheNextSynchronization()
		{
			using (var program = new RunningProgram())
			{
				int id = program.GetCourse();
				program.Answer(id, 2, "new_material", 5, 3000);
				program.Answer(id, 3, "new_material", 5, 3000);
				// The two answers above create two learned pages.
				Assert.Equal(2, program.Number("SELECT COUNT(*) FROM LearnedPages"));
				// An unknown course guid makes reset fail with 500.
				Assert.Equal(500, program.Status("POST", "api/users/{u}/learntCourses/no-such-course/reset"));
				// the platform's dates are whole seconds
				Thread.Sleep(2100);

				string reset = program.Call("POST", "api/users/{u}/learntCourses/" + RunningProgram.CourseGuid + "/reset", out int code);
				Assert.Equal(200, code);
				Assert.Contains("\"guid\":\"" + RunningProgram.CourseGuid + "\"", reset);
				Assert.Contains("clear-date=", program.CallPlatform("GET", "/api/users/" + program.UserId + "/courses/synchronizables-guids"));
				// The next synchronization applies that clear-date and removes the local learned
				// pages and repetitions.
				Assert.Equal(200, program.Status("POST", "api/users/{u}/courses/" + id + "/synchronize"));
				Assert.Equal(0, program.Number("SELECT COUNT(*) FROM LearnedPages"));
				Assert.Equal(0, program.Number("SELECT COUNT(*) FROM Repetitions"));

				program.Offline();
				// Reset needs the platform, so offline it fails with 500.
				Assert.Equal(500, program.Status("POST", "api/users/{u}/learntCourses/" + RunningProgram.CourseGuid + "/reset"));
			}
		}
	}
}
