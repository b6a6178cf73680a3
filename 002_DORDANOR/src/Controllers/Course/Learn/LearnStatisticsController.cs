/*
 * Keeps one LearnedCoursesStats row per user, course and day, and reads these rows back for
 * reports. Add folds a finished assessment into today's row: the first call of the day creates the
 * row with snapshot counts of introduced pages, introduced repetitions and due repetitions, and
 * later calls only raise counters and times by mode. The Api methods sum or read these rows,
 * either overall, over a day range, for one day, or for one course and day.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DORDANOR.Utils.Converters;
using DORDANOR.data;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;

namespace DORDANOR.Controllers.Course.Learn
{
    public class LearnStatisticsController : Controller
    {
        public LearnStatisticsController(MainController ctrl)
            : base(ctrl)
        {
        }

        public override void SwitchUser(int userId)
        {
            this.userId = userId;
        }

        /// <summary>
        /// Expects an item as returned by AssessController; a null item, meaning nothing was
        /// assessed, leaves the statistics unchanged.
        /// </summary>
        public void Add(AssessItem item)
        {
            if (item == null)
                return;

            EntityLearnedCourseStats eLearnStats = new EntityLearnedCourseStats();
            // The row key is the user, the course and the item's Today, so all assessments of one
            // day share a row.
            bool found = eLearnStats.Load(item.Ctx.UserId, item.Ctx.CourseId, item.Today);
            if (!found)
            {
                eLearnStats.UserId = item.Ctx.UserId;
                eLearnStats.CourseId = item.Ctx.CourseId;
                eLearnStats.Date = item.Today;
                // Snapshots are taken only when the row is created, so they reflect the tables at
                // the moment of the day's first Add call and are not refreshed later that day.
                eLearnStats.IntroducedPages = getIntroducedPages(item.Ctx.UserId, item.Ctx.CourseId);
                eLearnStats.IntroducedRepetitions = getIntroducedRepetitions(item.Ctx.UserId, item.Ctx.CourseId);
                eLearnStats.ScheduledRepetitions = getScheduledRepetitions(item.Ctx.UserId, item.Ctx.CourseId, item.Today);
            }

            switch (item.Ctx.Mode)
            {
                // Every new page counts as learned and failed grades add a lapse. Only the two
                // exercise types add a new exercise, so presentations raise DoneNewPages but not
                // DoneNewExercises.
                case LEARN_MODE.NEW_MATERIAL: // Adding
                    eLearnStats.DoneNewPages++;
                    eLearnStats.LearnPagesCounter++;
                    eLearnStats.LearnPagesTime += item.Ctx.Time;
                    if (item.Ctx.Grade != ASSESS_GRADE.KNOW)
                        eLearnStats.DoneLapses++;
                    if (item is AssessItemExRepeatable || item is AssessItemExOnce)
                        eLearnStats.DoneNewExercises++;
                    break;
                case LEARN_MODE.REPETITONS: // Repetitions
                    // Only repeatable exercises can be repeated; any other item in this mode
                    // leaves the counters as they are, but the row is still saved.
                    AssessItemExRepeatable itemExRepeatable = item as AssessItemExRepeatable;
                    if (itemExRepeatable != null)
                    {
                        // A row due on day 100 and repeated on day 100 adds to DoneNewRepetitions,
                        // while one due on day 97 and repeated on day 100 adds to
                        // DoneOldRepetitions.
                        if (itemExRepeatable.IsTodayRepetition)
                            eLearnStats.DoneNewRepetitions++;
                        else
                            eLearnStats.DoneOldRepetitions++;
                        
                        eLearnStats.RepetitionPagesCounter++;
                        eLearnStats.RepetitionPagesTime += item.Ctx.Time;
                        if (item.Ctx.Grade != ASSESS_GRADE.KNOW)
                            eLearnStats.DoneLapses++;
                    }
                    break;
                // Drill time is split by when the page was learned: a page introduced today counts
                // as learning, an older one as repetition. Drills add no lapses.
                case LEARN_MODE.DRILLS: // Drills
                    EntityLearnedPage eLearnedPage = new EntityLearnedPage();
                    eLearnedPage.Load(item.Ctx.UserId, item.Ctx.CourseId, item.Ctx.PageNum);
                    if (eLearnedPage.Date == item.Today)
                    {
                        eLearnStats.LearnPagesCounter++;
                        eLearnStats.LearnPagesTime += item.Ctx.Time;
                    }
                    else
                    {
                        eLearnStats.RepetitionPagesCounter++;
                        eLearnStats.RepetitionPagesTime += item.Ctx.Time;
                    }
                    break;
                default:
                    // Nothing
                    break;
            }

            // Modified is stamped on every call, whether the row is new or already existed.
            eLearnStats.Modified = DateTime.Now;
            if (found)
                eLearnStats.Update();
            else
                eLearnStats.Insert();
        }

        /// <summary>
        /// Counts the user's learned pages in the course whose page isn't disabled.
        /// </summary>
        private int getIntroducedPages(int userId, int courseId)
        {
            IDatabaseProvider db = Database.GetProvider();
            
            db.PrepareQuery(@"SELECT COUNT(*)
FROM LearnedPages LP, Pages P
WHERE LP.CourseId = P.CourseId
AND LP.PageNumber = P.Number
AND LP.UserId = $UserId
AND LP.CourseId = $CourseId
AND NOT P.Disabled");

            db.AddParam("UserId", userId, DbType.Int32);
            db.AddParam("CourseId", courseId, DbType.Int32);

            return db.ExecuteInt();
        }

        /// <summary>
        /// Counts the user's repetition rows in the course that are neither dismissed nor on a
        /// disabled page.
        /// </summary>
        private int getIntroducedRepetitions(int userId, int courseId)
        {
            IDatabaseProvider db = Database.GetProvider();
            
            db.PrepareQuery(@"SELECT COUNT(*)
FROM Repetitions R, Pages P
WHERE R.CourseId = P.CourseId
AND R.PageNumber = P.Number
AND R.UserId = $UserId
AND R.CourseId = $CourseId
AND NOT P.Disabled
AND NOT R.Dismissed ");

            db.AddParam("UserId", userId, DbType.Int32);
            db.AddParam("CourseId", courseId, DbType.Int32);

            return db.ExecuteInt();
        }

        /// <summary>
        /// Counts those repetitions due on or before today, so overdue ones are included:
        /// NextRepetition 97 counts on day 100, and NextRepetition 101 does not.
        /// </summary>
        private int getScheduledRepetitions(int userId, int courseId, int today)
        {
            IDatabaseProvider db = Database.GetProvider();
            
            db.PrepareQuery(@"SELECT COUNT(*)
FROM Repetitions R, Pages P
WHERE R.CourseId = P.CourseId
AND R.PageNumber = P.Number 
AND R.UserId = $UserId
AND R.CourseId = $CourseId
AND R.NextRepetition <= $Today
AND NOT P.Disabled
AND NOT R.Dismissed ");

            db.AddParam("UserId", userId, DbType.Int32);
            db.AddParam("CourseId", courseId, DbType.Int32);
            db.AddParam("Today", today, DbType.Int32);

            return db.ExecuteInt();
        }

        /// <summary>
        /// Totals over every day on which the user learned or repeated at least one page; days is
        /// the number of such distinct dates across all courses.
        /// </summary>
        public JLearnStats ApiUsersLearnStats()
        {
            JLearnStats stats = new JLearnStats();

            IDatabaseProvider db = Database.GetProvider();
            db.PrepareQuery(@"SELECT
  COUNT(DISTINCT(Date)) AS Days,
  SUM(LearnPagesCounter),
  SUM(LearnPagesTime),
  SUM(RepetitionPagesCounter),
  SUM(RepetitionPagesTime),
  SUM(ScheduledRepetitions)
FROM LearnedCoursesStats
WHERE UserId = $UserId
AND (LearnPagesCounter > 0 OR RepetitionPagesCounter > 0)");

            db.AddParam("UserId", userId, DbType.Int32);
            using (IDataReader dr = db.ExecuteReader())
            {
                if (dr.Read())
                {
                    int days = dr.GetInt32(0);
                    // With no matching row the SUMs come back NULL, so they are read only when at
                    // least one day was found; otherwise stats keeps its initial values.
                    if (days > 0)
                    {
                        stats.days = days;
                        stats.learnPagesCounter = dr.GetInt32(1);
                        stats.learnPagesTime = dr.GetInt64(2);
                        stats.repetitionPagesCounter = dr.GetInt32(3);
                        stats.repetitionPagesTime = dr.GetInt64(4);
                        stats.plannedRepetitions = dr.GetInt32(5);
                    }
                }
            }
            db.Close();

            return stats;
        }

        /// <summary>
        /// Same totals over an inclusive range of days, so dates 100 to 106 cover seven days.
        /// Unlike the overall version, days with no pages learned or repeated count as well.
        /// </summary>
        public JLearnStats ApiUsersLearnStats(DateTime dateFrom, DateTime dateTo)
        {
            JLearnStats stats = new JLearnStats();

            int dayFrom = DateInDays.ToDays(dateFrom);
            int dayTo = DateInDays.ToDays(dateTo);

            IDatabaseProvider db = Database.GetProvider();
            db.PrepareQuery(@"SELECT
  COUNT(DISTINCT(Date)) AS Days,
  SUM(LearnPagesCounter),
  SUM(LearnPagesTime),
  SUM(RepetitionPagesCounter),
  SUM(RepetitionPagesTime),
  SUM(ScheduledRepetitions)
FROM LearnedCoursesStats
WHERE UserId = $UserId
AND (Date >= $dayFrom AND Date <= $dayTo)");
            db.AddParam("UserId", userId, DbType.Int32);
            db.AddParam("dayFrom", dayFrom, DbType.Int32);
            db.AddParam("dayTo", dayTo, DbType.Int32);

            using (IDataReader dr = db.ExecuteReader())
            {
                if (dr.Read())
                {
                    int days = dr.GetInt32(0);
                    // Same NULL guard as in the overall version.
                    if (days > 0)
                    {
                        stats.days = days;
                        stats.learnPagesCounter = dr.GetInt32(1);
                        stats.learnPagesTime = dr.GetInt64(2);
                        stats.repetitionPagesCounter = dr.GetInt32(3);
                        stats.repetitionPagesTime = dr.GetInt64(4);
                        stats.plannedRepetitions = dr.GetInt32(5);
                    }
                }
            }
            db.Close();

            return stats;
        }

        /// <summary>
        /// Reads the single stats row of one course and day for the current user and reports it as
        /// one day.
        /// </summary>
        public JLearnStats ApiUsersCoursesLearnStats(int courseId, int year, int month, int day)
        {
            // The calendar date becomes the day number used as the Date key, on the same scale as
            // DateInDays.Today.
            int date = DateInDays.ToDays(new DateTime(year, month, day));
            EntityLearnedCourseStats eStats = new EntityLearnedCourseStats();
            eStats.Load(userId, courseId, date);
            JLearnStats stats = new JLearnStats { days = 1, date = date, learnPagesCounter = eStats.LearnPagesCounter, learnPagesTime = eStats.LearnPagesTime, repetitionPagesCounter = eStats.RepetitionPagesCounter, repetitionPagesTime = eStats.RepetitionPagesTime, plannedRepetitions = eStats.ScheduledRepetitions };

            return stats;
        }

        /// <summary>
        /// Returns today's counters for every learned course of the current user, keyed by course
        /// id, plus the repetitions left as reported by the repetitions controller.
        /// </summary>
        public Dictionary<int, JLearnedCourseStats> ApiUsersLearnedCoursesStats(int userId)
        {
            Dictionary<int, JLearnedCourseStats> stats = new Dictionary<int, JLearnedCourseStats>();

            IDatabaseProvider db = Database.GetProvider();
            // The LEFT JOIN keeps courses with no stats row today, and IFNULL turns their missing
            // sums into zeros.
            db.PrepareQuery(@"SELECT LC.CourseId,
  IFNULL(SUM(LCS.DoneNewPages), 0),
  IFNULL(SUM(LCS.DoneOldRepetitions), 0),
  IFNULL(SUM(LCS.DoneNewRepetitions), 0),
  IFNULL(SUM(LCS.ScheduledRepetitions), 0)
FROM LearnedCourses LC
  LEFT JOIN LearnedCoursesStats LCS ON LC.UserId = LCS.UserId AND LC.CourseId = LCS.CourseId AND (LCS.Date IS NULL OR LCS.Date = $Date)
WHERE LC.UserId = $UserId
GROUP BY LC.CourseId");
            db.AddParam("UserId", this.userId, DbType.Int32);
            db.AddParam("Date", DateInDays.Today, DbType.Int32);
            using (IDataReader dr = db.ExecuteReader())
            {
                while (dr.Read())
                {
                    int courseId = dr.GetInt32(0);
                    JLearnedCourseStats prgs = new JLearnedCourseStats();
                    prgs.doneNewPages = dr.GetInt32(1);
                    prgs.doneOldRepetitions = dr.GetInt32(2);
                    prgs.doneNewRepetitions = dr.GetInt32(3);
                    prgs.scheduledRepetitions = dr.GetInt32(4);

                    stats[courseId] = prgs;
                }
            }

            // Every course id returned here must already be a key in stats, because reading a
            // missing key through the indexer throws KeyNotFoundException.
            List<JCourseRepetitionsNumber> courseRepetitions = ctrl.Course.LearnedCourses.Learn.Repetitions.GetApiUsersCoursesRepetitionsNumberByCourse();
            foreach (JCourseRepetitionsNumber courses in courseRepetitions)
            {
                stats[courses.courseId].leftRepetitions = courses.number;
            }
            
            db.Close();
            return stats;
        }


        /// <summary>
        /// Summed over all courses of the user on that day; courseId is left as zero.
        /// </summary>
        public JLearnStatsDetails ApiUsersCoursesLearnStatsByDay(int userId, int year, int month, int day)
        {
            JLearnStatsDetails stats = new JLearnStatsDetails();
            stats.userId = userId;
            stats.courseId = 0;
            stats.day = DateInDays.ToDays(new DateTime(year, month, day));

            IDatabaseProvider db = Database.GetProvider();
            // Sums the day's rows over all of the user's courses, skipping rows in which nothing
            // was learned or repeated.
            db.PrepareQuery(@"SELECT
  SUM(DoneLapses),
  SUM(DoneNewExercises),
  SUM(DoneNewPages),
  SUM(DoneNewRepetitions),
  SUM(DoneOldRepetitions),
  SUM(IntroducedPages),
  SUM(IntroducedRepetitions),
  SUM(LearnPagesCounter),
  SUM(LearnPagesTime),
  SUM(RepetitionPagesCounter),
  SUM(RepetitionPagesTime),
  SUM(ScheduledRepetitions)
FROM LearnedCoursesStats
WHERE UserId = $UserId
AND Date = $Date
AND (LearnPagesCounter > 0 OR RepetitionPagesCounter > 0)");

            db.AddParam("UserId", this.userId, DbType.Int32);
            db.AddParam("Date", stats.day, DbType.Int32);
            using (IDataReader dr = db.ExecuteReader())
            {
                // SUM gives NULL when no row qualifies, so in that case every counter stays at its
                // initial value.
                if (dr.Read() && !dr.IsDBNull(0))
                {
                    stats.doneLapses = dr.GetInt32(0);
                    stats.doneNewExercises = dr.GetInt32(1);
                    stats.doneNewPages = dr.GetInt32(2);
                    stats.doneNewRepetitions = dr.GetInt32(3);
                    stats.doneOldRepetitions = dr.GetInt32(4);
                    stats.introducedPages = dr.GetInt32(5);
                    stats.introducedRepetitions = dr.GetInt32(6);

                    stats.learnPagesCounter = dr.GetInt32(7);
                    stats.learnPagesTime = dr.GetInt64(8);
                    stats.repetitionPagesCounter = dr.GetInt32(9);
                    stats.repetitionPagesTime = dr.GetInt64(10);
                    stats.scheduledRepetitions = dr.GetInt32(11);

                }
            }
            db.Close();

            return stats;
        }

        /// <summary>
        /// Per-course variant: all fields are copied from the one stats row of that course and day,
        /// with userId taken from the argument.
        /// </summary>
        public JLearnStatsDetails ApiUsersCoursesLearnStatsByDay(int userId, int courseId, int year, int month, int day)
        {
            int date = DateInDays.ToDays(new DateTime(year, month, day));
            EntityLearnedCourseStats eStats = new EntityLearnedCourseStats();
            eStats.Load(userId, courseId, date);
            JLearnStatsDetails stats = new JLearnStatsDetails
            {
                userId = userId,
                courseId = courseId,
                day = date,
                scheduledRepetitions = eStats.ScheduledRepetitions,
                doneNewPages = eStats.DoneNewPages,
                doneNewExercises = eStats.DoneNewExercises,
                doneNewRepetitions = eStats.DoneNewRepetitions,
                doneOldRepetitions = eStats.DoneOldRepetitions,
                doneLapses = eStats.DoneLapses,
                introducedPages = eStats.IntroducedPages,
                introducedRepetitions = eStats.IntroducedRepetitions,
                learnPagesCounter = eStats.LearnPagesCounter,
                learnPagesTime = eStats.LearnPagesTime,
                repetitionPagesCounter = eStats.RepetitionPagesCounter,
                repetitionPagesTime = eStats.RepetitionPagesTime
            };

            return stats;
        }
    }
}
