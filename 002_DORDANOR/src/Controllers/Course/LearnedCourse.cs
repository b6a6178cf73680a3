/*
 * Wraps a course row and the matching per-user learned-course row in one object, so callers see a
 * single course-as-learned-by-a-user. Course-level properties read and write eCourse,
 * learner-level ones read and write eLCourse, and IsPrivate combines both. Every getter and setter
 * locks a per-instance object. Load fills the two rows in order, keying the learner row by the id
 * the course row just loaded. Update and Clear act on both rows under the same lock.
 */
using DORDANOR.data.course;
using DORDANOR.Model.Databases.Entities;
using System;

namespace DORDANOR.Controllers.Course
{
    [System.Diagnostics.DebuggerDisplay("UserId={UserId}, CourseId={CourseId}, Title={Title}")]
    public class LearnedCourse : IEquatable<LearnedCourse>
    {
        /// <summary>
        /// Shared course metadata row. It is never null after construction, since both constructors
        /// replace a null with a new entity.
        /// </summary>
        private EntityCourse eCourse;
        /// <summary>
        /// Per-user progress row for the same course. It is also never null after construction.
        /// </summary>
        private EntityLearnedCourse eLCourse;
        /// <summary>
        /// Per-instance lock guarding both rows, so two different LearnedCourse objects never block
        /// each other.
        /// </summary>
        readonly object locker = new object();

        /// <summary>
        /// Setting this changes only the course row's id. The learner row's CourseId keeps its old
        /// value, and Equals compares both.
        /// </summary>
        public int CourseId
        {
            get { lock (locker) return eCourse.Id; }
            set { lock (locker) eCourse.Id = value; }
        }
        public string Guid
        {
            get { lock (locker) return eCourse.Guid; }
            set { lock (locker) eCourse.Guid = value; }
        }
        public int OwnerId
        {
            get { lock (locker) return eCourse.OwnerId; }
            set { lock (locker) eCourse.OwnerId = value; }
        }
        /// <summary>
        /// The collection and synchronization code use this to tell the knowledge-base course
        /// (BASE) apart from other courses.
        /// </summary>
        public COURSE_TYPE Type
        {
            get { lock (locker) return eCourse.Type; }
            set { lock (locker) eCourse.Type = value; }
        }
        public Version Version
        {
            get { lock (locker) return eCourse.Version; }
            set { lock (locker) eCourse.Version = value; }
        }
        public string Path
        {
            get { lock (locker) return eCourse.Path; }
            set { lock (locker) eCourse.Path = value; }
        }
        public string Title
        {
            get { lock (locker) return eCourse.Title; }
            set { lock (locker) eCourse.Title = value; }
        }
        public string TitleSubtitle
        {
            get { lock (locker) return eCourse.TitleSubtitle; }
            set { lock (locker) eCourse.TitleSubtitle = value; }
        }
        public string TitlePrefix
        {
            get { lock (locker) return eCourse.TitlePrefix; }
            set { lock (locker) eCourse.TitlePrefix = value; }
        }
        public string Translator
        {
            get { lock (locker) return eCourse.Translator; }
            set { lock (locker) eCourse.Translator = value; }
        }
        public int LangSource
        {
            get { lock (locker) return eCourse.LangSource; }
            set { lock (locker) eCourse.LangSource = value; }
        }
        public int LangTaught
        {
            get { lock (locker) return eCourse.LangTaught; }
            set { lock (locker) eCourse.LangTaught = value; }
        }
        public DateTime CreateDate
        {
            get { lock (locker) return eCourse.CreateDate; }
            set { lock (locker) eCourse.CreateDate = value; }
        }
        public string Author
        {
            get { lock (locker) return eCourse.Author; }
            set { lock (locker) eCourse.Author = value; }
        }
        public string RightsOwner
        {
            get { lock (locker) return eCourse.RightsOwner; }
            set { lock (locker) eCourse.RightsOwner = value; }
        }
        public string Description
        {
            get { lock (locker) return eCourse.Description; }
            set { lock (locker) eCourse.Description = value; }
        }
        public Version RequiredAppVersion
        {
            get { lock (locker) return eCourse.RequiredAppVersion; }
            set { lock (locker) eCourse.RequiredAppVersion = value; }
        }
        /// <summary>
        /// Read from and written to the course row, not the learner row.
        /// </summary>
        public DateTime SubscribeDate
        {
            get { lock (locker) return eCourse.SubscribeDate; }
            set { lock (locker) eCourse.SubscribeDate = value; }
        }
        /// <summary>
        /// Flags of the course row. LearnedCourseFlags holds the learner row's separate flags.
        /// </summary>
        public int CourseFlags
        {
            get { lock (locker) return eCourse.Flags; }
            set { lock (locker) eCourse.Flags = value; }
        }
        public string Logo
        {
            get { lock (locker) return eCourse.Logo; }
            set { lock (locker) eCourse.Logo = value; }
        }
        public string CourseDefaultExerciseConfiguration
        {
            get { lock (locker) return eCourse.DefaultExerciseConfiguration; }
            set { lock (locker) eCourse.DefaultExerciseConfiguration = value; }
        }
        /// <summary>
        /// Modified time of the course row. LearnedCourseModified is the learner row's own
        /// timestamp.
        /// </summary>
        public DateTime CourseModified
        {
            get { lock (locker) return eCourse.Modified; }
            set { lock (locker) eCourse.Modified = value; }
        }

