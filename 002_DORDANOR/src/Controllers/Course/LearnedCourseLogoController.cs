/*
 * Downloads a course logo from the SSO service and saves it into the course's storage. It renames
 * the learned course's Logo and saves the course only when the stored file name changes. A 404
 * response is ignored silently, and every other failure is logged and swallowed.
 */
using System.IO;
using System.Net;
namespace DORDANOR.Controllers.Course
{
    public class LearnedCourseLogoController : Controller
    {
        public LearnedCourseLogoController(MainController ctrl) : base(ctrl)
        {
        }
        public override void SwitchUser(int userId)
        {
            this.userId = userId;
        }
        /// <summary>
        /// Does nothing for a null course or an empty logo URL.
        /// </summary>
        public void Download(LearnedCourse lc, string logoUrl)
        {
            if (lc == null || string.IsNullOrEmpty(logoUrl))
            {
                return;
            }
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.UseDefaultCredentials = true;
                    client.Proxy = WebRequest.DefaultWebProxy;
                    // logoUrl is appended after a slash, so it is treated as a path relative to
                    // the service root.
                    string address = URLZoneConfiguration.SSO_SERVICE_URL + "/" + logoUrl;
                    byte[] bytes = client.DownloadData(address);
                    // An empty response body saves nothing and leaves the Logo unchanged.
                    if (bytes != null && bytes.Length != 0)
                    {
                        // Only the last path segment is kept, so "img/logos/a.png" is stored as
                        // "a.png".
                        string fileName = Path.GetFileName(logoUrl);
                        if (ctrl.Course.LearnedCourses.Storage.SaveFile(lc.CourseId, 0, bytes, fileName))
                        {
                            // Skips Update when the same file name is downloaded again.
                            if (fileName != lc.Logo)
                            {
                                lc.Logo = fileName;
                                lc.Update();
                            }
                        }
                    }
                }
            }
            catch (WebException ex) when (ex.Status == WebExceptionStatus.ProtocolError)
            {
                // A 404 means there is no logo to fetch; any other HTTP error status is logged.
                if (((HttpWebResponse)ex.Response).StatusCode != HttpStatusCode.NotFound)
                {
                    data.Txt.logException(ex);
                }
            }
            catch (System.Exception ex)
            {
                data.Txt.logException(ex);
            }
        }
    }
}
