/*
 * Downloads a course's storage archive in the background in three stages: download, validate, then
 * attach. Callers can stop the run and poll its progress by course id. StartDownloadStorage
 * fetches the archive description synchronously and builds a context. It then hands the private
 * download method to the task manager, which runs it on its own task. Each stage writes status,
 * HTTP code and byte counts into ctx.Progress. A stage returning false ends the run, leaving
 * whatever status was last set.
 */
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Utils.Files;
using DORDANOR.data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
namespace DORDANOR.Controllers.Course
{
    public class StorageDownloadController : Controller, IDisposable
    {
        /// <summary>
        /// Created in the constructor and disposed in Dispose; it holds at most one task per
        /// course.
        /// </summary>
        private StorageDownloadTaskManager taskMgr;
        public StorageDownloadController(MainController ctrl)
            : base(ctrl)
        {
            this.taskMgr = new StorageDownloadTaskManager();
        }
        public override void SwitchUser(int userId)
        {
            this.userId = userId;
        }
        /// <summary>
        /// Returns false for an unknown or private course, or when the description cannot be
        /// fetched. True only means the context was handed to the manager, which ignores it when a
        /// task for that course is still running.
        /// </summary>
        public bool StartDownloadStorage(int userId, int courseId)
        {
            LearnedCourse lc = this.ctrl.Course.LearnedCourses.LcCollection.Get(courseId);
            if (lc == null || lc.IsPrivate)
            {
                return false;
            }
            StorageXmlDownloader xmlDownloader = new StorageXmlDownloader();
            XmlTagArchive xmlArchive = xmlDownloader.Download(lc.Guid);
            if (xmlArchive == null)
            {
                return false;
            }
            StorageDownloadContext ctx = new StorageDownloadContext();
            // Replaces the objects the context constructor made, so each run starts with fresh
            // progress and a fresh cancellation source.
            ctx.Progress = new StorageDownloadProgress();
            ctx.Cancel = new System.Threading.CancellationTokenSource();
            ctx.LearnedCourse = lc;
            ctx.XmlTagArchive = xmlArchive;
            this.taskMgr.Start(ctx, download);
            return true;
        }
        public void StopDownloadStorage(int userId, int courseId)
        {
            taskMgr.Stop(courseId);
        }
        public StorageDownloadProgress GetDownloadStorageProgress(int userId, int courseId)
        {
            return taskMgr.GetProgress(courseId);
        }
        private void download(StorageDownloadContext ctx)
        {
            // The "$" anchors the match at the end, so a trailing ARCH_NAME becomes
            // ARCH_DOWNLOAD_NAME; a path without that ending is used unchanged.
            string downloadPath = Regex.Replace(ctx.LearnedCourse.Path, LearnedCourseStorage.ARCH_NAME + "$", LearnedCourseStorage.ARCH_DOWNLOAD_NAME);
            // The stages run in order, and each runs only if the previous one returned true.
            if (!download(downloadPath, ctx))
            {
                return;
            }
            if (!validate(downloadPath, ctx))
            {
                return;
            }
            attachArchive(downloadPath, ctx);
        }
        /// <summary>
        /// Resumes a partial file: for example, with 1000 bytes expected and 400 already on disk,
        /// only 600 more are needed, and only those 600 are compared with free disk space.
        /// </summary>
        private bool download(string downloadPath, StorageDownloadContext ctx)
        {
            if (ctx == null || string.IsNullOrEmpty(downloadPath))
            {
                return false;
            }
            FileInfo fi = new FileInfo(downloadPath);
            ctx.Progress.BytesDone = fi.Exists ? fi.Length : 0;
            ctx.Progress.BytesTotal = ctx.XmlTagArchive.Length;
            ctx.Progress.Status = STORAGE_DOWNLOAD_STATUS.DOWNLOADING;
            ctx.Progress.StatusCode = HttpStatusCode.OK;
            // Max with 0 means a file already at or past the expected length downloads nothing and
            // goes straight to validation.
            long downloadSize = Math.Max(0, ctx.Progress.BytesTotal - ctx.Progress.BytesDone);
            if (downloadSize == 0)
            {
                return true;
            }
            else if (downloadSize > DiskHelper.GetFreeDiskSpace(Path.GetPathRoot(downloadPath)))
            {
                ctx.Progress.Status = STORAGE_DOWNLOAD_STATUS.OVERSIZED;
                return false;
            }
            try
            {
                bool isDownload = new StorageFileDownloader(downloadPath, ctx).Download();
                if (!isDownload)
                {
                    // A length mismatch is turned into an exception so the generic handler below
                    // sets ERROR with code 500 and logs it.
                    throw new Exception("File download error: downloaded file is not complete.");
                }
                return isDownload;
            }
            catch (System.OperationCanceledException)
            {
                // Cancellation is reported as STOPPED and is not logged.
                ctx.Progress.Status = STORAGE_DOWNLOAD_STATUS.STOPPED;
            }
            catch (WebException ex) when (ex.Status == WebExceptionStatus.ProtocolError)
            {
                ctx.Progress.Status = STORAGE_DOWNLOAD_STATUS.ERROR;
                // The server's HTTP status is copied into the progress so pollers can show it.
                ctx.Progress.StatusCode = ((HttpWebResponse)ex.Response).StatusCode;
                Txt.logException(ex);
            }
            catch (Exception ex)
            {
                ctx.Progress.Status = STORAGE_DOWNLOAD_STATUS.ERROR;
                ctx.Progress.StatusCode = HttpStatusCode.InternalServerError;
                Txt.logException(ex);
            }
            return false;
        }
        /// <summary>
        /// Progress is reset because the validator reports hashing progress over the whole file
        /// from 0.
        /// </summary>
        private bool validate(string downloadPath, StorageDownloadContext ctx)
        {
            if (ctx == null || !File.Exists(downloadPath))
            {
                return false;
            }
            ctx.Progress.BytesDone = 0;
            ctx.Progress.BytesTotal = ctx.XmlTagArchive.Length;
            ctx.Progress.Status = STORAGE_DOWNLOAD_STATUS.VALIDATING;
            ctx.Progress.StatusCode = HttpStatusCode.OK;
            try
            {
                bool isValidated = new StorageFileValidator().Validate(downloadPath, ctx);
                if (!isValidated)
                {
                    // The mismatching file is deleted so the next start downloads from scratch
                    // instead of resuming corrupt bytes.
                    File.Delete(downloadPath);
                    throw new Exception("File validation error: validated file is not match.");
                }
                return isValidated;
            }
            catch (System.OperationCanceledException)
            {
                ctx.Progress.Status = STORAGE_DOWNLOAD_STATUS.STOPPED;
            }
            catch (Exception ex)
            {
                ctx.Progress.Status = STORAGE_DOWNLOAD_STATUS.ERROR;
                ctx.Progress.StatusCode = HttpStatusCode.InternalServerError;
                Txt.logException(ex);
            }
            return false;
        }
        /// <summary>
        /// Converts each parsed file entry into a course file entity with the learned course's id
        /// and passes them to SwitchArchive together with the downloaded path. When that fails, the
        /// downloaded file is deleted and the status is set to ERROR with code 500.
        /// </summary>
        private void attachArchive(string downloadPath, StorageDownloadContext ctx)
        {
            List<EntityCourseFile> files = new List<EntityCourseFile>(ctx.XmlTagArchive.Course.Files.Count);
            foreach (XmlTagFile xmlFile in ctx.XmlTagArchive.Course.Files)
            {
                EntityCourseFile entFile = new EntityCourseFile();
                entFile.CourseId = ctx.LearnedCourse.CourseId;
                entFile.PageNumber = xmlFile.PageNumber;
                entFile.Offset = xmlFile.Offset;
                entFile.Length = xmlFile.Length;
                entFile.Path = xmlFile.Path;
                entFile.Hash = xmlFile.Hash;
                files.Add(entFile);
            }
            LearnedCourseStorageController storage = ctrl.Course.LearnedCourses.Storage;
            if (storage.SwitchArchive(ctx.LearnedCourse.CourseId, downloadPath, files))
            {
                ctx.Progress.Status = STORAGE_DOWNLOAD_STATUS.COMPLETED;
                return;
            }
            else if (File.Exists(downloadPath))
            {
                File.Delete(downloadPath);
            }
            ctx.Progress.Status = STORAGE_DOWNLOAD_STATUS.ERROR;
            ctx.Progress.StatusCode = HttpStatusCode.InternalServerError;
        }
        public void Dispose()
        {
            // Stopping the manager waits for each running task to finish before disposing it.
            taskMgr?.Dispose();
        }
    }
}
