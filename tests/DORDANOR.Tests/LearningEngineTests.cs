using System;
using System.Data;
using System.IO;
using DORDANOR.Controllers;
using DORDANOR.Controllers.Course;
using DORDANOR.Controllers.Course.Learn;
using DORDANOR.Model.Core;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Model.Databases.SQLiteProvider;
using DORDANOR.Utils.Converters;
using Xunit;

namespace DORDANOR.Tests
{
	public class LearningEngineTests
	{
		private const int USER = 7;

		// Starts the controllers as the program does, on a new database with USER's stored session
		// or on the current one, and switches to USER.
		private static MainController start(bool newDatabase)
		{
			if (newDatabase)
				SQLiteDbSchema.Init(Path.Combine(TestDatabase.NewFolder(), "UserData.dat"), null);
			var ctrl = new MainController();
			if (newDatabase)
				ctrl.User.Add(new EntityUserSession { Id = "session-7", UserId = USER, UserName = "ann" });
			ctrl.SwitchUser(USER);
			return ctrl;
		}

		// A user's own page, created in the personal course by the new-page route's controller.
		private static int newPage(MainController ctrl)
		{
			return ctrl.Course.LearnedCourses.PostApiUsersPages(USER, "{\"question\":\"q\",\"answer\":\"a\"}", "json").pageNumber;
		}

		private static AssessItem answer(MainController ctrl, LearnedCourse lc, int page, LEARN_MODE mode, ASSESS_GRADE grade)
		{
			var ctx = new AssessContext { UserId = USER, CourseId = lc.CourseId, PageNum = page, Mode = mode, Grade = grade };
			return ctrl.Course.LearnedCourses.Learn.Assess.Assess(ctx);
		}

		private static EntityRepetition repetition(LearnedCourse lc, int page)
		{
			var rep = new EntityRepetition();
			Assert.True(rep.Load(USER, lc.CourseId, page));
			return rep;
		}

		// Moves the page's last answer back so that it falls due today.
		private static void makeDue(LearnedCourse lc, int page)
		{
			var db = Database.GetProvider();
			try
			{
				db.PrepareQuery("UPDATE Repetitions SET LastRepetition = LastRepetition - Interval, NextRepetition = NextRepetition - Interval WHERE CourseId = $CourseId AND PageNumber = $Page");
				db.AddParam("CourseId", lc.CourseId, DbType.Int32);
				db.AddParam("Page", page, DbType.Int32);
				db.ExecuteNonQuery();
			}
			finally
			{
				db.Close();
			}
		}

		[Fact]
		public void AnswersAreScheduledByGradeAndTeachTheStoredRecord()
		{
			var ctrl = start(true);
			var grades = new[] { ASSESS_GRADE.DONT_KNOW, ASSESS_GRADE.ALMOST, ASSESS_GRADE.KNOW };
			int[] pages = { newPage(ctrl), newPage(ctrl), newPage(ctrl) };
			// The first new page creates the user's own course with the default record.
			LearnedCourse lc = ctrl.Course.LearnedCourses.LcCollection.GetKnowledgeBaseCourse();
			byte[] record = lc.OptRec;
			Assert.Equal(OptimizationRecord.GetDefaultOptimizationRecord(), record);

			int[] intervals = new int[grades.Length];
			for (int i = 0; i < grades.Length; i++)
			{
				AssessItem item = answer(ctrl, lc, pages[i], LEARN_MODE.NEW_MATERIAL, grades[i]);
				EntityRepetition rep = repetition(lc, pages[i]);
				intervals[i] = rep.Interval;
				Assert.Equal(rep.Interval, item.Result.NewInterval);
				Assert.Equal(DateInDays.Today, rep.LastRepetition);
				Assert.Equal(DateInDays.Today + rep.Interval, rep.NextRepetition);
				Assert.Equal(1, rep.Repetitions);
				Assert.Equal(0, rep.Lapses);
				// Every answer teaches the course's record.
				Assert.NotEqual(record, lc.OptRec);
				record = lc.OptRec;
			}
			Assert.Equal(1, intervals[0]);
			Assert.True(intervals[0] < intervals[1] && intervals[1] < intervals[2], string.Join(",", intervals));
			Assert.Equal(3, lc.OptRecRev);

			// The page answered well: passed again its interval lengthens, failed it lapses and restarts.
			int page = pages[2], first = intervals[2];
			makeDue(lc, page);
			AssessItem passed = answer(ctrl, lc, page, LEARN_MODE.REPETITONS, ASSESS_GRADE.KNOW);
			EntityRepetition again = repetition(lc, page);
			Assert.Equal(first, passed.Result.OldInterval);
			Assert.True(again.Interval > first, first + " -> " + again.Interval);
			Assert.Equal(DateInDays.Today + again.Interval, again.NextRepetition);
			Assert.Equal(2, again.Repetitions);
			Assert.Equal(0, again.Lapses);
			int second = again.Interval;

			makeDue(lc, page);
			record = lc.OptRec;
			AssessItem failed = answer(ctrl, lc, page, LEARN_MODE.REPETITONS, ASSESS_GRADE.DONT_KNOW);
			again = repetition(lc, page);
			Assert.Equal(second, failed.Result.OldInterval);
			Assert.Equal(1, again.Interval);
			Assert.Equal(DateInDays.Today + 1, again.NextRepetition);
			Assert.Equal(1, again.Lapses);
			Assert.Equal(3, again.Repetitions);
			Assert.Equal(first + "," + second, again.IntervalHistory);
			Assert.NotEqual(record, lc.OptRec);
			record = lc.OptRec;

			// A restart reads the same record back from the database.
			LearnedCourse reloaded = start(false).Course.LearnedCourses.LcCollection.Get(lc.CourseId);
			Assert.Equal(record, reloaded.OptRec);
			Assert.Equal(5, reloaded.OptRecRev);
		}
	}
}
