/*
 * Merges remote calendar days from a course's synchronization XML into the user's local
 * CalendarDays rows. For each day, the later of the two sides wins once the remote time is shifted
 * by the given offset.
 */
using DORDANOR.Model.Databases.Entities;
using System;
using System.Collections.Generic;

namespace DORDANOR.Controllers.Course.Synchronization
{
    class CalendarDaysTableSynchronizer : ITableSynchronizer
    {
        public void Synchronize(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            if(lc == null)
            {
                return;
            }

            XmlTagCourseParser parser = new XmlTagCourseParser(remoteXmlPath, lc.Guid);
            IEnumerable<XmlTagCalendarDay> cds = parser.GetEnumerator<XmlTagCalendarDay>();
            foreach (XmlTagCalendarDay cd in cds)
            {
                EntityCalendarDay entity = new EntityCalendarDay();
                bool own = entity.Load(lc.UserId, cd.Date);
                // A remote day with no local row is inserted only when it is disabled; enabled
                // remote days only update rows that already exist.
                if (own || cd.Disabled)
                {
                    // Shifts the parsed remote time before comparing, changing the parsed object
                    // itself. For example, 10:00 with an offset of +2h becomes 12:00 and beats a
                    // local 11:30.
                    cd.Modified = cd.Modified.Add(offset);
                    if (cd.Modified > entity.Modified)
                    {
                        entity.Disabled = cd.Disabled;
                        entity.Modified = cd.Modified;
                        // The result of Load decides between updating the existing row and
                        // inserting a new row keyed by user and date.
                        if (own)
                        {
                            entity.Update();
                        }
                        else
                        {
                            entity.UserId = lc.UserId;
                            entity.Day = cd.Date;
                            entity.Insert();
                        }
                    }
                }
            }
        }
    }
}
