namespace DORDANOR.Controllers.Course.Synchronization {
    using System;
    using System.Data;

    using Model.Core;
    using Model.Databases.Entities;

    /// <summary>
    /// PrivateCourseSynchronizationController class.
    /// </summary>
    public sealed class PrivateCourseSynchronizationController : CourseSynchronizationController, IDisposable {
        /// <summary>
        /// Data Controller.
        /// </summary>
        private PrivateCourseSynchronizationDataController dataCtrl;

        /// <summary>
        /// Initializes a new instance of the <see cref="PrivateCourseSynchronizationController"/> class.
        /// </summary>
        /// <param name="ctrl">Owner MainController.</param>
        public PrivateCourseSynchronizationController(MainController ctrl) : base(ctrl) {
            // The data controller is built once per synchronization controller and is released
            // only by Dispose.
            this.dataCtrl = new PrivateCourseSynchronizationDataController(ctrl);
        }

        /// <summary>
        /// Switch User object.
        /// </summary>
        /// <param name="userId">User identifier.</param>
        public override void SwitchUser(int userId) {
            // The base user switch runs first so the data controller follows the same user; the
            // two must not be left on different users.
            base.SwitchUser(userId);

            this.dataCtrl.SwitchUser(userId);
        }

        /// <summary>
        /// Synchronizes Course content.
        /// </summary>
        /// <param name="courseId">Course identifier.</param>
        /// <param name="mode">Synchronization mode.</param>
        /// <returns>Synchronization progress object.</returns>
        public override SynchronizationProgress Synchronize(int courseId, SYNC_MODE mode) {
            // Synchronize is the blocking form of SynchronizeAsync: it starts the same work, then
            // waits for it on this thread before reading progress.
            this.dataCtrl.StartSynchronizingContent(courseId, mode);
            this.dataCtrl.WaitSynchronizingContent(courseId);

            // Progress is read after the wait, so it reflects the finished run rather than a
            // snapshot taken while it was still running.
            return this.dataCtrl.GetSynchronizationProgress(courseId);
        }

        /// <summary>
        /// Synchronizes Course content asynchronously.
        /// </summary>
        /// <param name="courseId">Course identifier.</param>
        /// <param name="mode">Synchronization mode.</param>
        public override void SynchronizeAsync(int courseId, SYNC_MODE mode) {
            // Returns as soon as the work has started; callers poll GetSynchronizationProgress for
            // the outcome.
            this.dataCtrl.StartSynchronizingContent(courseId, mode);
        }

        /// <summary>
        /// Gets content synchronization progress for specific Course.
        /// </summary>
        /// <param name="courseId">Course identifier.</param>
        /// <returns>Synchronization progress object.</returns>
        public override SynchronizationProgress GetSynchronizationProgress(int courseId) {
            return this.dataCtrl.GetSynchronizationProgress(courseId);
        }

