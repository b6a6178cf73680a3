using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;
using System;
using System.Data;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /// <summary>
    /// Encapsulates database checks of synchronization files.
    /// </summary>
    internal class SynchronizationFileDatabaseChecker
    {
        /// <summary>
        /// Gets data about synchronization files of the target course.
        /// This checks database records.
        /// </summary>
        /// <param name="courseId">Id of the target course.</param>
        /// <returns>Returns the synchronization files data.</returns>
        public SynchronizationFilesData GetSynchronizationFiles(int courseId)
        {
            IDatabaseProvider provider = Database.GetProvider();
            // Rows are ordered by Type, so each list comes out grouped by file type.
            provider.PrepareQuery("SELECT Url, Type, PageNumber, MediaId, Hash, Length, Removed, Added, Modified FROM SynchronizationFiles WHERE CourseId = $CourseId ORDER BY Type");
            provider.AddParam("CourseId", courseId, DbType.Int32);

            SynchronizationFilesData files = new SynchronizationFilesData();
            using (IDataReader reader = provider.ExecuteReader())
            {
                while (reader.Read())
                {
                    EntitySynchronizationFile file = new EntitySynchronizationFile();
                    file.CourseId = courseId;
                    file.Url = reader.GetString(0);
                    file.Type = (DORDANOR.data.course.COURSE_FILE_TYPE)reader.GetInt16(1);
                    file.PageNumber = reader.GetInt32(2);
                    file.MediaId = reader.GetString(3);
                    file.Hash = reader.GetString(4);
                    file.Length = reader.GetInt64(5);
                    file.Removed = reader.GetBoolean(6);
                    file.Added = reader.GetBoolean(7);
                    file.Modified = reader.GetDateTime(8);

                    // Removed wins over Added, so a file added and then removed is only deleted,
                    // never uploaded.
                    if (file.Removed)
                    {
                        files.RemovedFiles.Add(file);
                    }
                    else
                    {
                        if (file.Added)
                        {
                            files.AddedFiles.Add(file);
                        }
                        else
                        {
                            files.DownloadFiles.Add(file);
                        }
                    }
                }
            }
            return files;
        }

        /// <summary>
        /// Counts the synchronization files for the target course.
        /// </summary>
        /// <param name="courseId">Id of the target course.</param>
        /// <returns>Returns the count of the synchronization files.</returns>
        public int GetSynchronizationFilesCount(int courseId)
        {
            return Database.GetProvider().ExecuteInt(
                string.Format("SELECT COUNT(*) FROM SynchronizationFiles WHERE CourseId = {0}", courseId)
                );
        }

        /// <summary>
        /// Sums the file length of all the files already stored in the course.
        /// </summary>
        /// <param name="courseId">Id of the target course.</param>
        /// <returns>In bytes.</returns>
        public long GetSynchronizationFilesBytesDone(int courseId)
        {
            // SUM returns NULL when there are no rows, which is reported as 0 bytes.
            using (IDataReader reader = Database.GetProvider().ExecuteReader(
                string.Format("SELECT SUM(Length) FROM CoursesFiles WHERE CourseId = {0}", courseId)))
            {
                if (reader.Read() && !reader.IsDBNull(0))
                {
                    return reader.GetInt64(0);
                }
            }
            return 0;
        }
    }
}
