using DORDANOR.Model.Databases.Entities;
using System;
using System.Collections.Generic;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /// <summary>
    /// Synchronize learned pages data from corresponding table in course package.
    /// </summary>
    internal class LearnedPagesTableSynchronizer : ITableSynchronizer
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

            IEnumerable<XmlTagLearnedPage> xLearnedPages = parser.GetEnumerator<XmlTagLearnedPage>();

            foreach (XmlTagLearnedPage xLearnedPage in xLearnedPages)
            {
                EntityLearnedPage learnedPage = new EntityLearnedPage();
                // Rows are keyed by user, course and page number, so each page has one record per
                // learner.
                bool contain = learnedPage.Load(lc.UserId, lc.CourseId, xLearnedPage.PageNumber);

                // The offset shifts the remote time onto the local clock before the newest-change
                // comparison.
                xLearnedPage.Modified = xLearnedPage.Modified.Add(offset);

                // Only a strictly newer remote change overwrites the local date.
                if (xLearnedPage.Modified > learnedPage.Modified)
                {
                    learnedPage.Date = xLearnedPage.Date;
                    learnedPage.Modified = xLearnedPage.Modified;

                    if (contain)
                    {
                        learnedPage.Update();
                    }
                    else
                    {
                        learnedPage.UserId = lc.UserId;
                        learnedPage.CourseId = lc.CourseId;
                        learnedPage.PageNumber = xLearnedPage.PageNumber;
                        learnedPage.Insert();
                    }
                }
            }
        }
    }
}