        /// <summary>
        /// Indicates whether content synchronization is required for specific Course.
        /// </summary>
        /// <param name="courseId">Course identifier.</param>
        /// <returns>True if synchronization required, otherwise False.</returns>
        public override bool IsSynchronizationRequired(int courseId) {
            // Only an active course that the current user is learning can need synchronization; a
            // missing or inactive course returns false without any remote or database access.
            LearnedCourse course = this.ctrl.Course.LearnedCourses.LcCollection.Get(courseId);
            if (course == null || course.Status != COURSE_STATUS.ACTIVE)
                return false;

            // A remote date of DateTime.MinValue forces synchronization, as does a remote change
            // newer than the last sync.
            DateTime modified = this.ctrl.OnlineData.LearnedCourses.GetRemoteCourseModifiedDate(course.Guid);
            // A change of local time zone since the last sync also forces it, because stored local
            // times would no longer compare correctly.
            if (modified == DateTime.MinValue || modified > course.Synchronized || course.SynchronizedTimeZone != TimeZoneInfo.Local.Id)
                return true;

            // When nothing remote has changed, any local row modified after the last sync time
            // still requires synchronization.
            var provider = Model.Databases.Database.GetProvider();
            // Each EXISTS stops at its first match, and OR ends at the first table that has one.
            // SynchronizationFiles is filtered by course only and CalendarDays by user only, so a
            // calendar change in any course marks this course too.
            provider.PrepareQuery("SELECT 1 " +
                                  "WHERE " +
                                  "  EXISTS(SELECT 1 FROM LearnedCourses WHERE UserId = $UserId AND CourseId = $CourseId AND Modified > $Modified LIMIT 1) OR " +
                                  "  EXISTS(SELECT 1 FROM LearnedPages WHERE UserId = $UserId AND CourseId = $CourseId AND Modified > $Modified LIMIT 1) OR " +
                                  "  EXISTS(SELECT 1 FROM Repetitions WHERE UserId = $UserId AND CourseId = $CourseId AND Modified > $Modified LIMIT 1) OR " +
                                  "  EXISTS(SELECT 1 FROM Drills WHERE UserId = $UserId AND CourseId = $CourseId AND Modified > $Modified LIMIT 1) OR " +
                                  "  EXISTS(SELECT 1 FROM Notes WHERE UserId = $UserId AND CourseId = $CourseId AND Modified > $Modified LIMIT 1) OR " +
                                  "  EXISTS(SELECT 1 FROM SynchronizationFiles WHERE CourseId = $CourseId AND (Added OR Removed) AND Modified > $Modified LIMIT 1) OR " +
                                  "  EXISTS(SELECT 1 FROM CalendarDays WHERE UserId = $UserId AND Modified > $Modified LIMIT 1) ");

            provider.AddParam("UserId", course.UserId, DbType.Int32);
            provider.AddParam("CourseId", course.CourseId, DbType.Int32);
            // The same last-sync time is compared against every table, so all Modified columns
            // must use the same clock as course.Synchronized.
            provider.AddParam("Modified", course.Synchronized, DbType.DateTime);

            // The query yields a row only when a condition holds; with no local changes it returns
            // no row, so ExecuteScalar gives null and the result is false.
            bool changed = provider.ExecuteScalar() != null;
            provider.Close();
            return changed;
        }

        /// <summary>
        /// Synchronizes Course files.
        /// </summary>
        /// <param name="courseId">Course identifier.</param>
        /// <returns>Synchronization progress object.</returns>
        public override SynchronizationFilesProgress SynchronizeFiles(int courseId)
        {
            // File synchronization follows the same start, wait, then read-progress order as
            // content synchronization.
            this.dataCtrl.StartSynchronizingFiles(courseId);
            this.dataCtrl.WaitSynchronizingFiles(courseId);

            return this.dataCtrl.GetSynchronizationFilesProgress(courseId);
        }

        /// <summary>
        /// Synchronizes Course files asynchronously.
        /// </summary>
        /// <param name="courseId">Course identifier.</param>
        public override void SynchronizeFilesAsync(int courseId) {
            this.dataCtrl.StartSynchronizingFiles(courseId);
        }

        /// <summary>
        /// Indicates whether files synchronization is required for specific Course.
        /// </summary>
        /// <param name="courseId">Course identifier.</param>
        /// <returns>True if synchronization required, otherwise False.</returns>
        public override bool IsSynchronizationFilesRequired(int courseId) {
            return this.dataCtrl.IsSynchronizationFilesRequired(courseId);
        }

        /// <summary>
        /// Stops files synchronization if it's in progress.
        /// </summary>
        /// <param name="courseId">Course identifier.</param>
        public override void StopSynchronizingFiles(int courseId) {
            this.dataCtrl.StopSynchronizingFiles(courseId);
        }

        /// <summary>
        /// Gets files synchronization progress for specific Course.
        /// </summary>
        /// <param name="courseId">Course identifier.</param>
        /// <returns>Synchronization progress object.</returns>
        public override SynchronizationFilesProgress GetSynchronizationFilesProgress(int courseId) {
            return this.dataCtrl.GetSynchronizationFilesProgress(courseId);
        }

        /// <summary>
        /// Performs object deallocation.
        /// </summary>
        public void Dispose() {
            // The null-conditional guards against a data controller that was never created.
            this.dataCtrl?.Dispose();
        }
    }
}
