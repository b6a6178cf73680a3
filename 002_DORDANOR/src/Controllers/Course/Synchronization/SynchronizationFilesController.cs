/*
 * Moves a course's pending synchronization files between local storage and the server in the
 * background. A task manager runs synchronizeFilesWorker once per started course and keeps a
 * SynchronizationFilesProgress that callers poll, stop or wait on by course id. The worker reads
 * the pending lists from the database checker, checks free disk space, then removes, downloads and
 * uploads files in that order. It stops at the first failure or cancellation. At the end it turns
 * the last HTTP status code into a final status; switching the user clears all tasks.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using DORDANOR.data;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /// <summary>
    /// Owns the task manager and must be disposed to release it.
    /// </summary>
    class SynchronizationFilesController : Controller, IDisposable, ISynchronizationFilesController
    {

        SynchronizationFileTaskManager taskMgr;
        SynchronizationFileRemover fileRemover;
        SynchronizationFileUploader fileUploader;
        SynchronizationFileDownloader fileDownloader;

        SynchronizationFileDatabaseChecker filesDatabaseChecker;

        public SynchronizationFilesController(MainController ctrl)
            : base(ctrl) 
        {
            // The worker is given to the task manager, which supplies the course, the progress
            // object and the cancellation token.
            taskMgr = new SynchronizationFileTaskManager(synchronizeFilesWorker);
            fileRemover = new SynchronizationFileRemover();
            fileUploader = new SynchronizationFileUploader();
            fileDownloader = new SynchronizationFileDownloader();

            filesDatabaseChecker = new SynchronizationFileDatabaseChecker();
        }

        /// <summary>
        /// Clears all running or queued tasks so the previous user's file jobs do not continue
        /// under the new user.
        /// </summary>
        public override void SwitchUser(int userId)
        {
            this.userId = userId;

            taskMgr.Clear();
        }
        
        /// <summary>
        /// Unknown course ids are ignored and no task is started.
        /// </summary>
        public void Start(int courseId)
        {
            LearnedCourse lc = ctrl.Course.LearnedCourses.LcCollection.Get(courseId);
            if (lc != null)
            {
                taskMgr.Start(lc);
            }
        }

        public void Stop(int courseId)
        {
            taskMgr.Stop(courseId);
        }

        public void Wait(int courseId)
        {
            taskMgr.Wait(courseId);
        }

        public SynchronizationFilesProgress GetProgress(int courseId) 
        {
            return taskMgr.GetProgress(courseId);
        }

        public int GetFilesCount(int courseId) 
        {
            return filesDatabaseChecker.GetSynchronizationFilesCount(courseId);
        }
        
        #region Worker

        /// <summary>
        /// Runs one file pass for a course. The outcome is left in progress.Status, and exceptions
        /// are caught and logged rather than thrown.
        /// </summary>
        private void synchronizeFilesWorker(LearnedCourse lc, SynchronizationFilesProgress progress, CancellationToken cancell) 
        {
            SynchronizationFilesData synchFilesData = filesDatabaseChecker.GetSynchronizationFiles(lc.CourseId);
            
            progress.BytesDone = 0;
            // The total covers removed, downloaded and added files. For example, files of 100, 200
            // and 300 bytes give 600.
            progress.BytesTotal = synchFilesData.CountTotalFilesLength();
            progress.Status = SYNC_FILE_STATUS.DOWNLOADING;
            progress.StatusCode = HttpStatusCode.OK;

            // The whole total is compared with free space on the drive holding the course path,
            // and the pass ends as OVERSIZED before any file is touched.
            if (progress.BytesTotal > Utils.Files.DiskHelper.GetFreeDiskSpace(System.IO.Path.GetPathRoot(lc.Path)))
            {
                progress.Status = SYNC_FILE_STATUS.OVERSIZED;
                return;
            }

            try
            {
                // Each stage runs only if the one before it succeeded, so a failed removal also
                // skips downloads and uploads.
                bool result = removeFiles(lc, synchFilesData.RemovedFiles, progress, cancell);
                if (result) 
                {
                    result = downloadFiles(lc, synchFilesData.DownloadFiles, progress, cancell);
                }
                if (result)
                {
                    result = uploadFiles(lc, synchFilesData.AddedFiles, progress, cancell);
                }
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.ProtocolError) 
            {
                progress.StatusCode = (e.Response as HttpWebResponse).StatusCode;
                Txt.logException(e);
            }
            catch (Exception e) 
            {
                progress.StatusCode = HttpStatusCode.InternalServerError;
                Txt.logException(e);
            }

            // Cancellation wins over any status code, so a pass stopped midway ends as STOPPED
            // even if its last transfer returned OK.
            if (cancell.IsCancellationRequested)
            {
                progress.Status = SYNC_FILE_STATUS.STOPPED;
                return;
            }

            switch (progress.StatusCode) 
            {
                case HttpStatusCode.OK:
                    progress.Status = SYNC_FILE_STATUS.COMPLETED;
                break;
                // 413 from the server means the storage quota is exceeded; every other non-OK code
                // becomes ERROR.
                case HttpStatusCode.RequestEntityTooLarge:
                    progress.Status = SYNC_FILE_STATUS.QUOTA_LIMIT;
                break;
                default:
                    progress.Status = SYNC_FILE_STATUS.ERROR;
                break;
            }
        }

        /// <summary>
        /// Returns false as soon as one removal fails or cancellation is seen; items already
        /// handled stay handled.
        /// </summary>
        private bool removeFiles(LearnedCourse lc, System.Collections.Generic.List<EntitySynchronizationFile> files, 
                                 SynchronizationFilesProgress progress, CancellationToken cancell) 
        {
            if (cancell.IsCancellationRequested)
            {
                return false;
            }

            foreach (EntitySynchronizationFile file in files)
            {
                // The out argument writes straight into progress.StatusCode, which works only
                // because StatusCode is a field and not a property. The code of the last call
                // therefore stays visible for the final status mapping.
                fileRemover.Remove(lc.UserId, ctrl.Course.LearnedCourses.Storage, file, out progress.StatusCode);

                if (progress.StatusCode == HttpStatusCode.OK && !cancell.IsCancellationRequested)
                {
                    progress.BytesDone += file.Length;
                    // Delete on the entity is called only after success, so a failed or cancelled
                    // item is left for a later pass.
                    file.Delete();
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        private bool downloadFiles(LearnedCourse lc, System.Collections.Generic.List<EntitySynchronizationFile> files, 
                                   SynchronizationFilesProgress progress, CancellationToken cancell) 
        {
            if (cancell.IsCancellationRequested)
            {
                return false;
            }

            foreach (EntitySynchronizationFile file in files) 
            {
                // The token is also passed to the downloader, so a long transfer can react to
                // cancellation itself.
                fileDownloader.Download(lc.UserId, ctrl.Course.LearnedCourses.Storage, file, cancell, out progress.StatusCode);

                if (progress.StatusCode == HttpStatusCode.OK && !cancell.IsCancellationRequested)
                {
                    progress.BytesDone += file.Length;
                    file.Delete();
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        private bool uploadFiles(LearnedCourse lc, System.Collections.Generic.List<EntitySynchronizationFile> files, 
                                 SynchronizationFilesProgress progress, CancellationToken cancell) 
        {
            if (cancell.IsCancellationRequested)
            {
                return false;
            }

            // Smallest files are sent first. For lengths 500, 20 and 100 the order is 20, 100,
            // 500.
            foreach (EntitySynchronizationFile file in files.OrderBy(f => f.Length))
            {
                // Uploads need the current session id, which is read from the user controller at
                // the moment of each upload.
                fileUploader.Upload(lc, ctrl.Course.LearnedCourses.Storage, file, ctrl.User.Current.SessionId, cancell, out progress.StatusCode);

                if (progress.StatusCode == HttpStatusCode.OK && !cancell.IsCancellationRequested)
                {
                    progress.BytesDone += file.Length;
                    file.Delete();
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        public void Dispose()
        {
            this.taskMgr?.Dispose();
        }
    }
}
