/*
 * Brings per-user repetition scheduling records from the package into the local repetition table,
 * keyed by user, course and page number. Each record is compared with the local copy after the
 * offset shift. For a newer record, all scheduling values are copied and the package's last grade
 * is pushed into a packed grade history. The next repetition is then recomputed locally from last
 * repetition plus interval before the row is updated or inserted.
 */
using DORDANOR.Model.Databases.Entities;
using System;
using System.Collections.Generic;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /// <summary>
    /// Synchronize repetitions data from corresponding table in course package.
    /// </summary>
    internal class RepetitionsTableSynchronizer : ITableSynchronizer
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

            IEnumerable<XmlTagRepetition> xRepetitions = parser.GetEnumerator<XmlTagRepetition>();

            foreach (XmlTagRepetition xRepetition in xRepetitions)
            {
                EntityRepetition repetition = new EntityRepetition();
                bool contain = repetition.Load(lc.UserId, lc.CourseId, xRepetition.PageNumber);

                xRepetition.Modified = xRepetition.Modified.Add(offset);
                if (xRepetition.Modified > repetition.Modified)
                {
                    repetition.AFactor = xRepetition.AFactor;
                    repetition.EstimatedFI = xRepetition.EstimatedFI;
                    repetition.ExpectedFI = xRepetition.ExpectedFI;
                    repetition.FirstGrade = xRepetition.FirstGrade;
                    repetition.Interval = xRepetition.Interval;
                    repetition.Lapses = xRepetition.Lapses;
                    repetition.LastRepetition = xRepetition.LastRepetition;
                    repetition.NormalizedGrade = xRepetition.NormalizedGrade;
                    repetition.Repetitions = xRepetition.Repetitions;
                    repetition.RepetitionsCategory = xRepetition.RepetitionCategory;
                    repetition.IntervalHistory = xRepetition.IntervalHistory;
                    repetition.UFactor = xRepetition.UFactor;
                    repetition.Dismissed = xRepetition.Dismissed;
                    repetition.Modified = xRepetition.Modified;

                    // Grades is a packed history of 4-bit grades. Shifting by 4 frees the low
                    // nibble, the 0xffff0 mask keeps the four previous grades, and the new last
                    // grade fills the low nibble. Example: 0x12345 becomes 0x123450, then 0x23450,
                    // and with last grade 6 ends as 0x23456, dropping the oldest grade 1.
                    repetition.Grades <<= 4;
                    repetition.Grades &= 0xffff0;
                    repetition.Grades |= ((int)xRepetition.LastGrade) & 0xF;

                    // The next repetition is derived here from the copied values rather than read
                    // from the package.
                    repetition.NextRepetition = repetition.LastRepetition + repetition.Interval;

                    if (contain)
                    {
                        repetition.Update();
                    }
                    else
                    {
                        repetition.UserId = lc.UserId;
                        repetition.CourseId = lc.CourseId;
                        repetition.PageNumber = xRepetition.PageNumber;
                        repetition.Insert();
                    }
                }
            }
        }
    }
}
