/*
 * Writes one repetition-history row for an assessed page, taking its values from a different
 * stored record depending on the page's item type. Add ignores every mode other than new material
 * or repetitions and loads the page. It then hands repeatable exercises, one-time exercises and
 * presentations to separate builders, so other item types and pages that fail to load write
 * nothing. Repeatable exercises combine the user's stored repetition record with the
 * pre-assessment values in assess.Result. The other two read the learned-page record and write
 * zero intervals. Each builder reads its record back from the database and silently writes nothing
 * when that record is absent.
 */
using DORDANOR.Controllers.Course.Synchronization;
using DORDANOR.data;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;
using System;
using course = DORDANOR.data.course;

namespace DORDANOR.Controllers.Course.Learn
{
    public class RepetitionHistoryController : Controller
    {
        public RepetitionHistoryController(MainController ctrl) : base(ctrl)
        {
            // nothing more
        }

        public override void SwitchUser(int userId)
        {
            this.userId = userId;
        }

        public void Add(AssessItem assess)
        {
            // NONE and any other mode return here, so no history is written for them.
            if (assess.Ctx.Mode != LEARN_MODE.NEW_MATERIAL && assess.Ctx.Mode != LEARN_MODE.REPETITONS)
            {
                return;
            }

            var page = new EntityPage();

            // A page that cannot be loaded for this course and page number produces no history.
            if (!page.Load(assess.Ctx.CourseId, assess.Ctx.PageNum))
            {
                return;
            }

            // Item types without a case fall through and write nothing.
            switch (page.Type)
            {
                case course.items.ITEM_TYPE.EXERCISE_ONCE:
                    addRepetitionOnce(assess);
                    break;

                case course.items.ITEM_TYPE.EXERCISE_REPEATIBLE:
                    addRepetitionRepeatable(assess);
                    break;

                case course.items.ITEM_TYPE.PRESENTATION:
                    addPresentation(assess);
                    break;
            }
        }

        private void addRepetitionRepeatable(AssessItem assess)
        {
            var r = new EntityRepetition();

            // The repetition row for this user, course and page must already exist; otherwise
            // nothing is written.
            if (!r.Load(assess.Ctx.UserId, assess.Ctx.CourseId, assess.Ctx.PageNum))
            {
                return;
            }

            new EntityRepetitionHistory
            {
                // LastInterval is the interval before the assessment and NextInterval the one now
                // stored. UsedInterval is the gap between the previous and the current repetition:
                // with OldLastRepetition 100 and LastRepetition 107 it is 7, and it is 0 when
                // OldLastRepetition is 0 or less.
                UserId = r.UserId,
                CourseId = r.CourseId,
                PageNumber = r.PageNumber,
                RepetitionDate = r.Modified.ToString(XmlTag.DATE_TIME_FORMAT),
                RepetitionDay = r.LastRepetition,
                LastInterval = assess.Result.OldInterval,
                UsedInterval = assess.Result.OldLastRepetition > 0 ? r.LastRepetition - assess.Result.OldLastRepetition : 0,
                NextInterval = r.Interval,
                Grade = (byte)assess.Ctx.Grade,
                TimeToCheck = assess.Ctx.TimeToCheck,
                TimeToGrade = assess.Ctx.TimeToGrade,
                FirstLearn = assess.Ctx.Mode == LEARN_MODE.NEW_MATERIAL,
                AlgorithmVersion = assess.AlgorithmVersion,
                Modified = DateTime.Now
            }.Insert();
        }

        private void addRepetitionOnce(AssessItem assess)
        {
            var lp = new EntityLearnedPage();

            // One-time exercises have no repetition record, so the learned-page row supplies date
            // and day, and all three intervals are written as 0.
            if (!lp.Load(assess.Ctx.UserId, assess.Ctx.CourseId, assess.Ctx.PageNum))
            {
                return;
            }

            new EntityRepetitionHistory
            {
                // FirstLearn is true only for new-material mode; grade and timings come straight
                // from the assessment context.
                UserId = lp.UserId,
                CourseId = lp.CourseId,
                PageNumber = lp.PageNumber,
                RepetitionDate = lp.Modified.ToString(XmlTag.DATE_TIME_FORMAT),
                RepetitionDay = lp.Date,
                LastInterval = 0,
                UsedInterval = 0,
                NextInterval = 0,
                Grade = (byte)assess.Ctx.Grade,
                TimeToCheck = assess.Ctx.TimeToCheck,
                TimeToGrade = assess.Ctx.TimeToGrade,
                FirstLearn = assess.Ctx.Mode == LEARN_MODE.NEW_MATERIAL,
                AlgorithmVersion = assess.AlgorithmVersion,
                Modified = DateTime.Now
            }.Insert();
        }

        private void addPresentation(AssessItem assess)
        {
            var lp = new EntityLearnedPage();

            // Presentations are logged like one-time exercises but always with grade 0, whatever
            // grade the context carries.
            if (!lp.Load(assess.Ctx.UserId, assess.Ctx.CourseId, assess.Ctx.PageNum))
            {
                return;
            }

            new EntityRepetitionHistory
            {
                UserId = lp.UserId,
                CourseId = lp.CourseId,
                PageNumber = lp.PageNumber,
                RepetitionDate = lp.Modified.ToString(XmlTag.DATE_TIME_FORMAT),
                RepetitionDay = lp.Date,
                LastInterval = 0,
                UsedInterval = 0,
                NextInterval = 0,
                Grade = 0,
                TimeToCheck = assess.Ctx.TimeToCheck,
                TimeToGrade = assess.Ctx.TimeToGrade,
                FirstLearn = assess.Ctx.Mode == LEARN_MODE.NEW_MATERIAL,
                AlgorithmVersion = assess.AlgorithmVersion,
                Modified = DateTime.Now
            }.Insert();
        }
    }
}
