/*
 * Units controller for public courses that only passes the main controller to
 * CourseUnitsController and adds no behaviour of its own.
 */
using DORDANOR.Global;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Utils;
using DORDANOR.Utils.Files;
using DORDANOR.Utils.Converters;
using System.Windows.Forms;

namespace DORDANOR.Controllers.Course
{
	/// <summary>
	/// Public course units controller.
	/// </summary>
	public class PublicCourseUnitsController : CourseUnitsController
	{
		public PublicCourseUnitsController(MainController ctrl)
			: base(ctrl)
		{ }
	}
}
