/*
 * Walks every learned-page-configuration record in the package and merges each one into the local
 * table, keyed by user, course and page number. A record whose offset-shifted modified time is
 * newer than the local one overwrites the exercise configuration, removed flag and time. It then
 * updates the existing row or inserts a new one. Removal travels as a flag, not a delete, so a
 * removal seen in the package reaches existing local rows as a flagged record.
 */
using DORDANOR.Model.Core;
using DORDANOR.Model.Databases.Entities;
using System;
using System.Collections.Generic;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /// <summary>
    /// Synchronize learned pages configuration data from corresponding table in course package.
    /// </summary>
    internal class LearnedPagesConfigurationTableSynchronizer : ITableSynchronizer
    {
        /// <summary>
        /// Target course learning data synchronization.
        /// </summary>
        /// <param name="lc">Current learned course info.</param>
        /// <param name="remoteXmlPath">Package data Xml path.</param>
        /// <param name="offset">Offset of modified date/time of downloaded course time.</param>
        public void Synchronize(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            if (lc == null) { return; }
            XmlTagCourseParser parser = new XmlTagCourseParser(remoteXmlPath, lc.Guid);

            IEnumerable<XmlTagLearnedPageConfiguration> xLearnedPagesConfigurations = parser.GetEnumerator<XmlTagLearnedPageConfiguration>();

            foreach (XmlTagLearnedPageConfiguration xLearnedPagesConfiguration in xLearnedPagesConfigurations)
            {
                EntityLearnedPageConfiguration learnedPageConfiguration = new EntityLearnedPageConfiguration();
                bool contain = learnedPageConfiguration.Load(lc.UserId, lc.CourseId, xLearnedPagesConfiguration.PageNumber);

                // A removed entry with no local row is skipped, so flagged removals are never
                // inserted for pages that have no local configuration.
                if (!contain && xLearnedPagesConfiguration.Removed)
                {
                    continue;
                }

                xLearnedPagesConfiguration.Modified = xLearnedPagesConfiguration.Modified.Add(offset);

                if (xLearnedPagesConfiguration.Modified > learnedPageConfiguration.Modified)
                {
                    learnedPageConfiguration.ExerciseConfiguration = xLearnedPagesConfiguration.ExerciseConfiguration;
                    learnedPageConfiguration.Removed = xLearnedPagesConfiguration.Removed;
                    learnedPageConfiguration.Modified = xLearnedPagesConfiguration.Modified;

                    // Key fields are assigned only before Insert; Update relies on the row that
                    // Load matched.
                    if (contain)
                    {
                        learnedPageConfiguration.Update();
                    }
                    else
                    {
                        learnedPageConfiguration.UserId = lc.UserId;
                        learnedPageConfiguration.CourseId = lc.CourseId;
                        learnedPageConfiguration.PageNumber = xLearnedPagesConfiguration.PageNumber;
                        learnedPageConfiguration.Insert();
                    }
                }
            } // foreach (XmlTagLearnedPageConfiguration)
        }
    }
}
