/*
 * Bundles four per-user data controllers for learned courses, course access, branding and
 * notifications, all built from the same MainController. SwitchUser records the new user id here
 * and then hands it to each child, so one call moves all five objects to the same user.
 */
using System.Security.Cryptography;

using DORDANOR.Utils.Security.Cryptography;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Utils.Security.Cryptography;
using DORDANOR.Utils.Converters;


namespace DORDANOR.Controllers.Course
{
    public class OnlineDataController : Controller
    {
        public          OnlineLearnedCoursesDataController  LearnedCourses  { get; private set; }
        public          OnlineCoursesAccessDataController   CoursesAccess   { get; private set; }
        public          OnlineBrandingDataController        Branding        { get; private set; }
        public          OnlineNotificationsDataController   Notifications   { get; private set; }

        public OnlineDataController(MainController ctrl) 
            : base(ctrl) 
        {
            LearnedCourses = new OnlineLearnedCoursesDataController(ctrl);
            CoursesAccess  = new OnlineCoursesAccessDataController(ctrl);
            Branding       = new OnlineBrandingDataController(ctrl);
            Notifications  = new OnlineNotificationsDataController(ctrl);
        }

        /// <summary>
        /// The id is set on this controller before the children, in a fixed order. A child added
        /// later must also be switched here, or it keeps the previous user.
        /// </summary>
        public override void SwitchUser(int userId)
        {
            this.userId = userId;

            LearnedCourses.SwitchUser(userId);
            CoursesAccess.SwitchUser(userId);
            Branding.SwitchUser(userId);
            Notifications.SwitchUser(userId);
        }
    }
}
