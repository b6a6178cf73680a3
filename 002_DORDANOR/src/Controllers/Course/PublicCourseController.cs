/*
 * Public-course counterpart of the private course controller. It bundles the public units, pages,
 * calendar and synchronization controllers and exposes each through its base type. SwitchUser
 * stores the id and forwards it to all four in a fixed order. Dispose releases only the
 * synchronization controller.
 */
using DORDANOR.data.course;
using System;

namespace DORDANOR.Controllers.Course
{
    internal class PublicCourseController : Controller, IDisposable, ILearnedCourseController
    {
        private PublicCourseUnitsController unitsCtrl;
        private PublicCoursePagesController pagesCtrl;
        private PublicCourseCalendarController calendarCtrl;
        private Synchronization.PublicCourseSynchronizationController synchroCtrl;

        public CourseUnitsController Units => unitsCtrl;

        public CoursePagesController Pages => pagesCtrl;

        public CourseCalendarController Calendar => calendarCtrl;

        public Synchronization.CourseSynchronizationController Synchronization => synchroCtrl;

        public PublicCourseController(MainController ctrl) : base(ctrl)
        {
            unitsCtrl = new PublicCourseUnitsController(ctrl);
            pagesCtrl = new PublicCoursePagesController(ctrl);
            calendarCtrl = new PublicCourseCalendarController(ctrl);
            synchroCtrl = new Synchronization.PublicCourseSynchronizationController(ctrl);
        }

        /// <summary>
        /// Records the user here first, then passes it on so every part works for the same user.
        /// </summary>
        public override void SwitchUser(int userId)
        {
            this.userId = userId;
            unitsCtrl.SwitchUser(userId);
            pagesCtrl.SwitchUser(userId);
            calendarCtrl.SwitchUser(userId);
            synchroCtrl.SwitchUser(userId);
        }

        public void Dispose()
        {
            synchroCtrl?.Dispose();
        }
    }
}
