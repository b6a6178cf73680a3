/*
 * Assessor for presentation pages, which are only read. Learning one records the page as learned
 * and advances the course's daily count and last page, with no repetition, drill or interval.
 */
using System;
using DORDANOR.Utils;
using DORDANOR.Utils.Converters;

using DORDANOR.data;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;

namespace DORDANOR.Controllers.Course.Learn
{
    public class AssessItemPresentation : AssessItem
    {
        private EntityLearnedPage eLearnedPage;

        
        public AssessItemPresentation(MainController ctrl, AssessContext ctx)
            : base(ctrl, ctx)
        {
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

            // Update LearnedCourses
            learnedCourse.TodayDone++;
            // DontMark leaves LastPageNum as it was, though TodayDone still grows.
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
            // Presentations are never repeated or drilled, so both modes throw and Assess rolls
            // the transaction back before rethrowing.
            throw new NotSupportedException();
        }

        protected override void AssessDrill()
        {
            throw new NotSupportedException();
        }
    }
}
