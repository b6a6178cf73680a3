using DORDANOR.data;
using DORDANOR.data.course;
using DORDANOR.Model.Databases;
using DORDANOR.Utils.Converters;
using DORDANOR.Utils.Files;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /// <summary>
    /// Klasa instruująca synchronizację danych pomiędzy bazą lokalną, a odległą
    /// </summary>
    abstract class SynchronizationDataController : Controller, IDisposable
    {
        protected SynchronizationInfoController infoCtrl;
        protected SynchronizationXmlController xmlCtrl;
        protected SynchronizationDatabaseController databaseCtrl;
        protected SynchronizationDataRemover syncDataRemover;
        protected SynchronizationFilesController filesCtrl;
        protected SynchronizationContentController contentCtrl;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="ctrl">Główny kontroler</param>
        protected SynchronizationDataController(MainController ctrl) : base(ctrl)
        {
            infoCtrl = new SynchronizationInfoController(ctrl);
            xmlCtrl = new SynchronizationXmlController(ctrl);
            databaseCtrl = new SynchronizationDatabaseController(ctrl);
            syncDataRemover = new SynchronizationDataRemover();

            filesCtrl = new SynchronizationFilesController(ctrl);
            contentCtrl = new SynchronizationContentController(ctrl);
        }

        /// <summary>
        /// Przełącz na dane nowego użytkownika
        /// </summary>
        /// <param name="userId">Numer Id użytkownika</param>
        public override void SwitchUser(int userId)
        {
            // Stored before the child controllers switch, so all of them work for the same user.
            this.userId = userId;

            infoCtrl.SwitchUser(userId);
            xmlCtrl.SwitchUser(userId);
            filesCtrl.SwitchUser(userId);
            databaseCtrl.SwitchUser(userId);
            contentCtrl.SwitchUser(userId);
        }

        #region CONTENT
        /// <summary>
        /// Proces synchronizacji treści specyficzny dla danego typu kursu
        /// </summary>
        /// <param name="courseId">Numer Id kursu</param>
        /// <param name="mode">Tryb synchronizacji</param>
        /// <param name="progress">Postęp synchronizacji</param>
        protected abstract void SynchronizeContentWorker(int courseId, SYNC_MODE mode, SynchronizationProgress progress, CancellationToken cancell);

        /// <summary>
        /// Rozpocznij synchronizację treści kursu
        /// </summary>
        /// <param name="courseId">Numer Id kursu</param>
        /// <param name="mode">Tryb synchronizacji</param>
        public void StartSynchronizingContent(int courseId, SYNC_MODE mode)
        {
            // The course-type-specific worker is handed to contentCtrl, which runs it per course
            // with progress and cancellation.
            contentCtrl.Start(courseId, mode, SynchronizeContentWorker);
        }

        /// <summary>
        /// Zatrzymaj synchronizację treści kursu
        /// </summary>
        /// <param name="courseId">Numer Id kursu</param>
        public void StopSynchronizingContent(int courseId)
        {
            contentCtrl.Stop(courseId);
        }

        /// <summary>
        /// Czekaj na zakończenie synchronizacji treści
        /// </summary>
        /// <param name="courseId">Numer Id kursu</param>
        public void WaitSynchronizingContent(int courseId)
        {
            contentCtrl.Wait(courseId);
        }

        /// <summary>
        /// Pobierz postęp synchronizacji treści
        /// </summary>
        /// <param name="courseId">Numer Id kursu</param>
        /// <returns>Postęp synchronizacji treści</returns>
        public SynchronizationProgress GetSynchronizationProgress(int courseId)
        {
            return contentCtrl.GetProgress(courseId);
        }
        #endregion CONTENT

        #region FILES
        /// <summary>
        /// Czy synchronizacja plików jest wymagana
        /// </summary>
        /// <param name="courseId">Numer Id kursu</param>
        /// <returns>True jeśli synchronizacja plików jest wymagana; False w przeciwnym razie</returns>
        public bool IsSynchronizationFilesRequired(int courseId) { return filesCtrl.GetFilesCount(courseId) > 0; }

        /// <summary>
        /// Rozpocznij synchronizację plików kursu
        /// </summary>
        /// <param name="courseId">Numer Id kursu</param>
        public void StartSynchronizingFiles(int courseId)
        {
            filesCtrl.Start(courseId);
        }

        /// <summary>
        /// Zatrzymaj synchronizację plików kursu
        /// </summary>
        /// <param name="courseId">Numer Id kursu</param>
        public void StopSynchronizingFiles(int courseId)
        {
            filesCtrl.Stop(courseId);
        }

        /// <summary>
        /// Czekaj na zakończenie synchronizacji plików
        /// </summary>
        /// <param name="courseId">Numer Id kursu</param>
        public void WaitSynchronizingFiles(int courseId)
        {
            filesCtrl.Wait(courseId);
        }

        /// <summary>
        /// Pobierz postęp synchronizacji plików
        /// </summary>
        /// <param name="courseId">Numer Id kursu</param>
        /// <returns>Postęp synchronizacji plików</returns>
        public SynchronizationFilesProgress GetSynchronizationFilesProgress(int courseId)
        {
            return filesCtrl.GetProgress(courseId);
        }
        #endregion FILES

        /// <summary>
        /// Generuj plik z danymi z serwera
        /// </summary>
        /// <param name="guid">Guid kursu</param>
        /// <param name="from">Czas wskazujący, od którego pobierać plik</param>
        /// <param name="offset">Przesunięcie czasowe</param>
        public String GetRemoteXmlFile(String guid, DateTime from, TimeSpan offset)
        {
            // MinValue means a full download and is sent unchanged; a real time is converted to
            // the server's clock first.
            if (from > DateTime.MinValue) from = from.Add(offset);

            using (FileStream fs = new FileStream(FileHelper.GetTempFilePath(), FileMode.Create))
            {
                UserSession us = ctrl.User.Current;
                String deviceId = ctrl.UserDevice.GetDeviceId();
                // The response is streamed straight into the temporary file; the caller deletes
                // it.
                SynchronizableService.GETXml(us.UserId, us.SessionId, guid, deviceId, from, fs);

                return fs.Name;
            }
        }

        /// <summary>
        /// Wyślij lokalny plik na serwer
        /// </summary>
        /// <param name="guid">Guid kursu</param>
        /// <param name="type">Typ kursu</param>
        /// <param name="localXmlPath">Ścieżka pliku z danymi lokalnymi</param>
        public void PutLocalXmlFile(String guid, COURSE_TYPE type, String localXmlPath)
        {
            // A missing file means there is nothing to upload, and no request is made.
            if (localXmlPath == null || !File.Exists(localXmlPath)) return;

            using (FileStream fs = File.OpenRead(localXmlPath))
            {
                UserSession us = ctrl.User.Current;
                String deviceId = ctrl.UserDevice.GetDeviceId();
                SynchronizableService.PUTXml(us.UserId, us.SessionId, guid, deviceId, type, fs);
            }
        }

        /// <summary>
        /// Usuwanie zsynchronizowanych danych
        /// </summary>
        /// <param name="lc">Kurs</param>
        /// <param name="mode">Tryb synchronizacji</param>
        public void RemoveSynchronizedData(LearnedCourse lc, SYNC_MODE mode)
        {            
            // Repetition history is removed in every mode because it has just been uploaded.
            syncDataRemover.RemoveSynchronizedRepetitionHistoryData(lc);

            // Notes and page configuration are removed only after a sync that also downloaded, so
            // copies still needed locally survive a push-only run.
            if (mode != SYNC_MODE.PUSH)
            {
                syncDataRemover.RemoveSynchronizedNotesData(lc);
                syncDataRemover.RemoveSynchronizedLearnedPagesConfigurationData(lc);
            }
        }

        #region ABSTRACT
        /// <summary>
        /// Synchronizuj bazę zdalną z bazą lokalną
        /// </summary>
        /// <param name="lc">Kurs</param>
        /// <param name="remoteXmlPath">Ścieżka pliku z danymi zdalnymi</param>
        /// <param name="offset">Przesunięcie czasowe</param>
        protected abstract void SynchronizeDatabase(LearnedCourse lc, String remoteXmlPath, TimeSpan offset);

        /// <summary>
        /// Generuj plik z danymi lokalnymi
        /// </summary>
        /// <param name="lc">Kurs</param>
        /// <param name="from">Czas wskazujący, od którego generować plik</param>
        /// <param name="offset">Przesunięcie czasowe</param>
        protected abstract String GenerateXmlFile(LearnedCourse lc, DateTime from, TimeSpan offset);
        #endregion ABSTRACT

        #region IDisposable
        /// <summary>
        /// Zwolnienie zasobów danej klasy
        /// </summary>
        public void Dispose()
        {                        
            // Only the files and content controllers are disposed here; the other helpers are not
            // disposed by this class.
            filesCtrl?.Dispose();     
            contentCtrl?.Dispose();
        }
        #endregion IDisposable
    }
}
