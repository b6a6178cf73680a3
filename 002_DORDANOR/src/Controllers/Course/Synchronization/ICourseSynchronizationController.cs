/*
 * Declares course synchronization: running it now or in the background in a chosen SYNC_MODE,
 * reading its progress and date, checking whether it is needed, and the same run, background and
 * progress pattern for course file downloads.
 */
namespace DORDANOR.Controllers.Course.Synchronization {
    public interface ICourseSynchronizationController {

        // sync methods

        SynchronizationProgress Synchronize( int userId, int courseId, SYNC_MODE mode );
        /// <summary>
        /// Returns nothing, so a caller follows the background run only through the progress
        /// getters.
        /// </summary>
        void SynchronizeAsync( int userId, int courseId, SYNC_MODE mode );
        SynchronizationProgress GetSynchronizationContentProgress( int courseId );
        JCourseSynchronizeDate GetApiUsersCoursesSynchronizeDate( int courseId );
        bool IsSynchronizationRequired( int userId, int courseId );

        SynchronizationFilesProgress PostApiUsersCoursesDownload( int courseId );
        void PostApiUsersCoursesDownloadAsync( int courseId );
        void PatchApiUsersCoursesDownload( int userId, int courseId );
        SynchronizationFilesProgress GetSynchronizationFilesProgress( int userId, int courseId );

    }
}
