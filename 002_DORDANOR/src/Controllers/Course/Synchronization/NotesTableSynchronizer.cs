using DORDANOR.Model.Databases.Entities;
using System;
using System.Collections.Generic;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /// <summary>
    /// Synchronize notes data from corresponding table in course package.
    /// </summary>
    internal class NotesTableSynchronizer : ITableSynchronizer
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

            IEnumerable<XmlTagNote> xNotes = parser.GetEnumerator<XmlTagNote>();

            foreach (XmlTagNote xNote in xNotes)
            {
                EntityNote note = new EntityNote();
                // Each page holds one note per learner and course.
                bool contain = note.Load(lc.UserId, lc.CourseId, xNote.PageNumber);

                // A note deleted remotely that is missing locally is not recreated.
                if (!contain && xNote.Removed)
                {
                    continue;
                }

                xNote.Modified = xNote.Modified.Add(offset);

                if (xNote.Modified > note.Modified)
                {
                    note.Content = xNote.Content;
                    // Removal is stored as a flag; the row is purged later by
                    // RemoveSynchronizedNotesData.
                    note.Removed = xNote.Removed;
                    note.Modified = xNote.Modified;

                    if (contain)
                    {
                        note.Update();
                    }
                    else
                    {
                        note.UserId = lc.UserId;
                        note.CourseId = lc.CourseId;
                        note.PageNumber = xNote.PageNumber;
                        note.Insert();
                    }
                }
            }
        }
    }
}
