/*
 * Applies the remote per-course learning configuration to the local row for this user and course:
 * pages and repetitions per day, and exercise settings. This happens only when the remote Modified
 * time, shifted by offset, is later. After a newer remote value is written, the repetitions count
 * is also copied to every configuration row of the user.
 */
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;
using System;
using System.Data;

namespace DORDANOR.Controllers.Course.Synchronization
{
    class LearnedCoursesConfigurationTableSynchronizer : ITableSynchronizer
    {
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
            // Shifts the remote time before the comparison below; the parsed object itself is
            // changed.
            lcc.Modified = lcc.Modified.Add(offset);
            EntityLearnedCourseConfiguration entity = new EntityLearnedCourseConfiguration();
            // The result of Load chooses Update or Insert; a missing row is created with this user
            // and course as its key.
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

                // RepetitionsPerDay is one setting of the user, so it is set on every course row
                // of this user.
                IDatabaseProvider provider = Database.GetProvider();
                // The count goes into the statement text through string.Format, while the user id
                // is bound as the $UserId parameter. This runs only on the newer-remote path, so
                // an older remote value never spreads to the user's other courses.
                provider.PrepareQuery(string.Format("UPDATE LearnedCoursesConfiguration SET RepetitionsPerDay = {0} WHERE UserId = $UserId", lcc.RepetitionsPerDay));
                provider.AddParam("UserId", lc.UserId, DbType.Int32);
                provider.ExecuteNonQuery();
            }
        }
    }
}
