/*
 * Groups the four controllers that serve a private course behind the ILearnedCourseController
 * properties: units, pages, calendar and synchronization. Each is exposed through its base type.
 * The constructor builds all four with the same main controller. SwitchUser records the new user
 * and forwards it to each one, and Dispose releases only the synchronization controller.
 */
using DORDANOR.data.course;
using System;

namespace DORDANOR.Controllers.Course
{
    internal class PrivateCourseController : Controller, IDisposable, ILearnedCourseController
    {
        private PrivateCourseUnitsController unitsCtrl;
        private Synchronization.PrivateCourseSynchronizationController synchroCtrl;
        private PrivateCoursePagesController pagesCtrl;
        private PrivateCourseCalendarController calendarCtrl;

        public CourseUnitsController Units => unitsCtrl;
        public Synchronization.CourseSynchronizationController Synchronization => synchroCtrl;
        public CoursePagesController Pages => pagesCtrl;
        public CourseCalendarController Calendar => calendarCtrl;

        public PrivateCourseController(MainController ctrl) : base(ctrl)
        {
            unitsCtrl = new PrivateCourseUnitsController(ctrl);
            pagesCtrl = new PrivateCoursePagesController(ctrl);
            calendarCtrl = new PrivateCourseCalendarController(ctrl);
            synchroCtrl = new Synchronization.PrivateCourseSynchronizationController(ctrl);
        }

        /// <summary>
        /// Stores the id in the inherited field before forwarding, so this controller and its four
        /// parts agree on the current user.
        /// </summary>
        public override void SwitchUser(int userId)
        {
            this.userId = userId;
            unitsCtrl.SwitchUser(userId);
            pagesCtrl.SwitchUser(userId);
            calendarCtrl.SwitchUser(userId);
            synchroCtrl.SwitchUser(userId);
        }

        /// <summary>
        /// Only the synchronization controller is disposed; the other three parts are left as they
        /// are.
        /// </summary>
        public void Dispose()
        {
            synchroCtrl?.Dispose();
        }
    }
}
