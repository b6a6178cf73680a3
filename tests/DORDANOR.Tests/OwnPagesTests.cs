/*
 * Tests run against one running program that xUnit shares across the class. Each test makes its
 * own pages with newPage, drives the local API by method, path and body, and asserts on status
 * codes, response JSON and database rows read with SQL. Pages made by newPage share one course,
 * and the tests split the returned "course/pages/number" path to reach either part.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace DORDANOR.Tests
{
	/// <summary>
	/// Own pages, their notes and the search, over the local API on the user's own knowledge-base course.
	/// </summary>
	public class OwnPagesTests : IClassFixture<RunningProgram>
	{
		/// <summary>
		/// Separates the multipart parts in upload; it must match the boundary named in the
		/// Content-Type header there.
		/// </summary>
		private const string boundary = "----own-pages";
		private readonly RunningProgram program;

		public OwnPagesTests(RunningProgram program)
		{
			this.program = program;
		}

		/// <summary>A new own page; returns "courseId/pages/number".</summary>
		private string newPage(string question)
		{
			int number = program.NewPage(question, out int course);
			// Callers split this on '/', so index 0 is the course id and index 2 is the page
			// number.
			return course + "/pages/" + number;
		}

		private int upload(string path, string field, string fieldValue, string fileName)
		{
			// One form field, then a file part whose content is the text "bytes of " plus the file
			// name, closed by the boundary with a trailing "--"; for example, field fileId with
			// value "7img" and file picture.png.
			string body = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field + "\"\r\n\r\n" + fieldValue + "\r\n"
				+ "--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\n\r\nbytes of " + fileName + "\r\n"
				+ "--" + boundary + "--\r\n";
			// Only the status comes back; the response body is dropped.
			program.Call("PUT", path, out int status, body, "multipart/form-data; boundary=" + boundary);
			return status;
		}

		[Fact]
		public void OwnPagesAreMadeEditedGivenFilesAndDeleted()
		{
			string first = newPage("first question"), second = newPage("second question");
			string course = first.Split('/')[0], number = first.Split('/')[2];
			Assert.Equal(course, second.Split('/')[0]);
			// Checks that the shared course is the type 4 course whose Guid is "memocards_" plus
			// the user id.
			Assert.Equal("memocards_" + program.UserId, program.Row("SELECT Guid FROM Courses WHERE Type = 4 AND Id = " + course)[0]);
			Assert.Equal("{\"content\":\"second question\"}", program.Row("SELECT Question FROM PagesContent WHERE CourseId = " + course + " AND PageNumber = " + second.Split('/')[2])[0]);
			// Posting to pages with no course in the path gives 404.
			Assert.Equal(404, program.Status("POST", "api/users/{u}/pages?contentType=json", ""));

			Assert.Equal(200, program.Status("PUT", "api/users/{u}/courses/" + first + "?contentType=json", RunningProgram.PageJson("edited question")));
			Assert.Equal("{\"content\":\"edited question\"}", program.Row("SELECT Question FROM PagesContent WHERE CourseId = " + course + " AND PageNumber = " + number)[0]);
			Assert.Equal(404, program.Status("PUT", "api/users/{u}/courses/" + course + "/pages/0?contentType=json", RunningProgram.PageJson("lost")));

			string files = "api/users/{u}/courses/" + first + "/files";
			Assert.Equal(200, upload(files, "fileId", number + "img", "picture.png"));
			Assert.Equal(200, upload(files, "fileId", number + "snd", "sound.mp3"));
			// An empty fileId is rejected with 400.
			Assert.Equal(400, upload(files, "fileId", "", "nameless.png"));
			string list = program.Get(files);
			// The list escapes slashes as "\/", and the stored name is the fileId plus the
			// uploaded file's extension: "7img" plus ".png" gives "7img.png".
			Assert.Contains("\"media\\/" + number + "img.png\"", list);
			Assert.Contains("\"media\\/" + number + "snd.mp3\"", list);
			Assert.Equal(204, program.Status("DELETE", files + "?fileName=" + number + "img.png"));
			Assert.DoesNotContain("img.png", program.Get(files));
			// Deleting a file leaves its SynchronizationFiles row in place, with Removed set to 1.
			Assert.Equal(1, program.Number("SELECT Removed FROM SynchronizationFiles WHERE Url = 'media/" + number + "img.png'"));
			// a file id that begins with a digit other than the page's
			string digitId = "0123456789".First(d => !number.Contains(d)) + "pic";
			Assert.Equal(200, upload(files, "fileId", number + digitId, "photo.png"));
			Assert.Equal(204, program.Status("DELETE", files + "?fileName=" + number + digitId + ".png"));
			// a file id that holds the page number again, and an upload without a file id
			Assert.Equal(200, upload(files, "fileId", number + "v" + number, "copy.png"));
			Assert.Contains("\"media\\/" + number + "v" + number + ".png\"", program.Get(files));
			Assert.Equal(400, upload(files, "number", "1", "idless.png"));

			// Deleting a page sets Disabled on it and marks its remaining files removed, while the
			// other page stays enabled.
			Assert.Equal(200, program.Status("DELETE", "api/users/{u}/courses/" + first));
			Assert.Equal(1, program.Number("SELECT Disabled FROM Pages WHERE CourseId = " + course + " AND Number = " + number));
			Assert.Equal(1, program.Number("SELECT Removed FROM SynchronizationFiles WHERE Url = 'media/" + number + "snd.mp3'"));
			Assert.Equal(0, program.Number("SELECT Disabled FROM Pages WHERE CourseId = " + course + " AND Number = " + second.Split('/')[2]));
			Assert.Equal(404, program.Status("DELETE", "api/users/{u}/courses/" + course + "/pages/0"));
		}

		[Fact]
		public void NotesAreWrittenGivenMediaAndRemoved()
		{
			string notes = "api/users/{u}/courses/" + newPage("noted question") + "/notes";
			// With no note yet, GET gives 204, and a POST with empty content gives 404.
			Assert.Equal(204, program.Status("GET", notes));
			Assert.Equal(404, program.Status("POST", notes, "{\"content\":\"\"}"));

			string id = RunningProgram.Value(program.Call("POST", notes, out int code, "{\"content\":\"my note\"}"), "id");
			Assert.Equal(200, code);
			Assert.Equal("my note", program.Row("SELECT Content FROM Notes WHERE Id = " + id)[0]);
			// newMediaId is the next media number: 1 with no media, and 3 at the later call after
			// media 1 and 2 were uploaded.
			Assert.Equal("1", RunningProgram.Value(program.Call("PUT", notes + "?newMedia=true", out code, "{\"content\":\"edited note\"}"), "newMediaId"));
			Assert.Equal(200, upload(notes + "/media", "number", "1", "voice.mp3"));
			Assert.Equal(200, upload(notes + "/media", "number", "2", "picture.png"));
			string note = program.Get(notes);
			Assert.Contains("\"content\":\"edited note\"", note);
			// Counts media entries numbered 1 or 2 whose escaped path runs media, digits, media,
			// notes.
			Assert.Equal(2, Regex.Matches(note, "\"number\":[12],\"path\":\"media\\\\/\\d+\\\\/media\\\\/notes\\\\/").Count);
			Assert.Equal("3", RunningProgram.Value(program.Call("PUT", notes + "?newMedia=true", out code, "{\"content\":\"edited note\"}"), "newMediaId"));

			Assert.Equal(200, program.Status("DELETE", notes + "/media/1"));
			note = program.Get(notes);
			Assert.DoesNotContain("\"number\":1", note);
			Assert.Contains("\"number\":2", note);
			Assert.Equal(200, program.Status("DELETE", notes));
			Assert.Equal(204, program.Status("GET", notes));
			Assert.Equal(1, program.Number("SELECT Removed FROM Notes WHERE Id = " + id));
			// Both note media rows, the one deleted singly and the one removed with the note, end
			// up marked Removed.
			Assert.Equal(2, program.Number("SELECT COUNT(*) FROM SynchronizationFiles WHERE Url LIKE 'media/notes/%' AND Removed"));
		}

		[Fact]
		public void SearchFindsStemsOfEachLanguage()
		{
			string mouse = newPage("The mouse ate the cheese").Split('/')[2], mice = newPage("Mice eat grain").Split('/')[2];
			string sein = newPage("Ich will sein Haus sehen").Split('/')[2], schnell = newPage("Ein schneller Zug").Split('/')[2], ser = newPage("Quiero ser libre").Split('/')[2], etre = newPage("Je veux être libre");
			string search = "api/users/{u}/courses/" + etre.Split('/')[0] + "/pages/search?q=";
			// Collects the page numbers in response order and joins them with commas.
			Func<string, string> pages = q => string.Join(",", Regex.Matches(program.Get(search + q), "\"number\":(\\d+)").Cast<Match>().Select(m => m.Groups[1].Value));

			// an irregular form finds its base: en, de, es and fr, accents and case of the query ignored
			Assert.Contains("\"stemmedWords\":[\"mice\",\"mouse\"]", program.Get(search + "mice&lang=en"));
			// With lang=en, "mice" also stems to "mouse", so both pages match, mice first.
			Assert.Equal(mice + "," + mouse, pages("mice&lang=en"));
			// Without lang, only the page holding the literal word matches.
			Assert.Equal(mice, pages("mice"));
			Assert.Equal(sein, pages("ist&lang=de"));
			// Both superlative forms lead to the same page, so the two results joined equal that
			// number twice.
			Assert.Equal(schnell + "," + schnell, pages("schnellsten&lang=de") + "," + pages("schnellste&lang=de"));
			// The query is percent-encoded UTF-8.
			Assert.Equal(ser, pages("fu%C3%A9&lang=es"));
			Assert.Equal(etre.Split('/')[2], pages("%C3%8Ates&lang=fr"));
			// limit, matchcase and whole words
			Assert.Matches("^\\{\"count\":2,\"pages\":\\[\\{\"keywords\":\"\",\"lt\":0,\"number\":(" + mice + "|" + mouse + "),\"rt\":0\\}\\],", program.Get(search + "mice&limit=1&lang=en"));
			Assert.Equal(mice, pages("MICE&lang=en"));
			Assert.Equal("", pages("MICE&lang=en&matchcase=true"));
			// A partial word matches unless wholewords=true.
			Assert.Equal(mouse, pages("mous&lang=en"));
			Assert.Equal("", pages("mous&lang=en&matchcase=false&wholewords=true"));
			// Course 0 holds no pages, so the search gives 204.
			Assert.Equal(204, program.Status("GET", "api/users/{u}/courses/0/pages/search?q=mice"));
		}
	}
}
