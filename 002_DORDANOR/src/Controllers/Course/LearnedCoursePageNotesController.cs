/*
 * Manages one note per user, course and page, plus numbered media files stored under
 * media/notes/{userId}/{page}/. Notes are soft-deleted through a Removed flag, and a removed note
 * counts as absent for reads, updates and media operations; POST is the only path that revives
 * one. Every media change writes the file through Storage and records a matching
 * EntitySynchronizationFile row with Added/Removed flags, hash, length and media number. Note rows
 * are keyed by the userId argument, while media directory lookups use the controller's userId
 * field set by SwitchUser.
 */
using DORDANOR.data;
using DORDANOR.data.course;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Utils.Converters;
using System;
using System.Collections.Generic;
using System.IO;

namespace DORDANOR.Controllers.Course
{
    public class LearnedCoursePageNotesController : Controller 
    {
        public LearnedCoursePageNotesController(MainController ctrl) : base(ctrl)
        { }

        public override void SwitchUser(int userId)
        {
            this.userId = userId;
        }

        public JPageNote GetApiUsersCoursesPagesNote(int userId, int courseId, int pageNum)
        {
            EntityNote entity = new EntityNote();

            // A note that is missing or marked Removed gives null.
            if (!entity.Load(userId, courseId, pageNum) || entity.Removed)
                return null;

            JPageNote jnote = new JPageNote();
            jnote.id = entity.Id;
            jnote.content = entity.Content;
            // ToShortDateString formats the date using the current culture.
            jnote.modified = entity.Modified.ToShortDateString();

            List<EntityCourseFile> mediaFiles = getNoteMediaFiles(courseId, pageNum);

            foreach (EntityCourseFile m in mediaFiles)
            {
                int number = 0;
                // The media number is the file name without its extension, so "3.jpg" gives 3. A
                // non-numeric name parses to 0 and is skipped below.
                int.TryParse(Path.GetFileNameWithoutExtension(m.Path), out number);

                JPageNoteMedia jmedia = new JPageNoteMedia();
                jmedia.number = number;
                // The returned path puts media/{courseId}/ in front of the stored relative path.
                jmedia.path = string.Format("media/{0}/{1}", courseId, m.Path);

                if (jmedia.number > 0)
                    jnote.media.Add(jmedia);
            }

            return jnote;
        }

        public JPageNewNoteRes PostApiUsersCoursesPagesNote(int userId, int courseId, int pageNum, JPageNewNoteReq noteReq, bool newMedia)
        {
            if (noteReq == null)
                return null;

            // Empty content is accepted only when new media is requested.
            if (string.IsNullOrEmpty(noteReq.content) && !newMedia)
                return null;

            EntityNote entity = new EntityNote();
            // This is an upsert, and setting Removed to false revives a note that was
            // soft-deleted.
            bool isExisting = entity.Load(userId, courseId, pageNum);

            entity.UserId = userId;
            entity.CourseId = courseId;
            entity.PageNumber = pageNum;
            entity.Content = noteReq.content;
            entity.Removed = false;
            entity.Modified = DateTime.Now;

            if (isExisting)
                entity.Update();
            else
            {
                entity.Insert();
                // The row is reloaded after Insert so that entity.Id is read back from the stored
                // row.
                entity.Load(userId, courseId, pageNum);
            }

            JPageNewNoteRes res = new JPageNewNoteRes()
            {
                id = entity.Id,
                newMediaId = newMedia ? getNextMediaNumber(entity.CourseId, entity.PageNumber) : 0
            };

            return res;
        }

