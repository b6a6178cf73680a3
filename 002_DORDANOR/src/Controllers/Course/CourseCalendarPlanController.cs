/*
 * Stores per-user disabled calendar days as integer day numbers and deletes those older than 31
 * days. It also builds a month's repetition plan by running a fresh CourseRepetitionsScheduler and
 * turning its per-day totals into dated entries. The two CourseCalendarController subclasses only
 * forward SwitchUser to their base.
 */
using DORDANOR.data;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Utils.Converters;
using System;
using System.Collections.Generic;
using System.Data;

namespace DORDANOR.Controllers.Course
{
    public class CourseCalendarPlanController : Controller
    {
        public CourseCalendarPlanController(MainController ctrl) : base(ctrl) { }

        public override void SwitchUser(int userId)
        {
            this.userId = userId;
        }

        public void CalendarDayDisable(int year, int month, int day)
        {
            // DateInDays.ToDays gives the integer day number that CalendarDays rows are keyed on
            // and that the scheduler compares against.
            int date  = DateInDays.ToDays(new DateTime(year, month, day));
            EntityCalendarDay entity = new EntityCalendarDay();
            // Load reports whether a row already exists for this user and day, which picks Update
            // or Insert, so disabling the same day twice still leaves one row.
            bool isExisting = entity.Load(userId, date);

            entity.UserId = userId;
            entity.Day = date;
            entity.Disabled = true;
            entity.Modified = DateTime.Now;

            if (isExisting)
                entity.Update();
            else
                entity.Insert();
        }

        public void CalendarDayEnable(int year, int month, int day)
        {
            int date = DateInDays.ToDays(new DateTime(year, month, day));
            EntityCalendarDay entity = new EntityCalendarDay();
            bool isExisting = entity.Load(userId, date);

            // Enabling clears the flag and keeps the row; a day with no row, or one that is
            // already enabled, causes no write.
            if (isExisting && entity.Disabled)
            {
                entity.Disabled = false;
                entity.Modified = DateTime.Now;
                entity.Update();
            }
        }

        public void DeleteOldCalendarDays()
        {
            IDatabaseProvider dbProvider = Database.GetProvider();

            dbProvider.PrepareQuery("DELETE FROM CalendarDays WHERE UserId = $UserId AND Day < $Day");
            dbProvider.AddParam("UserId", userId, DbType.Int32);
            // The cutoff is today minus 31 days, so if today is day 20000, rows with Day below
            // 19969 are deleted and day 19969 is kept.
            dbProvider.AddParam("Day", DateInDays.Today - 31, DbType.Int32);
            dbProvider.ExecuteNonQuery();
            dbProvider.Close();
        }

        public List<JCalendarPlanDay> GetRepetitionsCalendarPlan(int year, int month)
        {
            List<JCalendarPlanDay> list = new List<JCalendarPlanDay>();
            // A new scheduler is built on every call, so results from an earlier month cannot leak
            // into this one.
            CourseRepetitionsScheduler scheduler = new CourseRepetitionsScheduler(ctrl);

            scheduler.ScheduleRepetitions(userId, year, month);

            // There is one entry for each day key the scheduler produced; a month that ends before
            // today produces none, so the list is empty.
            foreach (KeyValuePair<int, int> kv in scheduler.Repetitions)
            {
                JCalendarPlanDay calDay = new JCalendarPlanDay();
                DateTime date = DateInDays.FromDays(kv.Key);

                calDay.date = date.ToString("dd-MM-yyyy");
                // The scheduler only loads disabled days from today onward, so only those days can
                // be flagged here.
                calDay.disabled = scheduler.RepetitionDisabledDays.Contains(kv.Key);
                calDay.repetitions = kv.Value;
                list.Add(calDay);
            }

            return list;
        }
    }

    public class KnowledgeBaseCourseCalendarController : CourseCalendarController
    {
        public KnowledgeBaseCourseCalendarController(MainController ctrl) : base(ctrl)
        { }

        public override void SwitchUser(int userId)
        {
            base.SwitchUser(userId);
        }
    }

    public class PrivateCourseCalendarController : CourseCalendarController
    {
        public PrivateCourseCalendarController(MainController ctrl) : base(ctrl)
        { }

        public override void SwitchUser(int userId)
        {
            base.SwitchUser(userId);            
        }
    }
}
