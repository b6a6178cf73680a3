/*
 * Base for per-page assessors. The constructor pins the learned course to the current day. Assess
 * runs the subclass's handler for the mode inside one transaction, and computeNewInterval lets
 * subclasses reschedule a repetition through the SM engine. Subclasses fill the shared result and
 * must save learnedCourse themselves, since the base never calls Update on it.
 */
using System;
using System.Linq;
using DORDANOR.Utils.Converters;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Core;
using DORDANOR.data;
using DORDANOR.data.course.items;


namespace DORDANOR.Controllers.Course.Learn
{
    public abstract class AssessItem
    {
        protected AssessContext ctx;
        protected LearnedCourse learnedCourse;
        protected AssessResult result;
        protected int today;
        protected MainController ctrl;

        public AssessContext Ctx { get { return ctx; } }

        public LearnedCourse LearnedCourse { get { return learnedCourse; } }

        public AssessResult Result { get { return result; } }

        public int Today { get { return today; } }

        public short AlgorithmVersion { get { return 8; } }


        public AssessItem(MainController ctrl, AssessContext ctx)
        {
            this.ctx = ctx;
            this.ctrl = ctrl;

            today = DateInDays.Today;
            learnedCourse = this.ctrl.Course.LearnedCourses.LcCollection.Get(this.ctx.CourseId);

            if (learnedCourse.Today > today)
                learnedCourse.Today = today;  // In case of some error today can't be lower than last day of learning.
            // A new day resets the daily counter: if the course was last learned on day 98 and
            // today is 100, TodayDone becomes 0, while a second assessment on day 100 keeps the
            // count.
            if (today > learnedCourse.Today)
                learnedCourse.TodayDone = 0;
            learnedCourse.Today = today;

            result = new AssessResult();
        }

        /// <summary>
        /// Runs the mode's handler inside one transaction. On any exception the work is rolled back,
        /// logged and the exception is passed on to the caller.
        /// </summary>
        public void Assess()
        {
            IDatabaseProvider db = Database.GetProvider();
            try
            {
                db.BeginTransaction();

                // A mode outside these three runs no handler, yet the empty transaction still
                // commits and result is left as constructed.
                switch (ctx.Mode)
                {
                    case LEARN_MODE.NEW_MATERIAL:
                        AssessNewMaterial();
                        break;
                    case LEARN_MODE.REPETITONS:
                        AssessRepetition();
                        break;
                    case LEARN_MODE.DRILLS:
                        AssessDrill();
                        break;
                }

                db.CommitTransaction();
            }
            catch (Exception ex)
            {
                data.Txt.logException(ex);
                db.RollbackTransaction();
                throw;
            }
            finally
            {
                // Closes the provider on success and on failure alike, after the commit or the
                // rollback.
                db.Close();
            }
        }

        protected abstract void AssessNewMaterial();
        protected abstract void AssessRepetition();
        protected abstract void AssessDrill();


        /// <summary>
        /// Copies the repetition's stored state into an engine item and lets the engine compute the
        /// next interval using the course's optimization record. It then copies the state back and
        /// keeps the updated record bytes on learnedCourse, which is saved only when the caller
        /// updates it.
        /// </summary>
        protected void computeNewInterval(EntityRepetition rep)
        {
            SMEngineLearnItem learnItem = new SMEngineLearnItem();

            learnItem.aFactor = rep.AFactor;
            learnItem.uFactor = rep.UFactor;
            learnItem.estimatedFI = rep.EstimatedFI;
            learnItem.expectedFI = rep.ExpectedFI;
            learnItem.grades = rep.Grades;
            learnItem.firstGrade = rep.FirstGrade;
            learnItem.normalizedGrade = rep.NormalizedGrade;
            learnItem.lapses = rep.Lapses;
            learnItem.repetitions = rep.Repetitions;
            learnItem.lastRepetition = rep.LastRepetition;
            learnItem.repetitionsCategory = rep.RepetitionsCategory;
            learnItem.newInterval = rep.Interval;

            learnItem.today = today;
            learnItem.grade = (byte) ctx.Grade;
            learnItem.requestedFI = learnedCourse.RequestedFI;

            // The stored interval is passed as newInterval, while oldInterval and flags start at
            // zero on every call.
            learnItem.oldInterval = 0;
            learnItem.flags = 0;

            SMEngine sm = new SMEngine();
            sm.Item = learnItem;
            sm.OptRec = OptimizationRecord.FromBytes(learnedCourse.OptRec);
            // The record loaded from bytes is initialised before computing and committed after it,
            // and only then serialised back.
            sm.InitializeOptRec();

            sm.ComputeNewInterval();
            sm.CommitOptRec();

            rep.AFactor = sm.Item.aFactor;
            rep.UFactor = sm.Item.uFactor;
            rep.EstimatedFI = sm.Item.estimatedFI;
            rep.ExpectedFI = sm.Item.expectedFI;
            rep.Grades = sm.Item.grades;
            rep.FirstGrade = sm.Item.firstGrade;
            rep.NormalizedGrade = sm.Item.normalizedGrade;
            rep.Lapses = sm.Item.lapses;
            rep.Repetitions = sm.Item.repetitions;
            rep.LastRepetition = sm.Item.lastRepetition;
            rep.RepetitionsCategory = (short)sm.Item.repetitionsCategory;
            // The interval is at least one day, so a zero from the engine with LastRepetition 100
            // still gives Interval 1 and NextRepetition 101.
            rep.Interval = Math.Max(1, sm.Item.newInterval);
            rep.NextRepetition = rep.LastRepetition + rep.Interval;

            learnedCourse.OptRec = OptimizationRecord.ToBytes(sm.OptRec);
        }
    }
}
