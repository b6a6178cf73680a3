/*
 * Builds course media paths from a course id plus a page number or file name, and returns an empty
 * string when the id or page is not positive or the name is empty.
 */
namespace DORDANOR.Controllers.Course
{
    internal static class CourseFilesPathHelper
    {
        public static string GetMediaMiscBackgroundPath(int courseId, int pageNumber)
        {
            if (courseId <= 0 || pageNumber <= 0)
            {
                return string.Empty;
            }
            // The page number is zero-padded to five digits, so course 7 and page 42 give
            // "media/7/misc/backgrounds/00042b.jpg".
            return string.Format("media/{0}/misc/backgrounds/{1:00000}b.jpg", courseId, pageNumber);
        }
        public static string GetMediaHtml5IndexPath(int courseId, int pageNumber)
        {
            if (courseId <= 0 || pageNumber <= 0)
            {
                return string.Empty;
            }
            // Same padding as the background path, so course 7 and page 42 give
            // "/media/7/html5/00042/index.html".
            return string.Format("/media/{0}/html5/{1:00000}/index.html", courseId, pageNumber);
        }
        public static string GetMediaPath(int courseId, string fileName)
        {
            if (courseId <= 0 || string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }
            return string.Format("/media/{0}/{1}", courseId, fileName);
        }
    }
}
