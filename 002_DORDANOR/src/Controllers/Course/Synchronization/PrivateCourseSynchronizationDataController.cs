/*
 * Synchronizes one private course between the local database and the server in a ten-step run that
 * reports its state through a SynchronizationProgress. SynchronizeContentWorker finds the course
 * and the server's info for it, works out the server clock offset, and resets learning progress
 * after a server-side clear. It then downloads remote changes and writes local changes to a
 * temporary XML file. SynchronizeDatabase merges the remote file in one transaction, the local
 * file is uploaded, and the course is stamped as synchronized. Both temporary files are deleted
 * when the worker ends. GenerateXmlFile writes course structure and content as well as learning
 * data, and creates no file for a course that is not private.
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
    /// w przypadku synchronizowania kursów prywatnych
    /// </summary>
    class PrivateCourseSynchronizationDataController : SynchronizationDataController
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="ctrl">Główny kontroler</param>
        public PrivateCourseSynchronizationDataController(MainController ctrl) : base(ctrl) { }

        /// <summary>
        /// Przełącz na dane nowego użytkownika
        /// </summary>
        /// <param name="userId">Numer Id użytkownika</param>
        public override void SwitchUser(int userId)
        {
            // Only forwards to the base, which hands the user id to five of its helper
            // controllers.
            base.SwitchUser(userId);
        }

        /// <summary>
        /// Proces synchronizacji treści dla kursów prywatnych
        /// </summary>
        /// <param name="courseId">Numer Id kursu</param>
        /// <param name="mode">Tryb synchronizacji</param>
        /// <param name="progress">Postęp synchronizacji</param>
        protected override void SynchronizeContentWorker(int courseId, SYNC_MODE mode, SynchronizationProgress progress, CancellationToken cancell)
        {
            // Ten steps in total. Each later increment moves StepsDone by one, and success sets it
            // straight to 10. StatusCode starts as OK and becomes ResetContent only when remote
            // items are merged.
            progress.StepsDone = 0;      progress.StepsTotal = 10;        progress.Status = SYNCHRONIZATION_STATUS.DOWNLOADING;     progress.StatusCode = HttpStatusCode.OK;
            LearnedCourse lc = ctrl.Course.LearnedCourses.LcCollection.Get(courseId);
            // An unknown course id ends the run before the try block, so no temporary file exists
            // yet. If the last synchronization ran under another time zone, the local-clock
            // Synchronized stamp is not trusted and the run is forced to FULL.
            if (lc == null) { progress.Status = SYNCHRONIZATION_STATUS.ERROR; progress.StatusCode = HttpStatusCode.NotFound; return; }
            else if (lc.SynchronizedTimeZone != TimeZoneInfo.Local.Id) mode = SYNC_MODE.FULL;
            progress.StepsDone++;

            string localXmlPath = String.Empty, remoteXmlPath = String.Empty;
            // This is taken before anything is downloaded or generated. Local changes made while
            // the run is in progress therefore get later times than the stamp saved at the end,
            // and the next run picks them up.
            DateTime now = DateTimeConverter.RoundToMiliseconds(DateTime.Now);
            // FULL starts from DateTime.MinValue, meaning the whole history. Other modes use the
            // stamp of the previous successful run.
            DateTime from = mode == SYNC_MODE.FULL ? DateTime.MinValue : lc.Synchronized;

            try
            {
                progress.StepsDone++;

                SynchronizationInfo info = infoCtrl.GetInfo();
                SynchronizationCourseInfo cInfo = info.CourseInfos.Get(lc.Guid);
                // Returning here, inside try, still runs the finally block.
                if (cInfo == null) { progress.Status = SYNCHRONIZATION_STATUS.ERROR; progress.StatusCode = HttpStatusCode.NotFound; return; }
                // This is server time minus local time. If the server reads 12:00:05 when local
                // now is 12:00:00, offset is +5 s, and server times are shifted back by 5 s to
                // become local times.
                TimeSpan offset = info.ServerDate.Subtract(now);

                progress.StepsDone++;

                // A ClearDate of MinValue means the server never cleared progress; it is kept as
                // MinValue so that subtracting a positive offset cannot underflow.
                DateTime clearDate = cInfo.ClearDate > DateTime.MinValue ? cInfo.ClearDate.Subtract(offset) : DateTime.MinValue;
                // Progress is reset only when the server cleared it after the last local
                // synchronization. With the offset above, a clear at server time 11:00:05 becomes
                // local 11:00:00 and triggers a reset if Synchronized is 10:30.
                if (clearDate > lc.Synchronized)
                {
                    ctrl.Course.LearnedCourses.Learn.Progress.Reset(lc, clearDate);
                    progress.LearnProgressReset = true;
                }

                progress.StepsDone++;

                // PUSH mode skips the download, so remoteXmlPath stays empty and no merge follows.
                if (mode != SYNC_MODE.PUSH) remoteXmlPath = GetRemoteXmlFile(cInfo.Guid, from, offset);
                
                progress.StepsDone++;

                // The local file is generated before the remote file is merged. It therefore
                // carries only local changes since from, not the items just downloaded.
                localXmlPath = GenerateXmlFile(lc, from, offset);
                
                progress.StepsDone++;

                if (!XmlTagParser.IsEmpty(remoteXmlPath))
                {
                    // If this throws, the transaction is rolled back and the exception reaches the
                    // catch blocks. The upload and the new Synchronized stamp are then skipped.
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

                // Reloads the course so that Update writes the new stamp onto whatever the merge
                // or the progress reset stored, not onto the copy read at the start.
                lc.Load(lc.UserId, lc.CourseId);
                lc.Synchronized = now; lc.SynchronizedTimeZone = TimeZoneInfo.Local.Id; lc.Update();

                progress.StepsDone++;

                // Runs only after the stamp is saved. In PUSH mode only repetition history is
                // removed; otherwise notes and learned page configuration are removed as well.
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
            // A missing course or file means nothing is merged, and no error is reported.
            if (lc == null || remoteXmlPath == null || !File.Exists(remoteXmlPath)) return;

            //transaction
            IDatabaseProvider dbProvider = Database.GetProvider();
            // All fourteen merge calls share one transaction. An exception in any of them rolls
            // back the earlier ones and is rethrown to the worker, and the provider is closed
            // either way.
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
            // A missing or non-private course returns an empty path, and no file is created.
            if (lc == null || !lc.IsPrivate) return String.Empty;

            String localXmlPath = FileHelper.GetTempFilePath();
            using (FileStream fs = new FileStream(localXmlPath, FileMode.Create))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    sw.WriteLine("<synchronization xmlns=\"http://learnsync.example/synchronization/1.0\">");

                    // Every fragment below uses the same course id, from and offset. Unlike the
                    // public controller, this one includes course, tree, tree node, page and page
                    // content tags.
                    sw.WriteLine("<course course-id=\"{0}\">", lc.Guid);
                    sw.WriteLine(xmlCtrl.GeneratePrivateCourseTag(lc.CourseId, from, offset));
                    sw.WriteLine(xmlCtrl.GeneratePrivateTreeTags(lc.CourseId, from, offset));
                    sw.WriteLine(xmlCtrl.GeneratePrivateTreeNodeTags(lc.CourseId, from, offset));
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

                    // Returning leaves both using blocks, which closes the file before the worker
                    // opens it for upload.
                    sw.Flush();
                    return fs.Name;
                }
            }
        }
    }
}
