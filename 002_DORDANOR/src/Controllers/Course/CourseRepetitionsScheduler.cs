/*
 * Computes how many repetitions fall on each day of a requested month, counting only days from
 * today onward. ScheduleRepetitions clears earlier results, then loads in order: the user's
 * per-day limit, the disabled days, and one CourseRepetitionsPlan per learned course. It then
 * spreads each plan over the days, pushing anything over the limit, or anything that falls on a
 * disabled day, forward to the next day. The totals are summed into a dictionary keyed by day
 * number, which callers read through the properties after the call.
 */
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Model.Databases;
using DORDANOR.Utils.Converters;
using DORDANOR.data.course;
using System.Collections.Generic;
using System.Data;

namespace DORDANOR.Controllers.Course
{
    internal class CourseRepetitionsScheduler
    {
        /// <summary>
        /// This is the highest RepetitionsPerDay in the user's configurations, and a value of 0 or
        /// below means there is no limit. It is applied to each plan on its own, so the summed
        /// total for a day can go above it.
        /// </summary>
        private int repetitionsLimit;
        private List<CourseRepetitionsPlan> repetitionPlans;
        private List<int> repetitionDisabledDays;
        /// <summary>
        /// Maps a day number to the repetition count summed over all plans, for days from the later
        /// of today and the month's first day up to the month's last day.
        /// </summary>
        private Dictionary<int, int> repetitions;
        private MainController ctrl;

        public List<int> RepetitionDisabledDays { get { return repetitionDisabledDays; } }
        public Dictionary<int, int> Repetitions { get { return repetitions; } }

        public CourseRepetitionsScheduler(MainController ctrl)
        {
            this.ctrl = ctrl;

            repetitionPlans = new List<CourseRepetitionsPlan>();
            repetitionDisabledDays = new List<int>();
            repetitions = new Dictionary<int, int>();

            clear();
        }

        public void ScheduleRepetitions(int userId, int year, int month)
        {
            clear();

            int today = DateInDays.Today;
            int dateFrom = DateInDays.ToDays(new System.DateTime(year, month, 1));
            // dateTo is the first day of the next month: for a 30-day month starting at day 100,
            // dateTo is 130, so the month covers days 100 to 129.
            int dateTo = dateFrom + System.DateTime.DaysInMonth(year, month);

            // Only months ending before dateTo is reached by today exit here with empty results;
            // when today equals dateTo the later loops still run but add nothing.
            if (today > dateTo)
                return;

            // The limit has to be loaded first, because loadRepetitionsDistribution reads it to
            // decide isLimited, and the disabled days must exist before scheduleRepetitions runs.
            loadRepetitionsLimit(userId);
            loadCalendarDisabledDays(userId);
            loadRepetitionsDistribution(userId, today, dateTo);
            scheduleRepetitions(today, dateFrom, dateTo);
        }

        private void loadRepetitionsDistribution(int userId, int today, int dateTo)
        {
            bool isLimited = repetitionsLimit > 0;

            // Each plan is loaded with its row's own UserId. A course that is not active still
            // adds a plan, built without Load.
            foreach (LearnedCourse row in ctrl.Course.LearnedCourses.LcCollection)
            {
                CourseRepetitionsPlan plan = new CourseRepetitionsPlan();

                if (row.Status == COURSE_STATUS.ACTIVE)
                    plan.Load(row.UserId, row.CourseId, today, dateTo, isLimited);

                repetitionPlans.Add(plan);
            }
        }

        private void loadCalendarDisabledDays(int userId)
        {
            IDatabaseProvider dbProvider = Database.GetProvider();

            dbProvider.PrepareQuery(
                "SELECT Day FROM CalendarDays WHERE UserId = $UserId" +
                "   AND Day >= $Day" +
                "   AND Disabled");
            dbProvider.AddParam("UserId", userId, DbType.Int32);
            // Disabled days before today are not loaded, so past days are never treated as
            // disabled.
            dbProvider.AddParam("Day", DateInDays.Today, DbType.Int32);

            using (IDataReader reader = dbProvider.ExecuteReader())
            {
                while (reader.Read())
                    repetitionDisabledDays.Add(reader.GetInt32(0));
            }
        }