        public JPageNewNoteRes PutApiUsersCoursesPagesNote(int userId, int courseId, int pageNum, JPageNewNoteReq noteReq, bool newMedia)
        {
            // Unlike POST, empty content is rejected even when new media is requested; null
            // content passes this check.
            if (noteReq == null || noteReq.content == string.Empty)
                return null;

            EntityNote entity = new EntityNote();

            // PUT never creates or revives a note, so a missing or removed note gives null.
            if (!entity.Load(userId, courseId, pageNum) || entity.Removed)
                return null;

            entity.UserId = userId;
            entity.CourseId = courseId;
            entity.PageNumber = pageNum;
            entity.Content = noteReq.content;
            entity.Removed = false;
            entity.Modified = DateTime.Now;

            // Update's boolean result decides whether a response is produced or null is returned.
            if (entity.Update())
            {
                JPageNewNoteRes res = new JPageNewNoteRes()
                {
                    id = entity.Id,
                    newMediaId = newMedia ? getNextMediaNumber(entity.CourseId, entity.PageNumber) : 0
                };

                return res;
            }
            else
                return null;
        }

        public bool DeleteApiUsersCoursesPagesNote(int userId, int courseId, int pageNum)
        {
            EntityNote entity = new EntityNote();
            bool result = entity.Load(userId, courseId, pageNum);

            // Deleting a note that is missing or already removed returns false.
            if (!result || entity.Removed)
                return false;

            IDatabaseProvider provider = Database.GetProvider();

            try
            {
                // Marking the note removed and recording every media removal share one try block;
                // an exception rolls back and is rethrown, and the provider is closed in every
                // case.
                provider.BeginTransaction();

                entity.Removed = true;
                entity.Modified = DateTime.Now;
                entity.Update();

                List<EntityCourseFile> mediaFiles = getNoteMediaFiles(courseId, pageNum);

                foreach (EntityCourseFile m in mediaFiles)
                {
                    int number = 0;
                    int.TryParse(Path.GetFileNameWithoutExtension(m.Path), out number);

                    ctrl.Course.LearnedCourses.Storage.RemoveFile(courseId, m.Path);

                    EntitySynchronizationFile entityFile = new EntitySynchronizationFile();
                    // result is reused here to pick Update or Insert for the synchronization row
                    // at this path.
                    result = entityFile.Load(courseId, m.Path);

                    entityFile.CourseId = courseId;
                    entityFile.Url = m.Path;
                    entityFile.Type = COURSE_FILE_TYPE.NOTE_MEDIA;
                    entityFile.PageNumber = pageNum;
                    entityFile.Hash = m.Hash;
                    entityFile.Length = m.Length;
                    entityFile.MediaId = number.ToString();
                    entityFile.Removed = true;
                    entityFile.Added = false;
                    entityFile.Modified = DateTime.Now;

                    if (result)
                        entityFile.Update();
                    else
                        entityFile.Insert();
                }

                provider.CommitTransaction();
                return true;
            }
            catch
            {
                provider.RollbackTransaction();
                throw;
            }
            finally
            {
                provider.Close();
            }
        }

        public bool PutApiUsersCoursesPagesNoteMedia(int userId, int courseId, int pageNum, int number, string fileName, byte[] bytes)
        {
            // The number must be positive and the file name and bytes non-empty, otherwise false
            // is returned before the note is loaded.
            if (string.IsNullOrEmpty(fileName) || number <= 0 || bytes == null || bytes.Length == 0)
                return false;

            EntityNote note = new EntityNote();
            bool result = note.Load(userId, courseId, pageNum);

            if (!result || note.Removed)
                return false;

            // With userId 7, page 12, number 3 and "photo.png", the url is media/notes/7/12/3.png.
            // getNoteMediaFiles lists with the controller's userId field, so it finds this file
            // only when that field equals the userId argument.
            string url = string.Format("media/notes/{0}/{1}/{2}{3}", userId, pageNum, number, Path.GetExtension(fileName));
            ctrl.Course.LearnedCourses.Storage.SaveFile(courseId, pageNum, bytes, url);

            string md5Hash = ctrl.Course.LearnedCourses.Storage.GetFileMD5(courseId, url);

            // An empty hash returns false before any synchronization row is written.
            if (md5Hash == string.Empty)
                return false;

            EntitySynchronizationFile entityFile = new EntitySynchronizationFile();
            result = entityFile.Load(courseId, url);

            entityFile.CourseId     = courseId;
            entityFile.Url          = url;
            entityFile.Type         = COURSE_FILE_TYPE.NOTE_MEDIA;
            entityFile.PageNumber   = pageNum;
            entityFile.Hash         = md5Hash;
            entityFile.Length       = bytes.Length;
            entityFile.MediaId      = number.ToString();
            entityFile.Removed      = false;
            entityFile.Added        = true;
            entityFile.Modified     = DateTime.Now;

            // The method's result is the Update or Insert result of the synchronization row.
            if (result)
                return entityFile.Update();
            else
                return entityFile.Insert();
        }

