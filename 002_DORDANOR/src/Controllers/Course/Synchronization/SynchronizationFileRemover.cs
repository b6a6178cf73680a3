using DORDANOR.Model.Databases.Entities;
using System.Net;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /// <summary>
    /// Removes a synchronization file from the local file system.
    /// This is actually a complement of <see cref="SynchronizationFileDownloader"/>.
    /// </summary>
    internal class SynchronizationFileRemover
    {
        /// <summary>
        /// Removes a synchronization file from the local file system.
        /// This is actually a complement of <see cref="SynchronizationFileDownloader"/>.
        /// </summary>
        /// <param name="userId">Id of the course learner.</param>
        /// <param name="storage">Storage controller of the target learned course.</param>
        /// <param name="file">The file to be removed.</param>
        /// <param name="statusCode">Status code (this is in accord with the complementary <see cref="SynchronizationFileDownloader"/>).</param>
        public void Remove(int userId, LearnedCourseStorageController storage, EntitySynchronizationFile file, out HttpStatusCode statusCode)
        {
            // The status is always OK; it exists only to match the downloader's signature.
            statusCode = HttpStatusCode.OK;
            if (storage == null || file == null) { return; }
            string path = SynchronizationFileHelper.GetLocalPath(userId, file);
            // An empty path means the file lies outside the course folder, so nothing is deleted.
            if (string.IsNullOrEmpty(path)) { return; }
            storage.RemoveFile(file.CourseId, path);
        }
    }
}
