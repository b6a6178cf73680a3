using DORDANOR.Model.Databases.Entities;
using System.Collections.Generic;
using System.Linq;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /// <summary>
    /// A simple data container of synchronization files.
    /// </summary>
    internal class SynchronizationFilesData
    {
        /// <summary>
        /// Locally added files that have not been removed.
        /// </summary>
        public List<EntitySynchronizationFile> AddedFiles { get; }

        /// <summary>
        /// Files flagged as removed; this takes priority over Added.
        /// </summary>
        public List<EntitySynchronizationFile> RemovedFiles { get; }

        /// <summary>
        /// Files that are neither removed nor added.
        /// </summary>
        public List<EntitySynchronizationFile> DownloadFiles { get; }

        public SynchronizationFilesData()
        {
            AddedFiles = new List<EntitySynchronizationFile>();
            RemovedFiles = new List<EntitySynchronizationFile>();
            DownloadFiles = new List<EntitySynchronizationFile>();
        }

        /// <summary>
        /// Counts the total length of all synchronization files in bytes.
        /// </summary>
        /// <returns>Returns the total length of all synchronization files in bytes.</returns>
        public long CountTotalFilesLength()
        {
            // Removed files count toward the total as well, so the total covers all the work to be
            // done, not only the bytes transferred.
            return AddedFiles.Sum((EntitySynchronizationFile f) => f.Length)
                + RemovedFiles.Sum((EntitySynchronizationFile f) => f.Length)
                + DownloadFiles.Sum((EntitySynchronizationFile f) => f.Length);
        }
    }
}