        private void loadRepetitionsLimit(int userId)
        {
            IDatabaseProvider dbProvider = Database.GetProvider();

            dbProvider.PrepareQuery(
                @"SELECT MAX(RepetitionsPerDay) FROM LearnedCoursesConfiguration WHERE UserId = $UserId");
            dbProvider.AddParam("UserId", userId, DbType.Int32);

            repetitionsLimit = dbProvider.ExecuteInt();
        }

        private void scheduleRepetitions(int today, int firstDay, int lastDay)
        {
            bool isLimited = repetitionsLimit > 0;
            // The array runs from today to dateTo, and its last slot only catches repetitions
            // carried over from the month's last day; that slot is never added to the totals.
            int days = lastDay - today + 1; // today + one additional day to know tomorrow's repetitions

            foreach (CourseRepetitionsPlan plan in repetitionPlans)
            {
                // number of repetitions for each day
                int[] planReviews = new int[days];

                // initialize with zeros
                for (int i = 0; i < planReviews.Length; i++)
                    planReviews[i] = 0;

                // add old reviews (from the past)
                planReviews[0] = plan.OldRepetitions;

                // plan repetitions
                for (int day = 0; day < planReviews.Length - 1; day++)
                {
                    int date = today + day;

                    // Today's slot already holds the plan's old, overdue repetitions, and this
                    // adds what the plan schedules for the date.
                    planReviews[day] += plan.Repetitions.ContainsKey(date) ? plan.Repetitions[date] : 0;

                    bool isDisabled = repetitionDisabledDays.Contains(date);

                    if (isDisabled || isLimited)
                    {
                        // With a limit of 10 and 14 due, 10 stay and 4 move to the next day; on a
                        // disabled day with 6 due, 0 stay and all 6 move.
                        int excess = isDisabled ? planReviews[day] : planReviews[day] - repetitionsLimit;

                        if (excess > 0)
                        {
                            planReviews[day] = isDisabled ? 0 : repetitionsLimit;
                            planReviews[day + 1] = excess;
                        }
                    }

                    // On today, the repetitions already done are taken out of the limit. With a
                    // limit of 10, 4 done and 12 due, the limit step leaves 10 and moves 2.
                    // possibleDone is then 10, today becomes min(10, 6) = 6, and the remaining 4
                    // are added to tomorrow, giving 6 carried over.
                    if (date == today && repetitionsLimit > 0 && plan.TodayRepetitionsDone > 0)
                    {
                        int possibleDone = System.Math.Min(planReviews[day], repetitionsLimit);

                        if (possibleDone > 0)
                        {
                            planReviews[day] = System.Math.Min(possibleDone, System.Math.Max(0, repetitionsLimit - plan.TodayRepetitionsDone));
                            planReviews[day + 1] += System.Math.Max(0, possibleDone - planReviews[day]);
                        }
                    }
                }

                // add to total
                for (int day = firstDay > today ? firstDay - today : 0; day < planReviews.Length - 1; day++)
                {
                    // The totals loop starts at the month's first day when that lies in the
                    // future, otherwise at today. For example, with today 90 and firstDay 100 it
                    // starts at index 10; with today 105 it starts at index 0.
                    int date = today + day;
                    if (repetitions.ContainsKey(date))
                        repetitions[date] += planReviews[day];
                    else
                        repetitions[date] = planReviews[day];
                }
            }
        }

        /// <summary>
        /// Resets every field, both in the constructor and at the start of each scheduling run.
        /// </summary>
        private void clear()
        {
            repetitionPlans.Clear();
            repetitionsLimit = 0;
            repetitionDisabledDays.Clear();
            repetitions.Clear();
        }

    }
}
