/*
 * Serves a user's repetition calendars from day-numbered Repetitions rows, joined to other tables
 * as needed: per-day counts for one course, per-day counts for all active courses, and the pages
 * due on one date. Each query uses the controller's current userId. Enabling, disabling, listing
 * and cleaning up calendar plan days are handed to a CourseCalendarPlanController made in the
 * constructor, and SwitchUser keeps that helper on the same user.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DORDANOR.Model.Databases;
using DORDANOR.Utils.Converters;

namespace DORDANOR.Controllers.Course {
    public abstract class CourseCalendarController : Controller, ICourseCalendarController {
        /// <summary>
        /// Helper that receives every plan call below. It is built with the same MainController and
        /// kept in step with userId by SwitchUser.
        /// </summary>
        protected CourseCalendarPlanController planCtrl;

        protected CourseCalendarController(MainController ctrl) : base(ctrl) {
            planCtrl = new CourseCalendarPlanController(ctrl);
        }

        /// <summary>
        /// Sets the inherited userId that the queries here read and forwards it, so plan calls and
        /// calendar queries act for the same user.
        /// </summary>
        public override void SwitchUser(int userId) {
            this.userId = userId;
            planCtrl.SwitchUser(userId);
        }

        /// <summary>
        /// Counts one course's repetitions in the month and returns one JCalendarDay for each day
        /// that has any, so days with none are absent rather than zero. Dismissed repetitions are
        /// excluded. Pages are not joined here, so repetitions of disabled pages still count,
        /// unlike in the all-courses overload.
        /// </summary>
        public List<JCalendarDay> GetApiUsersCoursesCalendar(int courseId, int year, int month) {
            List<JCalendarDay> days = new List<JCalendarDay>();
            int daysFrom = DateInDays.ToDays(new DateTime(year, month, 1));
            // Repetition dates are integer day numbers, so the month is the half-open range from
            // daysFrom up to daysTo. For a 30-day month, daysTo is daysFrom + 30, and the query's
            // < keeps the next month's first day out.
            int daysTo = daysFrom + DateTime.DaysInMonth(year, month);
            IDatabaseProvider db = Database.GetProvider();
            db.PrepareQuery("SELECT NextRepetition, COUNT(*) AS Count FROM Repetitions WHERE UserId = $UserId   AND CourseId = $CourseId   AND NextRepetition >= $DaysFrom   AND NextRepetition < $DaysTo   AND NOT Dismissed GROUP BY NextRepetition ORDER BY NextRepetition");
            db.AddParam("UserId", userId, DbType.Int32);
            db.AddParam("CourseId", courseId, DbType.Int32);
            db.AddParam("DaysFrom", daysFrom, DbType.Int32);
            db.AddParam("DaysTo", daysTo, DbType.Int32);
            using(IDataReader reader = db.ExecuteReader()) {
                while(reader.Read()) {
                    JCalendarDay day = new JCalendarDay();
                    day.courseId = courseId;
                    day.userId = userId;
                    day.year = year;
                    day.month = month;
                    // Turns the day number back into a day of the month: a row at daysFrom + 4
                    // becomes day 5.
                    day.day = reader.GetInt32(0) - daysFrom + 1;
                    day.count = reader.GetInt32(1);
                    days.Add(day);
                }
            }
            db.Close();
            return days;
        }

        /// <summary>
        /// Lists the keywords, interval and interval history of enabled, learned pages due on one
        /// date, capped at 100 rows by the query. Besides repetitions scheduled for that date, it
        /// also takes pages with an unfinished drill dated today that is newer than the page's
        /// learned date and whose last repetition was today. That second case can only match when
        /// the requested date is today.
        /// </summary>
        public List<JCalendarTag> GetApiUsersCoursesCalendarTags(int courseId, int year, int month, int day) {
            List<JCalendarTag> tags = new List<JCalendarTag>();
            // A month above 12 or a day past the month's end returns an empty list without
            // querying.
            if(month > 12 || day > DateTime.DaysInMonth(year, month)) {
                return tags;
            }
            int nextRepetition = DateInDays.ToDays(new DateTime(year, month, day));
            IDatabaseProvider db = Database.GetProvider();
            db.PrepareQuery("SELECT P.Keywords, R.Interval, R.IntervalHistory FROM Pages P, Repetitions R, LearnedPages LP    LEFT JOIN Drills D ON D.UserId = R.UserId AND D.CourseId = R.CourseId AND D.PageNumber = R.PageNumber AND NOT D.Done AND D.Date > LP.Date WHERE P.Number = R.PageNumber   AND P.CourseId = R.CourseId   AND LP.UserId = R.UserId and LP.CourseId = R.CourseId AND LP.PageNumber = R.PageNumber   AND NOT P.Disabled   AND R.UserId = $UserId   AND R.CourseId = $CourseId   AND (R.NextRepetition = $NextRepetition OR (D.Date = $Today AND D.Date = R.LastRepetition AND D.Date = $NextRepetition))   AND NOT R.Dismissed LIMIT 100");
            db.AddParam("UserId", userId, DbType.Int32);
            db.AddParam("CourseId", courseId, DbType.Int32);
            db.AddParam("NextRepetition", nextRepetition, DbType.Int32);
            db.AddParam("Today", DateInDays.Today, DbType.Int32);
            using(IDataReader reader = db.ExecuteReader()) {
                while(reader.Read()) {
                    JCalendarTag tag = new JCalendarTag();
                    tag.tag = reader.GetString(0);
                    tag.interval = reader.GetInt32(1);
                    // IntervalHistory is stored comma-separated, so a value "3,7,15" becomes three
                    // strings, not numbers.
                    tag.intervalHistory = reader.GetString(2).Split(',');
                    tags.Add(tag);
                }
            }
            db.Close();
            return tags;
        }

        /// <summary>
        /// Month calendar for all the user's courses whose LearnedCourses status is ACTIVE, grouped
        /// by course and then by day, so each JCalendarDay carries its own courseId. Unlike the
        /// single-course overload, repetitions of disabled pages are left out through the join with
        /// Pages.
        /// </summary>
        public List<JCalendarDay> GetApiUsersCoursesCalendar(int year, int month) {
            List<JCalendarDay> days = new List<JCalendarDay>();
            int daysFrom = DateInDays.ToDays(new DateTime(year, month, 1));
            int daysTo = daysFrom + DateTime.DaysInMonth(year, month);
            IDatabaseProvider db = Database.GetProvider();
            db.PrepareQuery("SELECT R.CourseId, R.NextRepetition, COUNT(*) AS Count FROM LearnedCourses LC, Repetitions R, Pages P WHERE LC.UserId = R.UserId   AND LC.CourseId = R.CourseId   AND LC.Status = $Status   AND R.UserId = $UserId   AND R.NextRepetition >= $DaysFrom   AND R.NextRepetition < $DaysTo   AND NOT R.Dismissed   AND P.CourseId = R.CourseId   AND P.Number = R.PageNumber   AND NOT P.Disabled GROUP BY R.CourseId, R.NextRepetition ORDER BY R.CourseId, R.NextRepetition");
            db.AddParam("UserId", userId, DbType.Int32);
            db.AddParam("DaysFrom", daysFrom, DbType.Int32);
            db.AddParam("DaysTo", daysTo, DbType.Int32);
            db.AddParam("Status", COURSE_STATUS.ACTIVE, DbType.Int16);
            using(IDataReader reader = db.ExecuteReader()) {
                while(reader.Read()) {
                    JCalendarDay day = new JCalendarDay();
                    day.userId = userId;
                    day.courseId = reader.GetInt32(0);
                    day.year = year;
                    day.month = month;
                    day.day = reader.GetInt32(1) - daysFrom + 1;
                    day.count = reader.GetInt32(2);
                    days.Add(day);
                }
            }
            db.Close();
            return days;
        }

        /// <summary>
        /// Disabling and enabling a day, and reading the plan, are done entirely by planCtrl for
        /// the current user.
        /// </summary>
        public void DeleteApiUsersLearnedCoursesCalendarDay(int year, int month, int day) {
            planCtrl.CalendarDayDisable(year, month, day);
        }

        public void PutApiUsersLearnedCoursesCalendarDay(int year, int month, int day) {
            planCtrl.CalendarDayEnable(year, month, day);
        }

        public List<JCalendarPlanDay> GetApiUsersLearnedCoursesCalendarPlan(int year, int month) {
            return planCtrl.GetRepetitionsCalendarPlan(year, month);
        }

        /// <summary>
        /// Cleanup of old plan days is likewise left to planCtrl.
        /// </summary>
        public void DeleteOldCalendarDays() {
            planCtrl.DeleteOldCalendarDays();
        }
    }
}
