/*
 * Mirrors the package's page-interaction records into the local table, keyed by course and page
 * number without a user id. Each record's modified time is first shifted by offset. Only a record
 * newer than the local copy replaces its content and time, updating the row when Load found one
 * and inserting it otherwise.
 */
using DORDANOR.Model.Databases.Entities;
using System;
using System.Collections.Generic;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /**
     * @brief Synchronize pages interactions data from corresponding table in course package.
     */
    internal class PagesInteractionsTableSynchronizer : ITableSynchronizer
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

            IEnumerable<XmlTagPageInteraction> xPageInteractions = parser.GetEnumerator<XmlTagPageInteraction>();

            foreach (XmlTagPageInteraction xPageInteraction in xPageInteractions)
            {
                EntityPageInteractions pageInteraction = new EntityPageInteractions();
                bool contain = pageInteraction.Load(lc.CourseId, xPageInteraction.PageNumber);

                // The shifted time is compared with the local modified time and then stored as it.
                // A later sync of the same package therefore finds the times equal and skips the
                // record.
                xPageInteraction.Modified = xPageInteraction.Modified.Add(offset);

                if (xPageInteraction.Modified > pageInteraction.Modified)
                {
                    pageInteraction.Content = xPageInteraction.Content;
                    pageInteraction.Modified = xPageInteraction.Modified;

                    if (contain)
                    {
                        pageInteraction.Update();
                    }
                    else
                    {
                        pageInteraction.CourseId = lc.CourseId;
                        pageInteraction.PageNumber = xPageInteraction.PageNumber;
                        pageInteraction.Insert();
                    }
                }
            }
        }
    }
}
