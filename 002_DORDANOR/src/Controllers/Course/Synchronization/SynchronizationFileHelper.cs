using DORDANOR.Model.Databases.Entities;
using System.IO;
using System.Text.RegularExpressions;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /// <summary>
    /// Helper class for synchronization files.
    /// </summary>
    internal static class SynchronizationFileHelper
    {
        /// <summary>
        /// Gets the target local path of the synchronization file.
        /// </summary>
        /// <param name="userId">Id of the course learner.</param>
        /// <param name="file">The synchronization file for which to return path.</param>
        /// <returns>Returns the target local path of the file.</returns>
        public static string GetLocalPath(int userId, EntitySynchronizationFile file)
        {
            // An empty string means "no usable path", and every caller skips the file when it gets
            // one.
            if (file == null) { return string.Empty; }

            string localPath;
            if (file.Type == DORDANOR.data.course.COURSE_FILE_TYPE.NOTE_MEDIA)
            {
                localPath = GetNoteMediaLocalPath(userId, file.PageNumber, file.MediaId, Path.GetExtension(file.Url));
            }
            else
            {
                // Leading "/media/<digits>/" is stripped from the URL. For example,
                // "/media/12/img/a.png" becomes "img/a.png".
                localPath = Regex.Replace(file.Url, @"^/media/\d+/", string.Empty);
            }

            // A path that could leave the course folder is turned into the empty string, so it is
            // never read, written or deleted.
            return isWithinCourseFolder(localPath) ? localPath : string.Empty;
        }

        /// <summary>
        /// Checks that the relative path cannot lead out of the course folder.
        /// </summary>
        private static bool isWithinCourseFolder(string path)
        {
            // Empty paths, invalid characters and rooted paths are rejected outright.
            if (string.IsNullOrEmpty(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || Path.IsPathRooted(path))
            {
                return false;
            }
            // Both separators are checked, because either one can carry a ".." segment.
            foreach (string segment in path.Split('/', '\\'))
            {
                if (segment == "..") { return false; }
            }
            return true;
        }

        /// <summary>
        /// Gets the target local path of the synchronization file.
        /// </summary>
        /// <param name="userId">Id of the course learner.</param>
        /// <param name="pageNumber">Page number.</param>
        /// <param name="mediaId">Media id.</param>
        /// <param name="extension">Extension of the file.</param>
        /// <returns>Returns the target local path of the file.</returns>
        public static string GetNoteMediaLocalPath(int userId, int pageNumber, string mediaId, string extension)
        {
            // Note media lives per user and per page under media/notes.
            return $"media/notes/{userId}/{pageNumber}/{mediaId}{extension}";
        }
    }
}
