/*
 * Queries the Drills table for the controller's current user, set by SwitchUser. It removes old
 * drills and counts today's unfinished drills that came from repetitions. Each method opens its
 * own provider and closes it in finally, whatever the outcome.
 */
using System;
using System.Collections.Generic;
using DORDANOR.Utils.Converters;
using System.Data;
using DORDANOR.data;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;

namespace DORDANOR.Controllers.Course.Learn
{
    public class DrillsController : Controller
    {
        public DrillsController(MainController ctrl)
            : base(ctrl)
        {
        }

        public override void SwitchUser(int userId)
        {
            this.userId = userId;
        }

        /// <summary>
        /// Deletes the user's drills dated strictly before date, in days, and returns the number of
        /// rows removed; a drill dated exactly date is kept.
        /// </summary>
        public int RemoveOlder(int date)
        {
            IDatabaseProvider db = Database.GetProvider();
            try
            {
                db.PrepareQuery("DELETE FROM Drills WHERE UserId = $UserId AND Date < $Date");
                db.AddParam("UserId", userId, DbType.Int32);
                db.AddParam("Date", date, DbType.Int32);

                return db.ExecuteNonQuery();
            }
            catch
            {
                throw;
            }
            finally
            {
                db.Close();
            }
        }

        /// <summary>
        /// Counts, per active course, the drills dated today that are not done. Each such drill's
        /// repetition was last done today and isn't dismissed, and its page was learned on another
        /// day, so drills from pages learned today as new material are left out.
        /// </summary>
        public List<CourseDrillsCount> CountTodayRepetitionDrills()
        {
            List<CourseDrillsCount> list = new List<CourseDrillsCount>();

            IDatabaseProvider db = Database.GetProvider();
            try
            {
                // The joins are written as conditions in WHERE, and LearnedCourses only supplies
                // the course status filter.
                db.PrepareQuery(@"SELECT LP.CourseId,
  Count(*)
FROM LearnedCourses LC,
  LearnedPages LP,
  Drills D,
  Repetitions R
WHERE LC.UserId = D.UserId
  AND LC.CourseId = D.CourseId
  AND LC.Status = $Status

  AND D.UserId = $UserId
  AND D.Date = $Date
  AND NOT D.Done

  AND R.UserId = D.UserId
  AND R.CourseId = D.CourseId
  AND R.PageNumber = D.PageNumber
  AND R.LastRepetition = D.Date
  AND NOT R.Dismissed

  AND LP.UserId = D.UserId
  AND LP.CourseId = D.CourseId
  AND LP.PageNumber = D.PageNumber
  AND LP.Date <> D.Date
GROUP BY D.CourseId");

                db.AddParam("UserId", userId, DbType.Int32);
                db.AddParam("Date", DateInDays.Today, DbType.Int32);
                db.AddParam("Status", COURSE_STATUS.ACTIVE, DbType.Int16);

                using (IDataReader dr = db.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        CourseDrillsCount drills = new CourseDrillsCount(dr.GetInt32(0), dr.GetInt32(1));
                        // Courses without matching drills produce no group at all; the zero check
                        // only keeps the list free of empty entries.
                        if (drills.Count > 0)
                            list.Add(drills);
                    }
                }

                return list;
            }
            catch
            {
                throw;
            }
            finally
            {
                db.Close();
            }
        }

        /// <summary>
        /// The same count for one course, without the course status filter; the result is the
        /// single grouped Count(*), read through ExecuteInt.
        /// </summary>
        public int CountTodayRepetitionDrills(int courseId)
        {
            IDatabaseProvider db = Database.GetProvider();
            try
            {
                db.PrepareQuery(@"SELECT Count(*)
FROM LearnedPages LP,
  Drills D,
  Repetitions R
WHERE D.UserId = $UserId 
  AND D.CourseID = $CourseId
  AND D.Date = $Date
  AND NOT D.Done

  AND R.UserId = D.UserId
  AND R.CourseId = D.CourseId
  AND R.PageNumber = D.PageNumber
  AND R.LastRepetition = D.Date
  AND NOT R.Dismissed  

  AND LP.UserId = D.UserId
  AND LP.CourseId = D.CourseId
  AND LP.PageNumber = D.PageNumber
  AND LP.Date <> D.Date
GROUP BY D.CourseId");

                db.AddParam("UserId", userId, DbType.Int32);
                db.AddParam("CourseId", courseId, DbType.Int32);
                db.AddParam("Date", DateInDays.Today, DbType.Int32);

                return db.ExecuteInt();
            }
            catch
            {
                throw;
            }
            finally
            {
                db.Close();
            }
        }
    }
}
