/*
 * Declares internal per-course file transfer control: start and stop by course id, read progress,
 * and switch the user.
 */
namespace DORDANOR.Controllers.Course.Synchronization {
    internal interface ISynchronizationFilesController {

        void SwitchUser( int userId );

        void Start( int courseId );
        void Stop( int courseId );
        SynchronizationFilesProgress GetProgress( int courseId );

    }
}
