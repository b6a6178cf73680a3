/*
 * Reads and writes learned-course configuration rows, which hold pages per day and repetitions per
 * day for each user and course. Reading a single course creates and stores a missing row, with 30
 * pages and the user's current highest repetitions limit as defaults. Pages are set one course at
 * a time. The repetitions limit is written to every learned course in one transaction. The highest
 * stored limit, read by getMaxRepetitionsPerDay, also serves as the aggregate value returned for
 * the user.
 */
using DORDANOR.data;
using DORDANOR.data.course;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;
using System;
using System.Data;

namespace DORDANOR.Controllers.Course
{
    public class LearnedCourseConfigurationController: Controller
    {
        public LearnedCourseConfigurationController(MainController ctrl) : base(ctrl)
        { }

        public override void SwitchUser(int userId)
        {
            this.userId = userId;
        }

        /// <summary>
        /// The highest repetitions limit over the user's stored configurations, 0 when there is none.
        /// </summary>
        private static int getMaxRepetitionsPerDay(int userId)
        {
            IDatabaseProvider provider = Database.GetProvider();
            provider.PrepareQuery(
                @"SELECT IFNULL(MAX(RepetitionsPerDay), 0) FROM LearnedCoursesConfiguration WHERE UserId = $UserId");
            provider.AddParam("UserId", userId, DbType.Int32);
            return provider.ExecuteInt();
        }

        public JLearnedCourseConfiguration GetApiUsersLearnedCoursesConfiguration(int userId)
        {
            // The userId parameter is ignored; the result uses this controller's current user,
            // course 0, and the highest limit over that user's stored configurations.
            int maxRepetitions = getMaxRepetitionsPerDay(this.userId);

            // pagesPerDay is always reported as 30 here, whatever the stored rows contain.
            JLearnedCourseConfiguration conf = new JLearnedCourseConfiguration()
            {
                userId = this.userId,
                courseId = 0,
                pagesPerDay = 30,
                repetitionsPerDay = maxRepetitions
            };

            return conf;
        }

        public JLearnedCourseConfiguration GetApiUsersLearnedCourseConfiguration(int userId, int courseId)
        {
            // A non-positive user id returns null before any database access; courseId is not
            // checked.
            if (userId <= 0)
                return null;

            EntityLearnedCourseConfiguration entity = new EntityLearnedCourseConfiguration();

            // A missing configuration is created and stored on read, defaulting to 30 pages and
            // the user's current highest repetitions limit.
            if (!entity.Load(userId, courseId))
            {
                int maxRepetitions = getMaxRepetitionsPerDay(userId);

                entity.UserId = userId;
                entity.CourseId = courseId;
                entity.PagesPerDay = 30;
                entity.RepetitionsPerDay = maxRepetitions;
                entity.Modified = DateTime.Now;
                // A read can therefore write. The default limit is fixed to the highest value at
                // the time of the first read, and later reads load the stored row.
                entity.Insert();
            }

            JLearnedCourseConfiguration jconf = new JLearnedCourseConfiguration()
            {
                userId = entity.UserId,
                courseId = entity.CourseId,
                pagesPerDay = entity.PagesPerDay,
                repetitionsPerDay = entity.RepetitionsPerDay
            };

            return jconf;
        }

        public void PostApiUsersLearnedCoursesConfigurationPages(JLearnedCourseConfigurationPages c)
        {
            // Only a positive courseId is accepted, and the row is keyed by the request's userId
            // rather than by this controller's current user.
            if (c == null || c.courseId <= 0)
                return;

            EntityLearnedCourseConfiguration entity = new EntityLearnedCourseConfiguration();
            bool isExisting = entity.Load(c.userId, c.courseId);

            entity.UserId = c.userId;
            entity.CourseId = c.courseId;
            // Negative values are clamped to 0, so -5 becomes 0. RepetitionsPerDay is not assigned
            // here, even when the row is new.
            entity.PagesPerDay = Math.Max(0, c.pagesPerDay);
            entity.Modified = DateTime.Now;

            if (isExisting)
                entity.Update();
            else
                entity.Insert();
        }

        /// <summary>
        /// The same c.repetitionsPerDay is written to every row in LcCollection. The request's
        /// userId and courseId are not used, and the value is stored without clamping.
        /// </summary>
        public void PutApiUsersLearnedCoursesConfigurationRepetitions(JLearnedCourseConfiguration c)
        {
            if (c == null)
                return;

            IDatabaseProvider provider = Database.GetProvider();

            try
            {
                provider.BeginTransaction();

                foreach (LearnedCourse row in ctrl.Course.LearnedCourses.LcCollection)
                {
                    EntityLearnedCourseConfiguration entity = new EntityLearnedCourseConfiguration();
                    bool isExisting = entity.Load(row.UserId, row.CourseId);

                    if (!isExisting)
                    {
                        entity.UserId = row.UserId;
                        entity.CourseId = row.CourseId;
                        // New rows get the same 30 pages default as the read path.
                        entity.PagesPerDay = 30;
                    }

                    entity.RepetitionsPerDay = c.repetitionsPerDay;
                    entity.Modified = DateTime.Now;

                    if (isExisting)
                        entity.Update();
                    else
                        entity.Insert();
                }

                provider.CommitTransaction();                
            }
            catch
            {
                // Any exception rolls back and is rethrown, and the finally block closes the
                // provider in every case.
                provider.RollbackTransaction();
                throw;
            }
            finally
            {
                provider.Close();
            }
        }
    }
}
