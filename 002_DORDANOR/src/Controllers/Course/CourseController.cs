/*
 * Keeps the shared course entity collection, loaded once when the controller is built, next to a
 * learned-course controller. User switches and disposal are passed on to that child controller.
 */
using System;
using DORDANOR.Model.Databases.Entities;

namespace DORDANOR.Controllers.Course
{
	/// <summary>
	/// Courses main controller.
	/// <para>DORDANOR courses.</para>
	/// </summary>
	public sealed class CourseController : Controller, IDisposable
	{
		private EntityCourseCollection ecCourses = null;
		private LearnedCourseController learnedCourseCtrl = null;

		/// <summary>
		/// Get global courses collection.
		/// </summary>
		public EntityCourseCollection EcCourses
		{
			get { return this.ecCourses; }
		}

		/// <summary>
		/// Get learned course controller.
		/// </summary>
		public LearnedCourseController LearnedCourses
		{
			get { return this.learnedCourseCtrl; }
		}

		#region Init

		public CourseController(MainController ctrl)
			: base(ctrl)
		{
			this.ecCourses = new EntityCourseCollection();
			// The collection is loaded in the constructor, so EcCourses already holds data when
			// the first caller reads it.
			this.ecCourses.Load();
			this.learnedCourseCtrl = new LearnedCourseController(ctrl);
		}

		public override void SwitchUser(int userId)
		{
			// Only the user id and the learned-course controller follow the user. The entity
			// course collection is not reloaded here.
			this.userId = userId;
			this.learnedCourseCtrl.SwitchUser(userId);
		}

		/// <summary>
		/// Only the learned-course controller is released. The entity collection is left as it is.
		/// </summary>
		public void Dispose()
		{
			if (this.learnedCourseCtrl != null) {
				this.learnedCourseCtrl.Dispose();
			}
		}
		#endregion
	}
}
