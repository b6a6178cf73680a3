/*
 * Merges remote drill records for a course into the local Drills table, one row per user, course
 * and page number. The remote values are taken whenever their offset-shifted Modified time is
 * later than the local one.
 */
using DORDANOR.Model.Databases.Entities;
using System;
using System.Collections.Generic;

namespace DORDANOR.Controllers.Course.Synchronization
{
    class DrillsTableSynchronizer : ITableSynchronizer
    {
        public void Synchronize(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            if (lc == null)
            {
                return;
            }
            XmlTagCourseParser parser = new XmlTagCourseParser(remoteXmlPath, lc.Guid);
            IEnumerable<XmlTagDrill> drills = parser.GetEnumerator<XmlTagDrill>();
            foreach (XmlTagDrill d in drills)
            {
                EntityDrill ed = new EntityDrill();
                // Unlike calendar days, a drill with no local row is inserted whenever it passes
                // the time comparison.
                bool own = ed.Load(lc.UserId, lc.CourseId, d.PageNumber);
                d.Modified = d.Modified.Add(offset);
                if(d.Modified > ed.Modified)
                {
                    // Date, Counter, Done and Modified are copied; the key columns are set only
                    // when a new row is inserted.
                    ed.Date = d.Date;
                    ed.Counter = d.Counter;
                    ed.Done = d.Done;
                    ed.Modified = d.Modified;
                    if (own)
                    {
                        ed.Update();
                    }
                    else
                    {
                        ed.UserId = lc.UserId;
                        ed.CourseId = lc.CourseId;
                        ed.PageNumber = d.PageNumber;
                        ed.Insert();
                    }
                }
            }
        }
    }
}
