/*
 * Copies page-content records from the package into the local page-content table, keyed by course
 * and page number only, with no user id. Each record's modified time is shifted by offset. If it
 * is then newer than the local row's time, all question, answer and title fields, including the En
 * variants, overwrite the local ones before an update or insert.
 */
using DORDANOR.Model.Databases.Entities;
using System;
using System.Collections.Generic;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /// <summary>
    /// Synchronize pages content data from corresponding table in course package.
    /// </summary>
    internal class PagesContentTableSynchronizer : ITableSynchronizer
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

            IEnumerable<XmlTagPageContent> xPageContents = parser.GetEnumerator<XmlTagPageContent>();

            foreach (XmlTagPageContent xPageContent in xPageContents)
            {
                EntityPageContent pageContent = new EntityPageContent();
                // Load reports whether a local row exists, and that result decides between Update
                // and Insert further down.
                bool contain = pageContent.Load(lc.CourseId, xPageContent.PageNumber);

                xPageContent.Modified = xPageContent.Modified.Add(offset);

                // Each text field is replaced as a whole, with no per-field merge, so an empty
                // value in the package overwrites local text.
                if (xPageContent.Modified > pageContent.Modified)
                {
                    pageContent.Question = xPageContent.Question;
                    pageContent.QuestionEn = xPageContent.QuestionEn;
                    pageContent.Answer = xPageContent.Answer;
                    pageContent.AnswerEn = xPageContent.AnswerEn;
                    pageContent.ChapterTitle = xPageContent.ChapterTitle;
                    pageContent.QuestionTitle = xPageContent.QuestionTitle;
                    pageContent.QuestionTitleEn = xPageContent.QuestionTitleEn;
                    pageContent.LessonTitle = xPageContent.LessonTitle;
                    pageContent.Modified = xPageContent.Modified;

                    if (contain)
                    {
                        pageContent.Update();
                    }
                    else
                    {
                        pageContent.CourseId = lc.CourseId;
                        pageContent.PageNumber = xPageContent.PageNumber;
                        pageContent.Insert();
                    }
                }
            }
        }
    }
}
