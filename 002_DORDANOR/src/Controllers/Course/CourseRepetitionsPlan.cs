/*
 * Reads three repetition figures for one user and course from the database. The first is the count
 * of overdue repetitions. The second is how many repetitions were already done today. The third is
 * how many upcoming repetitions fall on each day of a range. Load runs one query for each figure,
 * in order. Each query gets its own provider from Model.Databases.Database.GetProvider and binds
 * $-named parameters. Every query counts only courses with status COURSE_STATUS.ACTIVE. Days are
 * integers that are compared directly with the integer date columns.
 */
using System;
using System.Collections.Generic;
namespace DORDANOR.Controllers.Course
{
    internal class CourseRepetitionsPlan
    {
        /// <summary>
        /// Set by loadOldRepetitionsCount on every Load.
        /// </summary>
        private int oldRepetitions;
        /// <summary>
        /// Set only when Load is called with limitedRepetitions true; otherwise it keeps its
        /// previous value, which is 0 on a new instance.
        /// </summary>
        private int todayRepetitionsDone;
        /// <summary>
        /// Key is a NextRepetition day, value is the number of repetitions due that day; days with
        /// none are absent rather than stored as 0.
        /// </summary>
        private Dictionary<int, int> repetitions;
        public int OldRepetitions
        {
            get
            {
                return oldRepetitions;
            }
        }
        public int TodayRepetitionsDone
        {
            get
            {
                return todayRepetitionsDone;
            }
        }
        /// <summary>
        /// Returns the live dictionary, and each Load clears and refills it, so a caller holding
        /// this reference sees the new contents.
        /// </summary>
        public Dictionary<int, int> Repetitions
        {
            get
            {
                return repetitions;
            }
        }
        public CourseRepetitionsPlan()
        {
            this.oldRepetitions = 0;
            this.todayRepetitionsDone = 0;
            this.repetitions = new Dictionary<int, int>();
        }
        /// <summary>
        /// The old count uses today as its upper bound, and the distribution covers today through
        /// lastDay inclusive.
        /// </summary>
        public void Load(int userId, int courseId, int today, int lastDay, bool limitedRepetitions)
        {
            loadOldRepetitionsCount(userId, courseId, today);
            if (limitedRepetitions)
            {
                loadTodayRepetitionsDone(userId, courseId, today);
            }
            loadRepetitionsDistribution(userId, courseId, today, lastDay);
        }
        /// <summary>
        /// Counts non-dismissed repetitions on enabled pages whose next date is before dateTo. It
        /// also counts pages repeated today that were learned before today and whose drill for
        /// today is not done.
        /// </summary>
        private void loadOldRepetitionsCount(int userId, int courseId, int dateTo)
        {
            var db = Model.Databases.Database.GetProvider();
            // Because Drills is left-joined, a page with no drill row has NULL drill columns, so
            // "D.Date = $Today" is not true and only the NextRepetition test can count that page.
            db.PrepareQuery(
                "SELECT Count(R.CourseId) AS 'LeftRepetitions'" +
                " FROM LearnedCourses LC, Pages P, Repetitions R, LearnedPages LP " +
                    "LEFT JOIN Drills D On D.UserId = LC.UserId AND D.CourseId = LC.CourseId AND D.PageNumber = P.Number" +
                " WHERE LC.UserId = $UserId" +
                "   AND LC.CourseId = $CourseId" +
                "   AND LC.Status = $Status" +
                "   AND P.CourseId = LC.CourseId" +
                "   AND NOT P.Disabled" +
                "   AND R.UserId = LC.UserId" +
                "   AND R.CourseId = LC.CourseId" +
                "   AND R.PageNumber = P.Number" +
                "   AND (R.NextRepetition < $Today OR (R.LastRepetition = $Today AND LP.Date < $Today AND D.Date = $Today AND NOT D.Done))" +
                "   AND NOT R.Dismissed" +
                "   AND LP.UserId = R.UserId" +
                "   AND LP.CourseId = LC.CourseId" +
                "   AND LP.PageNumber = R.PageNumber");
            db.AddParam("UserId", userId, System.Data.DbType.Int32);
            db.AddParam("CourseId", courseId, System.Data.DbType.Int32);
            db.AddParam("Status", COURSE_STATUS.ACTIVE, System.Data.DbType.Int16);
            db.AddParam("Today", dateTo, System.Data.DbType.Int32);
            oldRepetitions = db.ExecuteInt();
        }
        /// <summary>
        /// Counts pages learned before today and repeated today that either have no drill row or
        /// have a drill marked done; unlike the other two queries, this one does not join Pages.
        /// </summary>
        private void loadTodayRepetitionsDone(int userId, int courseId, int today)
        {
            var db = Model.Databases.Database.GetProvider();
            db.PrepareQuery(
                "SELECT COUNT(*)" +
                " FROM LearnedCourses LC, LearnedPages LP, Repetitions R " +
                    "LEFT JOIN Drills D ON D.UserId = LC.UserId AND D.CourseId = LC.CourseId AND D.PageNumber = R.PageNumber" +
                " WHERE LC.UserId = $UserId" +
                "   AND LC.CourseId = $CourseId" +
                "   AND LC.Status = $Status" +
                "   AND LP.UserId = LC.UserId" +
                "   AND LP.CourseId = LC.CourseId" +
                "   AND LP.Date < $Today" +
                "   AND R.UserId = LC.UserId" +
                "   AND R.CourseId = LC.CourseId" +
                "   AND R.PageNumber = LP.PageNumber" +
                "   AND R.LastRepetition = $Today" +
                "   AND (IFNULL(D.UserId, 0) = 0 OR (IFNULL(D.UserId, 0) > 0 AND D.Done))");
            db.AddParam("UserId", userId, System.Data.DbType.Int32);
            db.AddParam("CourseId", courseId, System.Data.DbType.Int32);
            db.AddParam("Status", COURSE_STATUS.ACTIVE, System.Data.DbType.Int16);
            db.AddParam("Today", today, System.Data.DbType.Int32);
            todayRepetitionsDone = db.ExecuteInt();
        }
        /// <summary>
        /// Fills the distribution for days dateFrom..dateTo inclusive; for example, today 100 and
        /// lastDay 106 give at most seven keys, 100 to 106.
        /// </summary>
        private void loadRepetitionsDistribution(int userId, int courseId, int today, int dateTo)
        {
            // Cleared first so days from an earlier Load that no longer have repetitions do not
            // remain.
            repetitions.Clear();
            var db = Model.Databases.Database.GetProvider();
            db.PrepareQuery(
                "SELECT R.NextRepetition, Count(*)" +
                " FROM LearnedCourses LC, Repetitions R, Pages P" +
                " WHERE LC.UserId = R.UserId" +
                "   AND LC.CourseId = R.CourseId" +
                "   AND LC.Status = $Status" +
                "   AND R.UserId = $UserId" +
                "   AND R.CourseId = $CourseId" +
                "   AND R.CourseId = P.CourseId" +
                "   AND R.PageNumber = P.Number" +
                "   AND R.NextRepetition >= $DateFrom" +
                "   AND R.NextRepetition <= $DateTo" +
                "   AND NOT R.Dismissed" +
                "   AND NOT P.Disabled" +
                " GROUP BY R.NextRepetition ");
            db.AddParam("UserId", userId, System.Data.DbType.Int32);
            db.AddParam("CourseId", courseId, System.Data.DbType.Int32);
            db.AddParam("DateFrom", today, System.Data.DbType.Int32);
            db.AddParam("DateTo", dateTo, System.Data.DbType.Int32);
            db.AddParam("Status", COURSE_STATUS.ACTIVE, System.Data.DbType.Int16);
            using (var reader = db.ExecuteReader())
            {
                while (reader.Read())
                {
                    // GROUP BY makes each day appear once, so the indexer assignment never
                    // overwrites a count from the same read.
                    repetitions[reader.GetInt32(0)] = reader.GetInt32(1);
                }
            }
        }
    }
}
