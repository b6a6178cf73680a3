/*
 * Assessor for repeatable exercises, the only page type that keeps a Repetitions row and goes
 * through the interval engine. New material inserts the learned page, a first repetition and, on a
 * grade other than KNOW, a drill. A repetition reschedules the row, extends its interval history
 * and opens or advances a drill, and drill mode only advances an existing drill. The new material
 * and repetition paths bump OptRecRev because computeNewInterval has changed the course's
 * optimization record.
 */
using System;
using System.Linq;
using DORDANOR.Utils;
using DORDANOR.Utils.Converters;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.data;

namespace DORDANOR.Controllers.Course.Learn
{
    public class AssessItemExRepeatable : AssessItem
    {
        EntityLearnedPage eLearnedPage;
        EntityRepetition eRepetition;
        EntityDrill eDrill;

        /// <summary>
        /// Set by AssessRepetition when the row was due exactly today; the statistics controller
        /// reads it to tell on-time from overdue repetitions.
        /// </summary>
        bool isTodayRepetition;

        public bool IsTodayRepetition { get { return isTodayRepetition; } }


        public AssessItemExRepeatable(MainController ctrl, AssessContext ctx)
            : base(ctrl, ctx)
        {
            eLearnedPage = new EntityLearnedPage();
            eRepetition = new EntityRepetition();
            eDrill = new EntityDrill();
            isTodayRepetition = false;
        }


        protected override void AssessNewMaterial()
        {
            // Update LearnedPages table
            eLearnedPage.UserId = ctx.UserId;
            eLearnedPage.CourseId = ctx.CourseId;
            eLearnedPage.PageNumber = ctx.PageNum;
            eLearnedPage.Date = today;
            eLearnedPage.Modified = DateTime.Now;
            eLearnedPage.Insert();

            // Update Repetitions table
            eRepetition.UserId = ctx.UserId;
            eRepetition.CourseId = ctx.CourseId;
            eRepetition.PageNumber = ctx.PageNum;
            eRepetition.Dismissed = ctx.Dismiss;
            eRepetition.Modified = DateTime.Now;
            // Runs on a freshly created entity, so the engine starts from the entity's initial
            // values. It must precede Insert so that the inserted row already carries the interval
            // and NextRepetition.
            computeNewInterval(eRepetition);
            eRepetition.Insert();

            // Update Drills table
            if (ctx.Grade != ASSESS_GRADE.KNOW)
            {
                eDrill.UserId = ctx.UserId;
                eDrill.CourseId = ctx.CourseId;
                eDrill.PageNumber = ctx.PageNum;
                eDrill.Date = today;
                eDrill.Done = false;
                eDrill.Modified = DateTime.Now;
                eDrill.Insert();
            }

            // Update LearnedCourses
            learnedCourse.TodayDone++;
            learnedCourse.OptRecRev++;
            if (!ctx.DontMark)
                learnedCourse.LastPageNum = eRepetition.PageNumber;
            learnedCourse.LearnedCourseModified = DateTime.Now;
            learnedCourse.Update();

            // Prepare return values
            result.OldInterval = 0;
            result.NewInterval = eRepetition.Interval;
            result.OldLastRepetition = 0;
        }

        protected override void AssessRepetition()
        {
            // Update Repetitions table
            eRepetition.Load(ctx.UserId, ctx.CourseId, ctx.PageNum);
            eRepetition.Dismissed = ctx.Dismiss;
            // Read before computeNewInterval overwrites NextRepetition: a row due on day 100 and
            // assessed on day 100 is on time, while one due on day 97 is not.
            isTodayRepetition = eRepetition.NextRepetition == today;
            int oldInterval = eRepetition.Interval;
            int oldLastRepetition = eRepetition.LastRepetition;
            computeNewInterval(eRepetition);

            // The interval being replaced is appended: history "3,7" with old interval 15 becomes
            // "3,7,15", and an empty history gives ",15", which the trim turns into "15".
            string newIntervalHistory = string.Format("{0},{1}", eRepetition.IntervalHistory, oldInterval);
            newIntervalHistory = newIntervalHistory.TrimStart(',');
            // The oldest entries are dropped until the text is at most 60 characters or only one
            // entry is left.
            while (newIntervalHistory.Length > 60 && newIntervalHistory.Contains(','))
                newIntervalHistory = newIntervalHistory.Substring(newIntervalHistory.IndexOf(',') + 1);
            eRepetition.IntervalHistory = newIntervalHistory;

            eRepetition.Modified = DateTime.Now;
            eRepetition.Update();

            // Update Drills table
            if (eDrill.Load(ctx.UserId, ctx.CourseId, ctx.PageNum))
            {
                // Repetion was failed before
                if (!eDrill.Done)
                {
                    eDrill.Counter++;
                    eDrill.Done = ctx.Grade == ASSESS_GRADE.KNOW;
                    eDrill.Modified = DateTime.Now;
                    eDrill.Update();
                }
            }
            else
            {
                // Repetition was successfull before
                if (ctx.Grade != ASSESS_GRADE.KNOW)
                {
                    // With no drill yet, a failed grade opens a new one dated today.
                    eDrill.UserId = ctx.UserId;
                    eDrill.CourseId = ctx.CourseId;
                    eDrill.PageNumber = ctx.PageNum;
                    eDrill.Date = today;
                    eDrill.Done = false;
                    eDrill.Modified = DateTime.Now;
                    eDrill.Insert();
                }
            }

            // Update LearnedCourses
            learnedCourse.OptRecRev++;
            learnedCourse.LearnedCourseModified = DateTime.Now;
            learnedCourse.Update();

            // Prepare return values
            result.OldInterval = oldInterval;
            result.OldLastRepetition = oldLastRepetition;
            result.NewInterval = eRepetition.Interval;
        }

        protected override void AssessDrill()
        {
            // Update Drills table
            eDrill.Load(ctx.UserId, ctx.CourseId, ctx.PageNum);
            if (!eDrill.Done)
            {
                eDrill.Counter++;
                eDrill.Done = ctx.Grade == ASSESS_GRADE.KNOW;
                eDrill.Modified = DateTime.Now;
                eDrill.Update();
            }

            // Prepare return values
            result.OldInterval = 0;
            result.NewInterval = 0;
            result.OldLastRepetition = 0;
        }
    }
}
