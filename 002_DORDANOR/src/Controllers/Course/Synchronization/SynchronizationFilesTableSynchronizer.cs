using DORDANOR.data.course;
using DORDANOR.Model.Databases.Entities;
using System;
using System.Collections.Generic;
using System.IO;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /// <summary>
    /// Synchronize synchronization files list from corresponding table in course package.
    /// </summary>
    internal class SynchronizationFilesTableSynchronizer : ITableSynchronizer
    {
        /// <summary>
        /// Target course learning data synchronization.
        /// </summary>
        /// <param name="lc">Current learned course info.</param>
        /// <param name="remoteXmlPath">Package data Xml path.</param>
        /// <param name="offset">Offset of modified date/time of downloaded course time.</param>
        public void Synchronize(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            // A null course means there is nothing to merge.
            if (lc == null) { return; }

            XmlTagCourseParser parser = new XmlTagCourseParser(remoteXmlPath, lc.Guid);

            IEnumerable<XmlTagSynchronizationFile> xFiles = parser.GetEnumerator<XmlTagSynchronizationFile>();

            foreach (XmlTagSynchronizationFile xFile in xFiles)
            {
                EntitySynchronizationFile file = new EntitySynchronizationFile();
                // File records are keyed by course and URL.
                bool contain = file.Load(lc.CourseId, xFile.Url);

                // check another possible name of the media
                if (!contain && xFile.Type == COURSE_FILE_TYPE.NOTE_MEDIA)
                {
                    // Note media may be stored under its local path instead of the URL, so both
                    // keys are tried before the file is treated as new.
                    string localPath = SynchronizationFileHelper.GetNoteMediaLocalPath(lc.UserId,
                        xFile.PageNumber, xFile.MediaId, Path.GetExtension(xFile.Url));
                    contain = file.Load(lc.CourseId, localPath);
                }

                // The remote time is shifted by the offset before the newest-change test.
                xFile.Modified = xFile.Modified.Add(offset);

                if (xFile.Modified > file.Modified)
                {
                    file.Type = xFile.Type;
                    file.PageNumber = xFile.PageNumber;
                    file.Hash = xFile.Hash;
                    file.Length = xFile.Length;
                    file.MediaId = xFile.MediaId;
                    file.Removed = xFile.Removed;
                    // Added is cleared because this record now reflects the server. Only locally
                    // added files keep Added set, which marks them for upload.
                    file.Added = false;
                    file.Modified = xFile.Modified;

                    if (contain)
                    {
                        file.Update();
                    }
                    else
                    {
                        file.CourseId = lc.CourseId;
                        file.Url = xFile.Url;
                        // A new record that is not removed is inserted only when the course does
                        // not already hold a file with the same hash, so no download is queued for
                        // it.
                        if (xFile.Removed || !fileExistsInCourse(lc.UserId, file))
                        {
                            file.Insert();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether the file with hash exists in course files.
        /// </summary>
        /// <param name="userId">Id of the course learner.</param>
        /// <param name="file">File to be checked.</param>
        /// <returns>True if exists, otherwise false.</returns>
        private bool fileExistsInCourse(int userId, EntitySynchronizationFile file)
        {
            // A file counts as present only when a course file exists at its local path and its
            // hash matches.
            string localPath = SynchronizationFileHelper.GetLocalPath(userId, file);
            EntityCourseFile cfile = new EntityCourseFile();
            return cfile.Load(file.CourseId, localPath) && cfile.Hash == file.Hash;
        }
    }
}
