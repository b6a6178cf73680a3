/*
 * Declares the contract for synchronizing one course, identified by courseId, in two parts: course
 * content and course files. Each part has a blocking call that returns the final progress and an
 * asynchronous call that only starts the work, after which the matching Get...Progress method is
 * polled. File synchronization can also be stopped. SwitchUser records which user later calls act
 * for.
 */
using DORDANOR.data.course;
using DORDANOR.Model.Core;
using DORDANOR.Model.Databases;

namespace DORDANOR.Controllers.Course.Synchronization {
    public abstract class CourseSynchronizationController : Controller {

        #region Sync API

        public abstract SynchronizationProgress Synchronize(int courseId, SYNC_MODE mode);
        public abstract void SynchronizeAsync(int courseId, SYNC_MODE mode);
        public abstract SynchronizationProgress GetSynchronizationProgress(int courseId);

        public abstract bool IsSynchronizationRequired(int courseId);

        #endregion

        #region Sync Files API

        public abstract bool IsSynchronizationFilesRequired(int courseId);
        public abstract SynchronizationFilesProgress SynchronizeFiles(int courseId);
        public abstract void SynchronizeFilesAsync(int courseId);
        public abstract void StopSynchronizingFiles(int courseId);
        public abstract SynchronizationFilesProgress GetSynchronizationFilesProgress(int courseId);

        #endregion

        protected CourseSynchronizationController(MainController ctrl)
            : base(ctrl)
        { }

        /// <summary>
        /// Subclasses that own helpers override this and call base first, as the knowledge-base
        /// implementation does.
        /// </summary>
        public override void SwitchUser(int userId) {
            this.userId = userId;
        }
    }
}