        /// <summary>
        /// True when the course owner is the learner; for example, OwnerId 7 with UserId 7 gives
        /// true. Both values are read under one lock. Unlike GetPrivateCourses in the collection,
        /// an owned knowledge-base course also counts as private here.
        /// </summary>
        public bool IsPrivate { get { lock (locker) return eCourse.OwnerId == eLCourse.UserId; } }

        public int UserId
        {
            get { lock (locker) return eLCourse.UserId; }
            set { lock (locker) eLCourse.UserId = value; }
        }
        public Int16 TreeNumber
        {
            get { lock (locker) return eLCourse.TreeNumber; }
            set { lock (locker) eLCourse.TreeNumber = value; }
        }
        public int Today
        {
            get { lock (locker) return eLCourse.Today; }
            set { lock (locker) eLCourse.Today = value; }
        }
        public int TodayDone
        {
            get { lock (locker) return eLCourse.TodayDone; }
            set { lock (locker) eLCourse.TodayDone = value; }
        }
        public int LastPageNum
        {
            get { lock (locker) return eLCourse.LastPageNum; }
            set { lock (locker) eLCourse.LastPageNum = value; }
        }
        public float RequestedFI
        {
            get { lock (locker) return eLCourse.RequestedFI; }
            set { lock (locker) eLCourse.RequestedFI = value; }
        }
        public byte[] OptRec
        {
            get { lock (locker) return eLCourse.OptRec; }
            set { lock (locker) eLCourse.OptRec = value; }
        }
        public long OptRecRev
        {
            get { lock (locker) return eLCourse.OptRecRev; }
            set { lock (locker) eLCourse.OptRecRev = value; }
        }
        public int LearnedCourseFlags
        {
            get { lock (locker) return eLCourse.Flags; }
            set { lock (locker) eLCourse.Flags = value; }
        }
        public DateTime LearnedCourseModified
        {
            get { lock (locker) return eLCourse.Modified; }
            set { lock (locker) eLCourse.Modified = value; }
        }
        /// <summary>
        /// The synchronization controller compares this with the remote modified date and with the
        /// Modified columns of the course's rows to decide whether a sync is needed.
        /// </summary>
        public DateTime Synchronized
        {
            get { lock (locker) return eLCourse.Synchronized; }
            set { lock (locker) eLCourse.Synchronized = value; }
        }
        /// <summary>
        /// If this differs from the local time zone id, a content synchronization is reported as
        /// required.
        /// </summary>
        public string SynchronizedTimeZone
        {
            get { lock (locker) return eLCourse.SynchronizedTimeZone; }
            set { lock (locker) eLCourse.SynchronizedTimeZone = value; }
        }
        public int SelectedUnitNum
        {
            get { lock (locker) return eLCourse.SelectedUnitNum; }
            set { lock (locker) eLCourse.SelectedUnitNum = value; }
        }
        /// <summary>
        /// Only ACTIVE courses are ever reported as needing content synchronization.
        /// </summary>
        public COURSE_STATUS Status
        {
            get { lock (locker) return eLCourse.Status; }
            set { lock (locker) eLCourse.Status = value; }
        }

        /// <summary>
        /// Starts with two fresh, empty rows, to be filled by Load or the setters.
        /// </summary>
        public LearnedCourse()
        {
            this.eCourse = new EntityCourse();
            this.eLCourse = new EntityLearnedCourse();
        }

        /// <summary>
        /// Keeps the given entities by reference, so later changes through this object land on the
        /// caller's rows. A null argument is replaced by an empty row.
        /// </summary>
        public LearnedCourse(EntityCourse eCourse, EntityLearnedCourse eLCourse)
        {
            this.eCourse = eCourse ?? new EntityCourse();
            this.eLCourse = eLCourse ?? new EntityLearnedCourse();
        }

        /// <summary>
        /// Loads the course first and, only if that succeeds, the learner row for userId and the
        /// loaded course id. Because &amp;&amp; short-circuits, a missing course returns false
        /// without touching the learner row. If the course loads but the learner row does not, the
        /// result is still false, while the course row stays filled.
        /// </summary>
        public bool Load(int userId, int courseId)
        {
            lock (locker)
            {
                return eCourse.Load(courseId) && eLCourse.Load(userId, eCourse.Id);
            }
        }
        /// <summary>
        /// Writes the course row and then the learner row. If the first write throws, the second is
        /// not run.
        /// </summary>
        public void Update()
        {
            lock (locker)
            {
                eCourse.Update();
                eLCourse.Update();
            }
        }
        /// <summary>
        /// Clears both rows under one lock, so no reader sees one row cleared and the other not.
        /// </summary>
        public void Clear()
        {
            lock (locker)
            {
                eCourse.Clear();
                eLCourse.Clear();
            }
        }

        #region IEquatable
        /// <summary>
        /// Two wrappers are equal when this course row's id, this learner row's course id and the
        /// other object's CourseId all match. User ids are not compared, so the same course held
        /// for two users counts as equal.
        /// </summary>
        public bool Equals(LearnedCourse e)
        {
            if (e == null)
            {
                return false;
            }
            if (object.ReferenceEquals(this, e))
            {
                return true;
            }
            return eCourse.Id == e.CourseId && eLCourse.CourseId == e.CourseId;
        }
        public override bool Equals(object obj)
        {
            return this.Equals(obj as LearnedCourse);
        }
        /// <summary>
        /// The hash is taken from the course id, matching equality.
        /// </summary>
        public override int GetHashCode()
        {
            return CourseId.GetHashCode();
        }
        #endregion

        [Flags]
        private enum FLAGS
        {
            NONE = 0
        }
    }
}
