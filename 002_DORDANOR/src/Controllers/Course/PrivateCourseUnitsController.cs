/*
 * Uses CourseUnitsController unchanged, only passing the main controller to the base constructor.
 */
using DORDANOR.Model.Databases.Entities;

namespace DORDANOR.Controllers.Course
{
    public class PrivateCourseUnitsController : CourseUnitsController
    {
        public PrivateCourseUnitsController(MainController ctrl) : base(ctrl)
        {
        }
    }
}
