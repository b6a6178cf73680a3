/*
 * Bundles one page assessment: ids, timings, grade, flags and a learning mode that starts as NONE.
 */
using DORDANOR.Model.Core;

namespace DORDANOR.Controllers.Course.Learn
{
    public class AssessContext
    {
        public int UserId;
        public int CourseId;
        public int PageNum;
        public long Time;
        public long TimeToCheck;
        public long TimeToGrade;
        public bool Dismiss;
        public bool DontMark;
        public ASSESS_GRADE Grade;

        /// <summary>
        /// Valid only when user, course and page number are all positive.
        /// </summary>
        public bool IsValid()
        {
            return UserId > 0 && CourseId > 0 && PageNum > 0;
        }

        public LEARN_MODE Mode = LEARN_MODE.NONE;
    }
}
