/*
 * Merges the package's page records into the local page table for the course, matching on course
 * id and page number. When a record's offset-shifted modified time is later than the local one,
 * every page attribute below, including the lock owner and disabled flag, is overwritten. The row
 * is then updated or newly inserted.
 */
using DORDANOR.Model.Databases.Entities;
using System;
using System.Collections.Generic;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /// <summary>
    /// Synchronize pages data from corresponding table in course package.
    /// </summary>
    internal class PagesTableSynchronizer : ITableSynchronizer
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

            IEnumerable<XmlTagPage> xPages = parser.GetEnumerator<XmlTagPage>();

            foreach (XmlTagPage xPage in xPages)
            {
                EntityPage page = new EntityPage();
                bool contain = page.Load(lc.CourseId, xPage.Number);

                xPage.Modified = xPage.Modified.Add(offset);

                if (xPage.Modified > page.Modified)
                {
                    page.Type = xPage.Type;
                    // The package field PageName maps to the entity's Name; the other properties
                    // keep the same names on both sides.
                    page.Name = xPage.PageName;
                    page.ContentType = xPage.ContentType;
                    page.Keywords = xPage.Keywords;
                    page.Level = xPage.Level;
                    page.LockedBy = xPage.LockedBy;
                    page.Tag = xPage.Tag;
                    page.Disabled = xPage.Disabled;
                    page.Modified = xPage.Modified;

                    if (contain)
                    {
                        page.Update();
                    }
                    else
                    {
                        // Course id and number are set here only for new rows.
                        page.CourseId = lc.CourseId;
                        page.Number = xPage.Number;
                        page.Insert();
                    }
                }
            }
        }
    }
}
