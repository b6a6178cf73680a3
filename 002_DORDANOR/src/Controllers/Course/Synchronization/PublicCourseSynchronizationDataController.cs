/*
 * Synchronizes one public course between the local database and the server in a ten-step run
 * recorded in a SynchronizationProgress. The worker resolves the course and its server info,
 * derives the clock offset, and applies a server-side progress clear. It then downloads remote
 * changes, writes local changes to a temporary XML file, merges the remote file in a single
 * transaction, and uploads the local file. Finally it stamps the course with the start time of the
 * run. Unlike the private controller, GenerateXmlFile sends only the learner's own data and leaves
 * out course structure and content.
 */
using DORDANOR.data;
using DORDANOR.data.course;
using DORDANOR.Model.Databases;
using DORDANOR.Utils.Converters;
using DORDANOR.Utils.Files;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /// <summary>
    /// Klasa instruująca synchronizację danych pomiędzy bazą lokalną, a odległą
    /// w przypadku synchronizowania kursów publicznych
    /// </summary>
    class PublicCourseSynchronizationDataController : SynchronizationDataController
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="ctrl">Główny kontroler</param>
        public PublicCourseSynchronizationDataController(MainController ctrl) : base(ctrl) { }

        /// <summary>
        /// Przełącz na dane nowego użytkownika
        /// </summary>
        /// <param name="userId">Numer Id użytkownika</param>
        public override void SwitchUser(int userId)
        {
            // Only calls the base, which passes the user id on to five helper controllers.
            base.SwitchUser(userId);
        }

        /// <summary>
        /// Proces synchronizacji treści dla kursów publicznych
        /// </summary>
        /// <param name="courseId">Numer Id kursu</param>
        /// <param name="mode">Tryb synchronizacji</param>
        /// <param name="progress">Postęp synchronizacji</param>
        protected override void SynchronizeContentWorker(int courseId, SYNC_MODE mode, SynchronizationProgress progress, CancellationToken cancell)
        {
            // StepsDone counts up to StepsTotal, which is 10. OK stays the status code unless
            // remote items are merged or an error occurs.
            progress.StepsDone = 0;     progress.StepsTotal = 10;      progress.Status = SYNCHRONIZATION_STATUS.DOWNLOADING;      progress.StatusCode = HttpStatusCode.OK;
            LearnedCourse lc = ctrl.Course.LearnedCourses.LcCollection.Get(courseId);
            // The course is looked up before the try block, so an unknown id returns with NotFound
            // and no cleanup is needed. A change of local time zone since the last run turns any
            // mode into FULL.
            if (lc == null) { progress.Status = SYNCHRONIZATION_STATUS.ERROR; progress.StatusCode = HttpStatusCode.NotFound; return; }
            else if (lc.SynchronizedTimeZone != TimeZoneInfo.Local.Id) mode = SYNC_MODE.FULL;
            progress.StepsDone++;

            String localXmlPath = String.Empty, remoteXmlPath = String.Empty;
            // The end-of-run stamp is fixed here, before any transfer, so edits made during the
            // run fall after it and go out next time.
            DateTime now = DateTimeConverter.RoundToMiliseconds(DateTime.Now);
            // DateTime.MinValue asks for everything. Otherwise only changes after the last stamp
            // are exchanged.
            DateTime from = mode == SYNC_MODE.FULL ? DateTime.MinValue : lc.Synchronized;

            try
            {
                progress.StepsDone++;

                SynchronizationInfo info = infoCtrl.GetInfo();
                SynchronizationCourseInfo cInfo = info.CourseInfos.Get(lc.Guid);
                // An unknown course on the server ends the run with NotFound; the finally block
                // still runs.
                if (cInfo == null) { progress.Status = SYNCHRONIZATION_STATUS.ERROR; progress.StatusCode = HttpStatusCode.NotFound; return; }
                // A positive offset means the server clock is ahead. For example, server 08:00:10
                // against local 08:00:00 gives +10 s.
                TimeSpan offset = info.ServerDate.Subtract(now);

                progress.StepsDone++;

                // MinValue means no clear from the server; it is not shifted, which would
                // underflow for a positive offset.
                DateTime clearDate = cInfo.ClearDate > DateTime.MinValue ? cInfo.ClearDate.Subtract(offset) : DateTime.MinValue;
                // A clear newer than the last synchronization resets progress. With the +10 s
                // offset, a clear at server 07:45:10 maps to local 07:45:00, which is after a
                // Synchronized of 07:30.
                if (clearDate > lc.Synchronized)
                {
                    ctrl.Course.LearnedCourses.Learn.Progress.Reset(lc, clearDate);
                    progress.LearnProgressReset = true;
                }

                progress.StepsDone++;

                // No download in PUSH mode, so nothing is merged below.
                if (mode != SYNC_MODE.PUSH) remoteXmlPath = GetRemoteXmlFile(cInfo.Guid, from, offset);
                
                progress.StepsDone++;

                // Built before the merge so that it holds only the learner's local changes since
                // from.
                localXmlPath = GenerateXmlFile(lc, from, offset);

                progress.StepsDone++;

                if (!XmlTagParser.IsEmpty(remoteXmlPath))
                {
                    // A merge failure rolls back and skips the upload and the stamp update,
                    // because the exception goes to the catch blocks.
                    SynchronizeDatabase(lc, remoteXmlPath, offset);
                    progress.StatusCode = HttpStatusCode.ResetContent;
                    progress.NewItemsReceived = true;
                }

                progress.StepsDone++;

                if (!XmlTagParser.IsEmpty(localXmlPath))
                {
                    PutLocalXmlFile(cInfo.Guid, cInfo.Type, localXmlPath);
                    progress.NewItemsSent = true;
                }

                progress.StepsDone++;

                // Reloaded so that the saved stamp does not overwrite what the merge or the reset
                // stored.
                lc.Load(lc.UserId, lc.CourseId);
                lc.Synchronized = now; lc.SynchronizedTimeZone = TimeZoneInfo.Local.Id; lc.Update();

                progress.StepsDone++;

                // Repetition history is always removed here; notes and learned page configuration
                // are removed only when the mode is not PUSH.
                RemoveSynchronizedData(lc, mode);
                
                progress.Status = SYNCHRONIZATION_STATUS.COMPLETED;
                progress.StepsDone = 10;
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.ProtocolError) { progress.Status = SYNCHRONIZATION_STATUS.ERROR; progress.StatusCode = (e.Response as HttpWebResponse).StatusCode; }            
            catch (Exception e) { progress.Status = SYNCHRONIZATION_STATUS.ERROR; progress.StatusCode = HttpStatusCode.InternalServerError; Txt.logException(e); }
            finally { if (File.Exists(remoteXmlPath)) File.Delete(remoteXmlPath); if (File.Exists(localXmlPath)) File.Delete(localXmlPath); }
        }

        /// <summary>
        /// Synchronizuj bazę zdalną z bazą lokalną
        /// </summary>
        /// <param name="lc">Kurs</param>
        /// <param name="remoteXmlPath">Ścieżka pliku z danymi zdalnymi</param>
        /// <param name="offset">Przesunięcie czasowe</param>
        protected override void SynchronizeDatabase(LearnedCourse lc, String remoteXmlPath, TimeSpan offset)
        {
            // Silently does nothing without a course or an existing file.
            if (lc == null || remoteXmlPath == null || !File.Exists(remoteXmlPath)) return;

            //transaction
            IDatabaseProvider dbProvider = Database.GetProvider();
            // The fourteen calls succeed or fail together. The rollback rethrows so the worker
            // reports ERROR, and Close runs on both paths.
            try
            {
                dbProvider.BeginTransaction();

                databaseCtrl.SynchronizeCourses(lc, remoteXmlPath, offset);
                databaseCtrl.SynchronizeTrees(lc, remoteXmlPath, offset);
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
            catch { dbProvider.RollbackTransaction(); throw; }
            finally { dbProvider.Close(); }
            //transaction
        }

        /// <summary>
        /// Generuj plik z danymi lokalnymi
        /// </summary>
        /// <param name="lc">Kurs</param>
        /// <param name="from">Czas wskazujący, od którego generować plik</param>
        /// <param name="offset">Przesunięcie czasowe</param>
        protected override String GenerateXmlFile(LearnedCourse lc, DateTime from, TimeSpan offset)
        {
            // There is no private check here, so any found course gets a file.
            if (lc == null) return String.Empty;

            String localXmlPath = FileHelper.GetTempFilePath();
            using (FileStream fs = new FileStream(localXmlPath, FileMode.Create))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    sw.WriteLine("<synchronization xmlns=\"http://learnsync.example/synchronization/1.0\">");

                    // Only learner data follows, each fragment built from the same course id, from
                    // and offset.
                    sw.WriteLine("<course course-id=\"{0}\">", lc.Guid);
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

                    // The return disposes the writer and stream, closing the file before it is
                    // read for upload.
                    sw.Flush();
                    return fs.Name;
                }
            }            
        }
    }
}
