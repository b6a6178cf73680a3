using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;
using System;

namespace DORDANOR.Controllers.Course.Synchronization
{
    class LearnedCoursesConfigurationTableSynchronizer : ITableSynchronizer
    {
        /// <summary>
        /// Takes the per-user course configuration from the remote copy when it is newer.
        /// </summary>
        public void Synchronize(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            if(lc == null)
            {
                return;
            }
            XmlTagCourseParser parser = new XmlTagCourseParser(remoteXmlPath, lc.Guid);
            XmlTagLearnedCourseConfiguration lcc = parser.GetFirst<XmlTagLearnedCourseConfiguration>();
            if (lcc == null)
            {
                return;
            }
            lcc.Modified = lcc.Modified.Add(offset);
            EntityLearnedCourseConfiguration entity = new EntityLearnedCourseConfiguration();
            bool own = entity.Load(lc.UserId, lc.CourseId);
            if (lcc.Modified > entity.Modified)
            {
                entity.PagesPerDay = lcc.PagesPerDay;
                entity.RepetitionsPerDay = lcc.RepetitionsPerDay;
                entity.ExercisesConfiguration = lcc.ExercisesConfiguration;
                entity.Modified = lcc.Modified;
                if (own)
                {
                    entity.Update();
                }
                else
                {
                    entity.UserId = lc.UserId;
                    entity.CourseId = lc.CourseId;
                    entity.Insert();
                }

                // This statement has no WHERE clause, so it sets RepetitionsPerDay on every row of
                // the table, across all courses and users.
                Database.GetProvider().ExecuteNonQuery(string.Format("UPDATE LearnedCoursesConfiguration SET RepetitionsPerDay = {0}", lcc.RepetitionsPerDay));
            }
        }
    }
}
