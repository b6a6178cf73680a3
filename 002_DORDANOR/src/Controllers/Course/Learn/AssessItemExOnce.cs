/*
 * Assessor for exercises done only once. Learning a new page records it as learned, queues a drill
 * unless the grade is KNOW, and updates the course counters. Drill mode only advances an existing
 * drill, and repetition mode is rejected. No repetition row is ever written, so all three result
 * intervals stay zero.
 */
using System;
using DORDANOR.Utils;
using DORDANOR.Utils.Converters;
using DORDANOR.data;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;

namespace DORDANOR.Controllers.Course.Learn
{
    public class AssessItemExOnce : AssessItem
    {
        EntityDrill eDrill;
        EntityLearnedPage eLearnedPage;


        public AssessItemExOnce(MainController ctrl, AssessContext ctx)
            : base(ctrl, ctx)
        {
            eDrill = new EntityDrill();
            eLearnedPage = new EntityLearnedPage();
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

            // Update Drills table
            if (ctx.Grade != ASSESS_GRADE.KNOW)
            {
                // Only grades other than KNOW reach here, and each inserts a fresh drill dated
                // today and not yet done.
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
            // With DontMark set the page still counts as done today, but LastPageNum keeps its
            // previous value.
            if (!ctx.DontMark)
                learnedCourse.LastPageNum = eLearnedPage.PageNumber;
            learnedCourse.LearnedCourseModified = DateTime.Now;
            learnedCourse.Update();

            // Prepare return values
            result.NewInterval = 0;
            result.OldInterval = 0;
            result.OldLastRepetition = 0;
        }

        protected override void AssessRepetition()
        {
            // Throwing here makes Assess roll back and rethrow.
            throw new NotSupportedException();
        }

        protected override void AssessDrill()
        {
            // Update Drills table
            eDrill.Load(ctx.UserId, ctx.CourseId, ctx.PageNum);
            // A finished drill is left as is; otherwise Counter grows by one per attempt and Done
            // turns true on the first KNOW grade.
            if (!eDrill.Done)
            {
                eDrill.Counter++;
                eDrill.Done = ctx.Grade == ASSESS_GRADE.KNOW;
                eDrill.Modified = DateTime.Now;
                eDrill.Update();
            }

            // Prepare return values
            result.NewInterval = 0;
            result.OldInterval = 0;
            result.OldLastRepetition = 0;
        }
    }
}
