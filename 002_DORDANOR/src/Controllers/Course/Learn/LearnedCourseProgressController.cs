/*
 * Resets one user's progress in a learned course back to a starting state. Reset deletes learned
 * pages last modified before a cut-off date and then the repetition and drill rows whose page has
 * no learned-page row left. It also drops the course statistics, rewrites the stored configuration
 * and resets fields of the passed LearnedCourse. The deletions run inside one transaction that is
 * committed only at the end. Any exception rolls it back and is rethrown, and the connection is
 * closed in every case. Reset takes its ids from the passed LearnedCourse, not from the user
 * recorded by SwitchUser.
 */
using DORDANOR.Model.Core;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Utils.Converters;
using System;
using System.Data;

using COURSE_TYPE = DORDANOR.data.course.COURSE_TYPE;

namespace DORDANOR.Controllers.Course.Learn
{
    public class LearnedCourseProgressController : Controller
    {
        public LearnedCourseProgressController(MainController ctrl) : base(ctrl)
        {
            // nothing more
        }

        public override void SwitchUser(int userId)
        {
            this.userId = userId;
        }

        /// <summary>
        /// Clear course progress of pages that were not learned after date
        /// </summary>
        public void Reset(LearnedCourse lc, DateTime clearDate)
        {
            // With no course or an unset date the method returns without touching the database.
            if (lc == null || clearDate == DateTime.MinValue)
            {
                return;
            }

            var db = Database.GetProvider();
            try
            {
                db.BeginTransaction();

                // Only pages modified strictly before clearDate are removed; pages touched on or
                // after it survive and keep their repetitions and drills below.
                db.PrepareQuery(@"DELETE FROM LearnedPages WHERE UserId = $UserId 
                                      AND CourseId = $CourseId 
                                      AND Modified < $Modified");
                db.AddParam("UserId", lc.UserId, DbType.Int32);
                db.AddParam("CourseId", lc.CourseId, DbType.Int32);
                db.AddParam("Modified", clearDate, DbType.DateTime);
                db.ExecuteNonQuery();

                // Must run after the LearnedPages delete: the LEFT JOIN with IS NULL selects
                // repetition rows whose page has no learned-page row left, so the rows of the
                // pages just deleted go, along with any other such rows of this user and course.
                db.PrepareQuery(@"DELETE FROM Repetitions WHERE UserId = $UserId AND CourseId = $CourseId
                                    AND PageNumber IN (
                                        SELECT R.PageNumber
                                        FROM Repetitions R
                                        LEFT JOIN LearnedPages LP ON (R.UserId = LP.UserId AND R.CourseId = LP.CourseId AND R.PageNumber = LP.PageNumber)
                                        WHERE R.UserId = $UserId AND R.CourseId = $CourseId AND LP.PageNumber IS NULL
                                    )");
                db.AddParam("UserId", lc.UserId, DbType.Int32);
                db.AddParam("CourseId", lc.CourseId, DbType.Int32);
                db.ExecuteNonQuery();

                // Same rule as for repetitions, applied to drills; it also depends on the
                // LearnedPages delete having run first.
                db.PrepareQuery(@"DELETE FROM Drills WHERE UserId = $UserId AND CourseId = $CourseId
                                    AND PageNumber IN (
                                        SELECT D.PageNumber
                                        FROM Drills D
                                        LEFT JOIN LearnedPages LP ON (D.UserId = LP.UserId AND D.CourseId = LP.CourseId AND D.PageNumber = LP.PageNumber)
                                        WHERE D.UserId = $UserId AND D.CourseId = $CourseId AND LP.PageNumber IS NULL
                                    )");
                db.AddParam("UserId", lc.UserId, DbType.Int32);
                db.AddParam("CourseId", lc.CourseId, DbType.Int32);
                db.ExecuteNonQuery();

                // Statistics are dropped for the whole course, not only for the cleared pages.
                db.PrepareQuery("DELETE FROM LearnedCoursesStats WHERE UserId = $UserId AND CourseId = $CourseId");
                db.AddParam("UserId", lc.UserId, DbType.Int32);
                db.AddParam("CourseId", lc.CourseId, DbType.Int32);
                db.ExecuteNonQuery();

                var lcc = new EntityLearnedCourseConfiguration();

                // The configuration is rewritten only when a row exists, with 30 pages per day and
                // no repetition quota; no row is created here.
                if (lcc.Load(lc.UserId, lc.CourseId))
                {
                    lcc.PagesPerDay = 30;
                    lcc.RepetitionsPerDay = 0;
                    lcc.Modified = DateTime.MinValue;
                    lcc.Update();
                }

                lc.TodayDone = 0;
                lc.LastPageNum = 0;
                lc.SelectedUnitNum = 0;
                lc.RequestedFI = 10.0F;
                lc.OptRecRev = 0L;
                // The tree number becomes 0 for a BASE course and 1 for any other type.
                lc.TreeNumber = (short)(lc.Type == COURSE_TYPE.BASE ? 0 : 1);
                lc.OptRec = OptimizationRecord.GetDefaultOptimizationRecord();
                // Today becomes the day number of the zero date, and the modification and
                // synchronisation times fall back to MinValue.
                lc.Today = DateInDays.ToDays(DateInDays.ZeroDate);
                lc.LearnedCourseModified = DateTime.MinValue;
                lc.Synchronized = DateTime.MinValue;
                lc.SynchronizedTimeZone = TimeZoneInfo.Local.Id;
                lc.Update();

                // Reached only when every step above succeeded.
                db.CommitTransaction();
            }
            catch
            {
                // A failure in any step undoes the deletions, and the exception still reaches the
                // caller.
                db.RollbackTransaction();
                throw;
            }
            finally
            {
                db.Close();
            }
        }
    }
}
