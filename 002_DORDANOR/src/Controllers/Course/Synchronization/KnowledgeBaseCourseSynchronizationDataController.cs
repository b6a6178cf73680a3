/*
 * Synchronizes one learned course with the server by exchanging XML change files.
 * SynchronizeContentWorker asks the info controller for server data, may reset learning progress,
 * downloads the remote change file unless pushing, and builds a local change file with
 * GenerateXmlFile. SynchronizeDatabase then imports the remote file inside one transaction, and
 * the local file is uploaded. The course's sync time stamp and time zone are stored last. Every
 * stage is reported through the shared SynchronizationProgress as steps 0 to 10, and both
 * temporary files are deleted whatever the outcome.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

using DORDANOR.Model.Databases;
using DORDANOR.data;
using DORDANOR.Utils.Converters;
using DORDANOR.Utils.Files;


namespace DORDANOR.Controllers.Course.Synchronization
{
    class KnowledgeBaseCourseSynchronizationDataController : SynchronizationDataController
    {

        public KnowledgeBaseCourseSynchronizationDataController(MainController ctrl) : base(ctrl) {}

        /// <summary>
        /// Adds nothing of its own; all per-user state changes are left to the base class.
        /// </summary>
        public override void SwitchUser(int userId)
        {
            base.SwitchUser(userId);
        }

        /// <summary>
        /// Runs one synchronization pass and reports only through progress, never by throwing.
        /// Errors end with Status ERROR and an HTTP-style StatusCode, and success ends with
        /// COMPLETED.
        /// </summary>
        protected override void SynchronizeContentWorker(int courseId, SYNC_MODE mode, SynchronizationProgress progress, CancellationToken cancell) 
        {
            // Resets progress to 0 of 10 steps with an OK code, so a reused progress object does
            // not show values from an earlier run.
            progress.StepsDone = 0;
            progress.StepsTotal = 10;
            progress.Status = SYNCHRONIZATION_STATUS.DOWNLOADING;
            progress.StatusCode = HttpStatusCode.OK;

            LearnedCourse lc = ctrl.Course.LearnedCourses.LcCollection.Get(courseId);
            // An unknown course id ends the run as NotFound before any network call or temporary
            // file is made.
            if (lc == null)
            {
                progress.Status = SYNCHRONIZATION_STATUS.ERROR;
                progress.StatusCode = HttpStatusCode.NotFound;
                return;
            }
            if (lc.SynchronizedTimeZone != TimeZoneInfo.Local.Id) 
            {
                // For two differently operating timezones the time comparison
                // wouldn't work, so do full sync if timezone has changed
                mode = SYNC_MODE.FULL;
            }

            progress.StepsDone = 1;

            string remoteXmlTempFilePath = string.Empty;
            string localXmlTempFilePath = string.Empty;

            // This moment is captured before any transfer and is stored as lc.Synchronized at the
            // end, so the next incremental run asks for changes from this instant onward.
            DateTime localDateTime = DateTimeConverter.RoundToMiliseconds(DateTime.Now); // round because we ignore miliseconds in database records
            // FULL, whether requested or forced by a time zone change, uses DateTime.MinValue so
            // every record counts as changed. The other modes send only records changed since the
            // last sync.
            DateTime dateFrom = mode == SYNC_MODE.FULL ? DateTime.MinValue : lc.Synchronized;

            try
            {
                progress.StepsDone = 2;

                SynchronizationInfo info = infoCtrl.GetInfo();

                SynchronizationCourseInfo remoteCourseInfo = info.CourseInfos.Get(lc.Guid);
                // Offset is server time minus local time. For example, server 12:00:05 and local
                // 12:00:00 give +5 s, and it is passed on so the remote and local times can be set
                // against each other.
                TimeSpan offset = info.ServerDate.Subtract(localDateTime);

                progress.StepsDone = 3;

                // Turns the server clear date into local time. With offset +5 s, a remote 12:00:05
                // becomes 12:00:00. A null course info makes the lifted comparison false and
                // yields MinValue, so no reset follows.
                DateTime remoteClearDate = remoteCourseInfo?.ClearDate > DateTime.MinValue ? remoteCourseInfo.ClearDate.Subtract(offset) : DateTime.MinValue;
                // A reset happens only if the course was cleared on the server after this device
                // last synchronized; older clears were already applied.
                if (remoteClearDate > lc.Synchronized) 
                {
                    ctrl.Course.LearnedCourses.Learn.Progress.Reset(lc, remoteClearDate);
                    progress.LearnProgressReset = true;
                }

                progress.StepsDone = 4;

                // In PUSH mode, or when the server does not know the course, no remote file is
                // fetched and the path stays empty.
                if (remoteCourseInfo != null && mode != SYNC_MODE.PUSH) 
                {
                    remoteXmlTempFilePath = GetRemoteXmlFile(remoteCourseInfo.Guid, dateFrom, offset);
                }

                progress.StepsDone = 5;

                // The local change file is built in every mode, including when nothing was
                // downloaded.
                localXmlTempFilePath = GenerateXmlFile(lc, dateFrom, offset);

                progress.StepsDone = 6;

                // ResetContent in StatusCode tells the caller that server changes were written
                // into the local database.
                if (remoteCourseInfo != null && !XmlTagParser.IsEmpty(remoteXmlTempFilePath))
                {
                    SynchronizeDatabase(lc, remoteXmlTempFilePath, offset);

                    progress.StatusCode = HttpStatusCode.ResetContent;
                    progress.NewItemsReceived = true;
                }

                progress.StepsDone = 7;

                if (!XmlTagParser.IsEmpty(localXmlTempFilePath))
                {
                    // The upload happens after the import, so a failed import throws first and
                    // nothing local is sent in that run.
                    PutLocalXmlFile(lc.Guid, lc.Type, localXmlTempFilePath);
                    progress.NewItemsSent = true;
                }

                progress.StepsDone = 8;

                // Reloads the record before changing it, so Update writes the time stamp over the
                // row as the import left it rather than over the copy read before the import.
                lc.Load(lc.UserId, lc.CourseId);
                lc.Synchronized = localDateTime;
                lc.SynchronizedTimeZone = TimeZoneInfo.Local.Id;
                lc.Update();

                progress.StepsDone = 9;

                // This runs only after the new time stamp is saved; an exception before it skips
                // both steps.
                RemoveSynchronizedData(lc, mode);

                progress.Status = SYNCHRONIZATION_STATUS.COMPLETED;

                progress.StepsDone = 10;
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.ProtocolError)
            {
                progress.Status = SYNCHRONIZATION_STATUS.ERROR;
                progress.StatusCode = (e.Response as HttpWebResponse).StatusCode;
            }
            catch (Exception e)
            {
                progress.Status = SYNCHRONIZATION_STATUS.ERROR;
                progress.StatusCode = HttpStatusCode.InternalServerError;
                Txt.logException(e);
            }
            finally
            {
                // An empty path, left when a step was skipped or failed early, makes File.Exists
                // return false, so only files that were really created are deleted.
                if (File.Exists(remoteXmlTempFilePath))
                {
                    File.Delete(remoteXmlTempFilePath);
                }
                if (File.Exists(localXmlTempFilePath))
                {
                    File.Delete(localXmlTempFilePath);
                }
            }
        }

        /// <summary>
        /// Imports the remote change file into the local database. Content tables are handled
        /// first, then the learning-state tables, all through databaseCtrl.
        /// </summary>
        protected override void SynchronizeDatabase(LearnedCourse lc, string remoteXmlPath, TimeSpan offset) 
        {
            // A missing course or file is a silent no-op, so the tables are left untouched.
            if (lc == null || remoteXmlPath == null || !File.Exists(remoteXmlPath))
            {
                return;
            }

            IDatabaseProvider dbProvider = Database.GetProvider();

            try 
            {
                // All table updates share one transaction, so a failure in any of them leaves none
                // applied.
                dbProvider.BeginTransaction();

                databaseCtrl.SynchronizeCourses(lc, remoteXmlPath, offset);
                databaseCtrl.SynchronizePages(lc, remoteXmlPath, offset);
                databaseCtrl.SynchronizePagesContent(lc, remoteXmlPath, offset);
                databaseCtrl.SynchronizePagesInteraction(lc, remoteXmlPath, offset);
                databaseCtrl.SynchronizeSynchronizationFiles(lc, remoteXmlPath, offset);
                databaseCtrl.SynchronizeNotes(lc, remoteXmlPath, offset);
                databaseCtrl.SynchronizeLearnedCoursesConfiguration(lc, remoteXmlPath, offset);
                databaseCtrl.SynchronizeLearnedPagesConfiguration(lc, remoteXmlPath, offset);
                databaseCtrl.SynchronizeCalendarDays(lc, remoteXmlPath, offset);

                databaseCtrl.SynchronizeLearnedCourse(lc, remoteXmlPath, offset);
                databaseCtrl.SynchronizeLearnedPages(lc, remoteXmlPath, offset);
                databaseCtrl.SynchronizeRepetitions(lc, remoteXmlPath, offset);
                databaseCtrl.SynchronizeDrills(lc, remoteXmlPath, offset);
                
                dbProvider.CommitTransaction();
            }
            catch 
            {
                // Rolls back and throws again so SynchronizeContentWorker reports the failure as
                // an error.
                dbProvider.RollbackTransaction();
                throw;
            }
            finally 
            {
                // The provider is closed on success and on failure alike.
                dbProvider.Close();
            }
        }

        /// <summary>
        /// Writes the local changes since from into a new temporary XML file wrapped in one
        /// synchronization/course envelope and returns its path. A null course returns an empty
        /// string and creates no file.
        /// </summary>
        protected override string GenerateXmlFile(LearnedCourse lc, DateTime from, TimeSpan offset)
        {
            if (lc == null)
            {
                return string.Empty;
            }

            // Each call makes a new temporary file, and the caller must delete it.
            using (FileStream file = new FileStream(FileHelper.GetTempFilePath(), FileMode.Create))
            using (StreamWriter sw = new StreamWriter(file))
            {
                sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                sw.WriteLine("<synchronization xmlns=\"http://coursesync.example/synchronization/1.0\">");
                sw.WriteLine($"<course course-id=\"{lc.Guid}\">");
                
                sw.WriteLine(xmlCtrl.GeneratePrivateCourseTag(lc.CourseId, from, offset));
                sw.WriteLine(xmlCtrl.GeneratePrivatePageTags(lc.CourseId, from, offset));
                sw.WriteLine(xmlCtrl.GeneratePrivatePageContentTags(lc.CourseId, from, offset));

                sw.WriteLine(xmlCtrl.GenerateLearnedCourseTag(lc.CourseId, from, offset));
                sw.WriteLine(xmlCtrl.GenerateLearnedPageTags(lc.CourseId, from, offset));
                sw.WriteLine(xmlCtrl.GenerateRepetitionTags(lc.CourseId, from, offset));
                sw.WriteLine(xmlCtrl.GenerateDrillTags(lc.CourseId, from, offset));

                sw.WriteLine(xmlCtrl.GenerateSynchronizationFileTags(lc.CourseId, from, offset));
                sw.WriteLine(xmlCtrl.GenerateNoteTags(lc.CourseId, from, offset));
                sw.WriteLine(xmlCtrl.GenerateLearnedCourseConfigurationTags(lc.CourseId, from, offset));
                sw.WriteLine(xmlCtrl.GenerateLearnedPageConfigurationTags(lc.CourseId, from, offset));
                sw.WriteLine(xmlCtrl.GenerateCalendarDayTags(lc.CourseId, from, offset));

                sw.WriteLine(xmlCtrl.GenerateRepetitionHistoryTags(lc.CourseId, from, offset));

                sw.WriteLine("</course>");
                sw.WriteLine("</synchronization>");
                sw.Flush();

                // FileStream.Name is the file's path. The streams are flushed and closed when the
                // using blocks end, before the caller reads the file.
                return file.Name;
            }
        }
    }
}
