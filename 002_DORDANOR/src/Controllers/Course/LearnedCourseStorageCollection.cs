/*
 * Keeps LearnedCourseStorage objects keyed by the CourseId of each one's LearnedCourse. Add,
 * remove, lookup and clear are guarded by a per-instance lock. A storage whose course id is
 * already present is ignored on Add, so the first one added stays.
 */
using System.Collections.Generic;

namespace DORDANOR.Controllers.Course
{
    [System.Diagnostics.DebuggerDisplay("Count={dic.Count}")]
    public class LearnedCourseStorageCollection : IEnumerable<LearnedCourseStorage>
    {
        Dictionary<int, LearnedCourseStorage> dic;
        readonly object locker = new object();

        public LearnedCourseStorageCollection()
        {
            this.dic = new Dictionary<int, LearnedCourseStorage>();
        }

        /// <summary>
        /// Null is ignored. The storage's LearnedCourse must be set, because its CourseId is read
        /// to form the key.
        /// </summary>
        public void Add(LearnedCourseStorage lcs)
        {
            if (lcs == null)
            {
                return;
            }
            lock (locker)
            {
                if (!dic.ContainsKey(lcs.LearnedCourse.CourseId))
                {
                    dic.Add(lcs.LearnedCourse.CourseId, lcs);
                }
            }
        }
        public bool Remove(LearnedCourseStorage lcs)
        {
            if (lcs == null)
            {
                return false;
            }
            lock (locker)
            {
                // Removes whatever entry has the same course id, not necessarily this exact
                // object.
                return dic.Remove(lcs.LearnedCourse.CourseId);
            }
        }
        /// <summary>
        /// Returns null when no storage has this course id.
        /// </summary>
        public LearnedCourseStorage Get(int courseId)
        {
            lock (locker)
            {
                return dic.ContainsKey(courseId) ? dic[courseId] : null;
            }
        }
        public void Clear()
        {
            lock (locker)
            {
                dic.Clear();
            }
        }

        public IEnumerator<LearnedCourseStorage> GetEnumerator()
        {
            return dic.Values.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
