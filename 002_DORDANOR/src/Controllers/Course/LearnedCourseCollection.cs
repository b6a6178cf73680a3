/*
 * Holds one user's learned courses in a dictionary keyed by course id and answers lookups by id,
 * guid, course type or any predicate. Load replaces the contents: it reads the user's
 * learned-course rows and pairs each with the course row already held in the course controller's
 * list. Add, Remove, Get, Find, GetPrivateCourses and Load lock on a static object, so all
 * instances share one lock.
 */
using DORDANOR.data.course;
using DORDANOR.Model.Databases.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORDANOR.Controllers.Course
{
    [System.Diagnostics.DebuggerDisplay("UserId={UserId}, Count={dic.Count}")]
    public class LearnedCourseCollection : IEnumerable<LearnedCourse>
    {
        private int userId;
        MainController ctrl;
        Dictionary<int, LearnedCourse> dic;
        /// <summary>
        /// Static, so it serializes access across every instance of this collection, not just this
        /// one.
        /// </summary>
        static readonly object locker = new object();

        public int UserId { get { return userId; } }

        public LearnedCourseCollection(MainController ctrl)
        {
            // UserId stays 0 until Load receives a positive id.
            this.userId = 0;
            this.ctrl = ctrl;
            this.dic = new Dictionary<int, LearnedCourse>();
        }

        /// <summary>
        /// Null is ignored. A course whose id is already present is dropped silently, so the first
        /// one added wins.
        /// </summary>
        public void Add(LearnedCourse lc)
        {
            if (lc == null)
            {
                return;
            }
            lock (locker)
            {
                if (!dic.ContainsKey(lc.CourseId))
                {
                    dic.Add(lc.CourseId, lc);
                }
            }
        }
        /// <summary>
        /// Removes by the argument's CourseId, so an entry with that id is removed even if it is a
        /// different object.
        /// </summary>
        public bool Remove(LearnedCourse lc)
        {
            if (lc == null)
            {
                return false;
            }
            lock (locker)
            {
                return dic.Remove(lc.CourseId);
            }
        }
        public LearnedCourse Get(int courseId)
        {
            lock (locker)
            {
                if (dic.ContainsKey(courseId))
                {
                    return dic[courseId];
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Linear search through Find using an exact string comparison. Returns the first match, or
        /// null.
        /// </summary>
        public LearnedCourse Get(string guid)
        {
            return Find(new Func<LearnedCourse, bool>(c => c.Guid == guid));
        }
        /// <summary>
        /// Returns the first course of type BASE, or null when none is loaded.
        /// </summary>
        public LearnedCourse GetKnowledgeBaseCourse()
        {
            return Find(new Func<LearnedCourse, bool>(c => c.Type == COURSE_TYPE.BASE));
        }
        /// <summary>
        /// Returns the loaded user's own courses, excluding the knowledge base. The Where result is
        /// lazy and is evaluated when the caller enumerates it.
        /// </summary>
        public IEnumerable<LearnedCourse> GetPrivateCourses()
        {
            lock (locker)
            {
                return dic.Values.Where(c => c.OwnerId == userId && c.Type != COURSE_TYPE.BASE);
            }
        }
        /// <summary>
        /// A null predicate returns null rather than throwing.
        /// </summary>
        public LearnedCourse Find(Func<LearnedCourse, bool> predicate)
        {
            if (predicate == null)
            {
                return null;
            }
            lock (locker)
            {
                return dic.Values.FirstOrDefault(predicate);
            }
        }
        /// <summary>
        /// A non-positive id returns at once and keeps the previous user and contents.
        /// </summary>
        public void Load(int userId)
        {
            if (userId <= 0)
            {
                return;
            }
            lock (locker)
            {
                this.userId = userId;
                // Clears before reading, so courses of an earlier user never mix with the new
                // ones.
                dic.Clear();

                EntityLearnedCourseCollection learnedCourseRows = new EntityLearnedCourseCollection(this.userId);
                learnedCourseRows.Load();

                foreach (EntityLearnedCourse elc in learnedCourseRows)
                {
                    // Learned rows whose course is not found in the course controller's list are
                    // skipped.
                    EntityCourse ec = ctrl.Course.EcCourses.Find(c => c.Id == elc.CourseId);
                    if (ec != null)
                    {
                        LearnedCourse lc = new LearnedCourse(ec, elc);
                        dic.Add(lc.CourseId, lc);
                    }
                }
            }
        }

        #region IEnumerable
        public IEnumerator<LearnedCourse> GetEnumerator()
        {
            return dic.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