        public bool DeleteApiUsersCoursesPagesNoteMedia(int userId, int courseId, int pageNum, int mediaNumber)
        {
            EntityNote note = new EntityNote();
            bool result = note.Load(userId, courseId, pageNum);

            if (!result || note.Removed)
                return false;

            // The file is found by listing media/notes/{userId}/{page}/{mediaNumber} through the
            // controller's userId field; null means it was not found and false is returned.
            EntityCourseFile file = getNoteMediaFile(courseId, pageNum, mediaNumber);

            if (file == null)
                return false;

            ctrl.Course.LearnedCourses.Storage.RemoveFile(courseId, file.Path);
            
            EntitySynchronizationFile entityFile = new EntitySynchronizationFile();
            result = entityFile.Load(courseId, file.Path);

            entityFile.CourseId = courseId;
            entityFile.Url = file.Path;
            entityFile.Type = COURSE_FILE_TYPE.NOTE_MEDIA;
            entityFile.PageNumber = pageNum;
            entityFile.Hash = file.Hash;
            entityFile.Length = file.Length;
            entityFile.MediaId = mediaNumber.ToString();
            entityFile.Removed = true;
            entityFile.Added = false;
            entityFile.Modified = DateTime.Now;

            if (result)
                return entityFile.Update();
            else
                return entityFile.Insert();
        }

        private int getNextMediaNumber(int courseId, int pageNum)
        {
            // Starts at 0, so a page with no media gives 1. Files named 1.jpg and 4.png give 5,
            // and non-numeric names count as 0.
            int number = 0;
            List<EntityCourseFile> mediaFiles = getNoteMediaFiles(courseId, pageNum);

            foreach (EntityCourseFile m in mediaFiles)
            {
                int n = 0;
                int.TryParse(Path.GetFileNameWithoutExtension(m.Path), out n);
                number = Math.Max(number, n);
            }

            return number + 1;
        }

        private List<EntityCourseFile> getNoteMediaFiles(int courseId, int pageNum)
        {
            List<EntityCourseFile> mediaFiles = new List<EntityCourseFile>();
            // The directory uses the controller's userId field, not the userId argument of the
            // public methods.
            string dir = string.Format("media/notes/{0}/{1}", userId, pageNum);
            List<string> mFiles = ctrl.Course.LearnedCourses.Storage.GetFileList(courseId, pageNum, dir);

            foreach (string f in mFiles)
            {
                EntityCourseFile m = new EntityCourseFile();
                // Only listed paths that have a stored EntityCourseFile row are returned; other
                // paths are skipped.
                bool ok = m.Load(courseId, f);

                if (ok)
                    mediaFiles.Add(m);
            }

            return mediaFiles;
        }

        private EntityCourseFile getNoteMediaFile(int courseId, int pageNum, int mediaNumber)
        {
            string dir = string.Format("media/notes/{0}/{1}/{2}", userId, pageNum, mediaNumber);
            List<string> mFiles = ctrl.Course.LearnedCourses.Storage.GetFileList(courseId, pageNum, dir);

            foreach (string f in mFiles)
            {
                EntityCourseFile m = new EntityCourseFile();
                // Returns the first listed path that loads, or null when none does.
                if (m.Load(courseId, f))
                    return m;
            }

            return null;
        }

    }
}
