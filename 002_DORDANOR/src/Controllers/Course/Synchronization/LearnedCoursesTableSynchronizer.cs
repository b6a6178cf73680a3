/*
 * Merges the package's single learned-course record into an existing local learned-course row. It
 * acts only when the package copy, after its modified time is shifted by offset, is newer than the
 * local one. No row is inserted here: a missing XML record or a failed local load ends the call.
 * Fields are copied selectively, with fallbacks for the tree number and guards on page, unit and
 * optimization-record values.
 */
using DORDANOR.Model.Core;
using DORDANOR.Model.Databases.Entities;
using System;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /**
     * @brief Synchronize learned courses data from corresponding table in course package.
     */
    internal class LearnedCoursesTableSynchronizer : ITableSynchronizer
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

            XmlTagLearnedCourse xLearnedCourse = parser.GetFirst<XmlTagLearnedCourse>();

            if (xLearnedCourse == null) { return; }

            EntityLearnedCourse learnedCourse = new EntityLearnedCourse();

            if (!learnedCourse.Load(lc.UserId, lc.CourseId)) { return; }             

            // The shifted time is also what gets stored below, so later runs compare values in the
            // same time frame.
            xLearnedCourse.Modified = xLearnedCourse.Modified.Add(offset);

            if (xLearnedCourse.Modified > learnedCourse.Modified)
            {
                learnedCourse.Modified = xLearnedCourse.Modified;

                // BASE courses always get tree 0. Other types take the package tree number when it
                // is positive and fall back to 1, so a zero or negative value is never stored for
                // them.
                if (lc.Type == DORDANOR.data.course.COURSE_TYPE.BASE)
                {
                    learnedCourse.TreeNumber = 0;
                }
                else
                {
                    if (xLearnedCourse.TreeNumber > 0)
                    {
                        learnedCourse.TreeNumber = xLearnedCourse.TreeNumber;
                    }
                    else
                    {
                        learnedCourse.TreeNumber = 1;
                    }
                }

                // Zero or negative page and unit numbers from the package leave the local values
                // in place instead of clearing them.
                if (xLearnedCourse.LastPageNum > 0)
                {
                    learnedCourse.LastPageNum = xLearnedCourse.LastPageNum;
                }

                if(xLearnedCourse.SelectedUnitNum > 0)
                {
                    learnedCourse.SelectedUnitNum = xLearnedCourse.SelectedUnitNum;
                }

                // The optimization record is replaced only for a strictly higher revision with a
                // non-null payload. The revision is stored afterwards, so a repeat sync with
                // revision 5 against a stored 5 skips the conversion.
                if (xLearnedCourse.Revision > learnedCourse.OptRecRev && xLearnedCourse.OptRec != null)
                {
                    learnedCourse.OptRec = OptimizationRecord.ToBytes(xLearnedCourse.OptRec);
                    learnedCourse.OptRecRev = xLearnedCourse.Revision;
                }

                learnedCourse.Update();
            }
        }
    }
}
