/*
 * Calendar controller for public courses that adds nothing to its base. Its constructor and user
 * switch only forward to CourseCalendarController.
 */
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;

namespace DORDANOR.Controllers.Course
{
	/// <summary>
	/// Public course calendar controller
	/// </summary>
	public class PublicCourseCalendarController : CourseCalendarController
	{
		public PublicCourseCalendarController(MainController ctrl)
			: base(ctrl)
		{ }

		public override void SwitchUser(int userId)
		{
			base.SwitchUser(userId);
		}
	}
}
