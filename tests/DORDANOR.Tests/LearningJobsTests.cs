/*
 * Drives the learning endpoints of a running program through its local HTTP API and checks both
 * the JSON replies and the database rows behind them. Each test starts its own RunningProgram and
 * creates own pages with newPages. It answers them in a learning mode, then uses daysAgo to shift
 * stored dates back so repetitions fall due without waiting. All date arithmetic is relative to
 * DateTime.Today, so the expected calendar and statistics strings are built at run time with the
 * date helper rather than written out.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace DORDANOR.Tests
{
	/// <summary>
	/// Learning, its configuration, the calendar and the local statistics, over the local API on own pages.
	/// </summary>
	public class LearningJobsTests
	{
		/// <summary>
		/// Creates one own page per question and returns their numbers in order. course ends up
		/// holding the course of the last page, which the tests use as the course of all of them;
		/// it is set to zero first so the out parameter is assigned even when no questions are
		/// given.
		/// </summary>
		private static int[] newPages(RunningProgram program, out int course, params string[] questions)
		{
			course = 0;
			var pages = new int[questions.Length];
			for (int i = 0; i < questions.Length; i++)
			{
				pages[i] = program.NewPage(questions[i], out course);
			}
			return pages;
		}

		/// <summary>Moves the learning done so far the given number of days into the past.</summary>
		private static void daysAgo(RunningProgram program, int days, string tables)
		{
			// The list is split on bare commas, so table names must be passed without spaces.
			foreach (string table in tables.Split(','))
			{
				// Repetitions has two day-number columns that must move together, while the other
				// tables have a single Date column; a page due in 3 days becomes due today after a
				// 3-day shift.
				string set = table == "Repetitions" ? "LastRepetition = LastRepetition - {0}, NextRepetition = NextRepetition - {0}" : "Date = Date - {0}";
				program.Exec("UPDATE " + table + " SET " + string.Format(set, days));
			}
		}

		/// <summary>
		/// Joins the parts with no zero padding, so the first of March comes out as year/3/1; the
		/// same helper builds both slash-separated route segments and dash-separated query dates.
		/// </summary>
		private static string date(DateTime d, string separator)
		{
			return d.Year + separator + d.Month + separator + d.Day;
		}

		[Fact]
		public void NewMaterialDrillsAndRepetitionsAreAnsweredAndListed()
		{
			using (var program = new RunningProgram())
			{
				int[] p = newPages(program, out int course, "dog", "cat", "bird");
				// Grades 5, 0 and 3 on new material give first intervals of 5, 1 and 3 days.
				Assert.Equal("{\"newInterval\":5,\"oldInterval\":0}", program.Answer(course, p[0], "new_material", 5));
				Assert.Equal("{\"newInterval\":1,\"oldInterval\":0}", program.Answer(course, p[1], "new_material", 0));
				Assert.Equal("{\"newInterval\":3,\"oldInterval\":0}", program.Answer(course, p[2], "new_material", 3));
				// Every answered page gets both a LearnedPages row and a matching Repetitions row;
				// the two lower grades, 0 and 3, each leave an open drill, hence 2.
				Assert.Equal(3, program.Number("SELECT COUNT(*) FROM LearnedPages JOIN Repetitions USING (UserId, CourseId, PageNumber)"));
				Assert.Equal(2, program.Number("SELECT COUNT(*) FROM Drills WHERE NOT Done"));
				// Answering a drill schedules nothing (both intervals 0) and closes that drill
				// with Counter raised to 1.
				Assert.Equal("{\"newInterval\":0,\"oldInterval\":0}", program.Answer(course, p[1], "drills", 5));
				Assert.Equal(1, program.Number("SELECT Counter FROM Drills WHERE Done AND PageNumber = " + p[1]));
				string learnt = "learntCourses/" + course + "/answer/";
				// Page number 0 is answered with 404, while user id 7, not the running user, makes
				// the call fail with 500.
				Assert.Equal(404, program.Status("PUT", "api/users/{u}/" + learnt + "0?mode=new_material", "{}"));
				Assert.Equal(500, program.Status("PUT", "api/users/7/" + learnt + p[0] + "?mode=new_material", "{}"));

				// three days later: cat is overdue, bird due today with a drill open, dog not due yet
				daysAgo(program, 3, "LearnedPages,Repetitions,LearnedCoursesStats");
				// another user of this machine allows one repetition a day
				program.Exec("INSERT INTO LearnedCoursesConfiguration (UserId, CourseId, RepetitionsPerDay, Modified) VALUES (7, " + course + ", 1, '2024-01-01')");
				// After the shift, cat (interval 1) is two days overdue and bird (interval 3) is
				// due today, while dog (interval 5) is not due; user 7's limit of one a day does
				// not shorten this user's list.
				string all = program.Get("api/users/{u}/courses/repetitions");
				Assert.Equal(2, Regex.Matches(all, "\"mode\":\"repetitions\"").Count);
				Assert.DoesNotContain("\"number\":" + p[0], all);
				// Every sort order must return the same two pages with the same drill flags; only
				// their order may differ.
				foreach (string sort in new[] { "interval", "position", "shuffle" })
				{
					string list = program.Get("api/users/{u}/courses/" + course + "/repetitions?sortBy=" + sort);
					Assert.Equal(2, Regex.Matches(list, "\"mode\":\"repetitions\"").Count);
					// [^}]* keeps each match inside one JSON object, tying the drill flag to that
					// page's number.
					Assert.Matches("\"drill\":false[^}]*\"number\":" + p[1] + ",", list);
					Assert.Matches("\"drill\":true[^}]*\"number\":" + p[2] + ",", list);
					// the open drill comes last, except in a shuffle
					Assert.True(sort == "shuffle" || list.IndexOf("\"number\":" + p[1]) < list.IndexOf("\"number\":" + p[2]));
				}
				string reps = "api/users/{u}/courses/" + course + "/repetitions/number";
				// Nothing done yet, no limit set (0), two due.
				Assert.Equal("{\"doneReps\":0,\"limit\":0,\"number\":2}", program.Get(reps));
				Assert.Equal("{\"" + course + "\":2}", program.Get("api/users/{u}/courses/repetitions/number?by=course"));
				// A course id of 0 gives 404.
				Assert.Equal(404, program.Status("GET", "api/users/{u}/courses/0/repetitions/number"));

				// Bird, graded 5 from an interval of 3, moves to 10. Cat, graded 0, reports its
				// stored interval of 1 as old, not the three days that actually passed.
				Assert.Equal("{\"newInterval\":10,\"oldInterval\":3}", program.Answer(course, p[2], "repetitions", 5));
				Assert.Contains("\"oldInterval\":1}", program.Answer(course, p[1], "repetitions", 0));
				// IntervalHistory records the interval in force before each repetition: 1 for cat
				// and 3 for bird.
				Assert.Equal("1", program.Row("SELECT IntervalHistory FROM Repetitions WHERE PageNumber = " + p[1])[0]);
				Assert.Equal("3", program.Row("SELECT IntervalHistory FROM Repetitions WHERE PageNumber = " + p[2])[0]);
				// Both repetitions now count as done and none remain; the per-course map then
				// drops the course rather than listing it with zero.
				Assert.Equal("{\"doneReps\":2,\"limit\":0,\"number\":0}", program.Get(reps));
				Assert.Equal("{}", program.Get("api/users/{u}/courses/repetitions/number?by=course"));
			}
		}

		[Fact]
		public void CourseAndPagesAreConfigured()
		{
			using (var program = new RunningProgram())
			{
				int[] p = newPages(program, out int course, "dog", "cat");
				string conf = "api/users/{u}/learntCourses/", user = ",\"userId\":" + program.UserId + "}";
				// A course without a stored configuration reads as 30 pages and 0 repetitions a
				// day.
				Assert.Equal("{\"courseId\":" + course + ",\"pagesPerDay\":30,\"repetitionsPerDay\":0" + user, program.Get(conf + course + "/configuration"));
				Assert.Equal(200, program.Status("POST", conf + "configuration/pages", "{\"courseId\":" + course + ",\"pagesPerDay\":12" + user));
				// A page limit for course 0 is accepted with 200, yet the later read of course 0
				// still shows the default 30.
				Assert.Equal(200, program.Status("POST", conf + "configuration/pages", "{\"courseId\":0,\"pagesPerDay\":99" + user));
				// This PUT names no course; the reads below show 7 both for the course and for
				// course 0, while only one configuration row exists.
				Assert.Equal(200, program.Status("PUT", conf + "configuration/repetitions", "{\"repetitionsPerDay\":7}"));
				Assert.Equal("{\"courseId\":" + course + ",\"pagesPerDay\":12,\"repetitionsPerDay\":7" + user, program.Get(conf + course + "/configuration"));
				Assert.Equal("{\"courseId\":0,\"pagesPerDay\":30,\"repetitionsPerDay\":7" + user, program.Get(conf + "configuration"));
				Assert.Equal(1, program.Number("SELECT COUNT(*) FROM LearnedCoursesConfiguration"));
				// Another user's id gives 500.
				Assert.Equal(500, program.Status("GET", "api/users/7/learntCourses/configuration"));

				// each page its own exercises, then all exercises one setting that drops the pages' own
				string pages = conf + "memocards_" + program.UserId + "/pages/configuration";
				// Each page gets its own text; this route names the course by its Guid, memocards_
				// plus the user id, not by its number.
				foreach (int n in p)
				{
					Assert.Equal(200, program.Status("PUT", pages + "?pageNumber=" + n, "{\"configuration\":\"page " + n + "\"}"));
				}
				// An empty configuration leaves the page's earlier text in place, as the next
				// query checks.
				Assert.Equal(200, program.Status("PUT", pages + "?pageNumber=" + p[0], "{\"configuration\":\"\"}"));
				Assert.Equal("page " + p[0], program.Row("SELECT ExerciseConfiguration FROM LearnedPagesConfiguration WHERE NOT Removed AND PageNumber = " + p[0])[0]);
				Assert.Equal(2, program.Number("SELECT COUNT(*) FROM LearnedPagesConfiguration WHERE NOT Removed"));
				// With allExercises=true the text goes onto the course row, and both page rows are
				// marked Removed rather than deleted.
				Assert.Equal(200, program.Status("PUT", pages + "?nonSetExercises=false&allExercises=true", "{\"configuration\":\"all\"}"));
				Assert.Equal("all", program.Row("SELECT ExercisesConfiguration FROM LearnedCoursesConfiguration WHERE CourseId = " + course)[0]);
				Assert.Equal(2, program.Number("SELECT COUNT(*) FROM LearnedPagesConfiguration WHERE Removed"));
			}
		}

		[Fact]
		public void CalendarShowsAndPlansRepetitionsOnEnabledDays()
		{
			using (var program = new RunningProgram())
			{
				int[] p = newPages(program, out int course, "dog", "cat", "bird");
				// As in the first test, these grades give intervals of 5, 1 and 3 days.
				program.Answer(course, p[0], "new_material", 5);
				program.Answer(course, p[1], "new_material", 0);
				program.Answer(course, p[2], "new_material", 3);
				foreach (int n in p)
				{
					// NextRepetition counts days from the Unix epoch, so adding it to that date
					// gives the due day; each due day must show one repetition for this course.
					DateTime due = new DateTime(1970, 1, 1).AddDays(program.Number("SELECT NextRepetition FROM Repetitions WHERE PageNumber = " + n));
					Assert.Contains("{\"count\":1,\"courseId\":" + course + ",\"day\":" + due.Day + ",\"month\":" + due.Month + ",",
						program.Get("api/users/{u}/courses/calendar/" + date(due, "/")));
				}

				// cat is due tomorrow: with tomorrow off it moves to the day after
				DateTime tomorrow = DateTime.Today.AddDays(1), after = tomorrow.AddDays(1);
				// Plan routes take only a year and a month, so planned fetches the month of the
				// day asked about; tomorrow and the day after can fall in different months.
				string day = "learntCourses/calendar/day/" + date(tomorrow, "/"), plan = "api/users/{u}/learntCourses/calendar/plan/";
				Func<DateTime, string> planned = d => program.Get(plan + d.Year + "/" + d.Month);
				// Plan replies write dates as zero-padded day-month-year, unlike the unpadded
				// route dates.
				string off = "{\"date\":\"" + tomorrow.ToString("dd-MM-yyyy") + "\",\"disabled\":", next = "{\"date\":\"" + after.ToString("dd-MM-yyyy") + "\",\"disabled\":false,\"repetitions\":";
				Assert.Contains(off + "false,\"repetitions\":1}", planned(tomorrow));
				Assert.Contains(next + "0}", planned(after));
				// Disabling tomorrow answers 200 both for the running user and for user 0, but
				// CalendarDays ends up with a single disabled row.
				Assert.Equal(200, program.Status("DELETE", "api/users/{u}/" + day));
				Assert.Equal(200, program.Status("DELETE", "api/users/0/" + day));
				Assert.Equal("1", program.Row("SELECT GROUP_CONCAT(Disabled) FROM CalendarDays")[0]);
				// With tomorrow off, cat's repetition is planned on the next enabled day.
				Assert.Contains(off + "true,\"repetitions\":0}", planned(tomorrow));
				Assert.Contains(next + "1}", planned(after));
				Assert.Equal(500, program.Status("PUT", "api/users/7/" + day));
				// Re-enabling keeps the row and sets Disabled to 0, and cat moves back to
				// tomorrow.
				Assert.Equal(200, program.Status("PUT", "api/users/{u}/" + day));
				Assert.Equal("0", program.Row("SELECT GROUP_CONCAT(Disabled) FROM CalendarDays")[0]);
				Assert.Contains(off + "false,\"repetitions\":1}", planned(tomorrow));
			}
		}

		[Fact]
		public void StatisticsCountLearningByDayRangeAndCourse()
		{
			using (var program = new RunningProgram())
			{
				int[] p = newPages(program, out int course, "dog", "cat", "bird");
				// The fifth argument is summed into learnPagesTime: 1000 + 2000 + 4000 = 7000
				// below.
				program.Answer(course, p[0], "new_material", 5, 1000);
				// Only the statistics table is shifted, so dog's answer counts as yesterday's
				// learning while its page and repetition rows stay on today.
				daysAgo(program, 1, "LearnedCoursesStats");
				program.Answer(course, p[1], "new_material", 0, 2000);
				program.Answer(course, p[2], "new_material", 3, 4000);

				DateTime today = DateTime.Today, yesterday = today.AddDays(-1);
				string stats = "api/users/{u}/learnStats", todays = stats + "/" + date(today, "/");
				// The totals over all days are 3 pages across 2 days.
				Assert.Contains("\"days\":2,\"learnPagesCounter\":3,\"learnPagesTime\":7000", program.Get(stats));
				// The day number counts days from the Unix epoch; cat and bird, graded 0 and 3,
				// make two lapses, two new pages and two new exercises today.
				Assert.Contains("\"day\":" + (today - new DateTime(1970, 1, 1)).Days + ",\"doneLapses\":2,\"doneNewExercises\":2,\"doneNewPages\":2", program.Get(todays));
				Assert.Contains("\"doneLapses\":0,\"doneNewExercises\":1,\"doneNewPages\":1", program.Get(stats + "/" + date(yesterday, "/")));
				Assert.Contains("{\"courseId\":" + course + ",", program.Get(todays + "?courseId=" + course));
				// With the course filter, today's time is 2000 + 4000 = 6000.
				Assert.Contains("\"learnPagesTime\":6000", program.Get(todays + "?courseId=" + course));
				// The range uses dash dates; a range of today alone counts only cat and bird, and
				// widening it back to yesterday brings in dog's day.
				string range = stats + "?dateFrom=" + date(today, "-") + "&dateTo=" + date(today, "-") + "&statsType=days";
				Assert.Contains("\"days\":1,\"learnPagesCounter\":2,\"learnPagesTime\":6000", program.Get(range));
				Assert.Contains("\"days\":2,", program.Get(range.Replace("dateFrom=" + date(today, "-"), "dateFrom=" + date(yesterday, "-"))));
				Assert.Contains("\"learnPagesCounter\":1,\"learnPagesTime\":1000", program.Get("api/users/{u}/courses/" + course + "/learnStats/" + date(yesterday, "/")));
				// The per-course stats count only today's two new pages and no repetitions.
				Assert.Equal("{\"" + course + "\":{\"doneNewPages\":2,\"doneNewRepetitions\":0,\"doneOldRepetitions\":0,\"leftRepetitions\":0,\"scheduledRepetitions\":0}}",
					program.Get("api/users/{u}/learntCourses/stats"));
				// User 0 gives 404 and user 7 gives 500.
				Assert.Equal(404, program.Status("GET", "api/users/0/learnStats"));
				Assert.Equal(500, program.Status("GET", "api/users/7/learnStats/" + date(today, "/")));
			}
		}
	}
}
