/*
 * Implements course synchronization by handing every content and file operation to a
 * KnowledgeBaseCourseSynchronizationDataController that it creates and owns, and decides locally
 * whether a content sync is needed. Blocking calls start the work, wait for it, then read the
 * progress. Asynchronous calls only start it. SwitchUser keeps the helper on the same user id, and
 * Dispose releases the helper.
 */
using System;
using System.Data;

using DORDANOR.data.course;
using DORDANOR.data.course.items;
using DORDANOR.Model.Databases;
using DORDANOR.Utils;

namespace DORDANOR.Controllers.Course.Synchronization {
    public sealed class KnowledgeBaseCourseSynchronizationController : CourseSynchronizationController,
        IDisposable {

        /// <summary>
        /// Created in the constructor and disposed in Dispose; every sync and file operation below
        /// is delegated to it.
        /// </summary>
        KnowledgeBaseCourseSynchronizationDataController dataCtrl;

        #region Implementation of Controller

        public KnowledgeBaseCourseSynchronizationController(MainController ctrl) : base(ctrl) {
            this.dataCtrl = new KnowledgeBaseCourseSynchronizationDataController(ctrl);
        }

        public override void SwitchUser(int userId) {
            base.SwitchUser(userId);
            // Forwarded so that the helper's work runs for the same user as this controller.
            dataCtrl.SwitchUser(userId);
        }

        #endregion

        #region Implementation of CourseSynchronizationController

        public override SynchronizationProgress Synchronize(int courseId, SYNC_MODE mode) {
            // The order is start, then wait, then read, so the progress returned describes the
            // finished run rather than an intermediate state.
            dataCtrl.StartSynchronizingContent(courseId, mode);
            dataCtrl.WaitSynchronizingContent(courseId);

            return dataCtrl.GetSynchronizationProgress(courseId);
        }

        public override void SynchronizeAsync(int courseId, SYNC_MODE mode) {
            // Returns at once; callers poll GetSynchronizationProgress with the same courseId to
            // follow the run.
            dataCtrl.StartSynchronizingContent(courseId, mode);
        }

        public override SynchronizationProgress GetSynchronizationProgress(int courseId) {
            return dataCtrl.GetSynchronizationProgress(courseId);
        }


        /// <summary>
        /// Decides in three stages. A course that isn't found or isn't ACTIVE never needs syncing.
        /// A remote modified date of DateTime.MinValue, a remote date later than the last sync, or
        /// a change in the machine's time zone id since that sync each force a sync. Otherwise the
        /// local tables are checked for edits made after the last sync.
        /// </summary>
        public override bool IsSynchronizationRequired(int courseId) {
            LearnedCourse lCourse = ctrl.Course.LearnedCourses.LcCollection.Get(courseId);
            if (lCourse == null || lCourse.Status != COURSE_STATUS.ACTIVE)
                return false;

            DateTime remoteModified = ctrl.OnlineData.LearnedCourses.GetRemoteCourseModifiedDate(lCourse.Guid);
            if (remoteModified == DateTime.MinValue
             || remoteModified > lCourse.Synchronized
             || lCourse.SynchronizedTimeZone != TimeZoneInfo.Local.Id)
                return true;

            // SELECT 1 WHERE EXISTS(...) yields one row when any listed table has a row modified
            // after lCourse.Synchronized, and no row otherwise, so ExecuteScalar returns null
            // exactly when nothing changed. Example: last synced at 10:00 and a note edited at
            // 10:05 gives 1, so the result is true. Learned data is filtered by user and course,
            // files and page tables by course only, and calendar days by user only.
            IDatabaseProvider query = Database.GetProvider();
            query.PrepareQuery(
                @"SELECT 1 WHERE 
                  EXISTS(SELECT 1 FROM LearnedCourses WHERE UserId = $UserId AND CourseId = $CourseId AND Modified > $Modified LIMIT 1) OR 
                  EXISTS(SELECT 1 FROM LearnedPages WHERE UserId = $UserId AND CourseId = $CourseId AND Modified > $Modified LIMIT 1) OR 
                  EXISTS(SELECT 1 FROM Repetitions WHERE UserId = $UserId AND CourseId = $CourseId AND Modified > $Modified LIMIT 1) OR 
                  EXISTS(SELECT 1 FROM Drills WHERE UserId = $UserId AND CourseId = $CourseId AND Modified > $Modified LIMIT 1) OR 
                  EXISTS(SELECT 1 FROM Notes WHERE UserId = $UserId AND CourseId = $CourseId AND Modified > $Modified LIMIT 1) OR 
                  EXISTS(SELECT 1 FROM SynchronizationFiles WHERE CourseId = $CourseId AND (Added OR Removed) AND Modified > $Modified LIMIT 1) OR 
                  EXISTS(SELECT 1 FROM CalendarDays WHERE UserId = $UserId AND Modified > $Modified LIMIT 1) OR 
                  EXISTS(SELECT 1 FROM PagesContent WHERE CourseId = $CourseId AND Modified > $Modified LIMIT 1) OR 
                  EXISTS(SELECT 1 FROM Pages WHERE CourseId = $CourseId AND Modified > $Modified LIMIT 1)");
            query.AddParam("UserId", lCourse.UserId, DbType.Int32);
            query.AddParam("CourseId", lCourse.CourseId, DbType.Int32);
            query.AddParam("Modified", lCourse.Synchronized, DbType.DateTime);
            bool changed = query.ExecuteScalar() != null;
            query.Close();
            return changed;
        }

        #endregion

        #region Sync Files API

        public override SynchronizationFilesProgress SynchronizeFiles(int courseId) {
            // Uses the same start, wait, read pattern as Synchronize, applied to the course's
            // files.
            dataCtrl.StartSynchronizingFiles(courseId);
            dataCtrl.WaitSynchronizingFiles(courseId);

            return dataCtrl.GetSynchronizationFilesProgress(courseId);
        }

        public override void SynchronizeFilesAsync(int courseId) {
            // Only starts the transfer; it may be followed by StopSynchronizingFiles, or polled
            // with GetSynchronizationFilesProgress.
            dataCtrl.StartSynchronizingFiles(courseId);
        }

        public override void StopSynchronizingFiles(int courseId) {
            dataCtrl.StopSynchronizingFiles(courseId);
        }

        public override bool IsSynchronizationFilesRequired(int courseId) {
            return dataCtrl.IsSynchronizationFilesRequired(courseId);
        }

        public override SynchronizationFilesProgress GetSynchronizationFilesProgress(int courseId) {
            return dataCtrl.GetSynchronizationFilesProgress(courseId);
        }

        #endregion

        #region IDisposable

        public void Dispose() {
            // Releases the helper that this controller created in its constructor.
            dataCtrl?.Dispose();
        }

        #endregion
    }
}
