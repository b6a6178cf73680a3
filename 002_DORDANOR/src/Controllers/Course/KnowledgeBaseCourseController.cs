/*
 * Groups four feature controllers for the knowledge base course: units, pages, calendar and
 * synchronization. Each is built with the same main controller and kept on the current user by
 * SwitchUser. The API method looks up the knowledge base course in the learned course collection
 * and maps it to at most one JUserCourse response. Fields it has no source for get fixed defaults.
 * On Dispose only the synchronization controller is released.
 */
using System.Collections.Generic;
using DORDANOR.data.course;
using DORDANOR.Controllers.Course.Synchronization;
using DORDANOR.Utils.Converters;
using System;

namespace DORDANOR.Controllers.Course
{
	/// <summary>
	/// Knowledge base course controller.
	/// </summary>
	class KnowledgeBaseCourseController : Controller, ILearnedCourseController, IDisposable
	{
		// Resource units controller
		private KnowledgeBaseCourseUnitsController unitsCtrl = null;
		// Synchronization controller
		private KnowledgeBaseCourseSynchronizationController synchroCtrl = null;
		// Pages controller
		private KnowledgeBaseCoursePagesController pagesCtrl = null;
		// Calendar controller
		private KnowledgeBaseCourseCalendarController calendarCtrl = null;

		#region Properties

		/// <summary>
		/// Get units controller.
		/// </summary>
		public CourseUnitsController Units
		{
			// Each property returns the concrete child controller typed as its base class, so
			// callers only see the base API.
			get { return this.unitsCtrl; }
		}

		/// <summary>
		/// Get synchronization controller.
		/// </summary>
		public CourseSynchronizationController Synchronization
		{
			get { return this.synchroCtrl; }
		}

		/// <summary>
		/// Get pages controller.
		/// </summary>
		public CoursePagesController Pages
		{
			get { return this.pagesCtrl; }
		}

		/// <summary>
		/// Get calendar controller.
		/// </summary>
		public CourseCalendarController Calendar
		{
			get { return this.calendarCtrl; }
		}
		#endregion

		#region Init

		public KnowledgeBaseCourseController(MainController ctrl)
			: base(ctrl)
		{
			this.unitsCtrl = new KnowledgeBaseCourseUnitsController(ctrl);
			this.pagesCtrl = new KnowledgeBaseCoursePagesController(ctrl);
			this.calendarCtrl = new KnowledgeBaseCourseCalendarController(ctrl);
			this.synchroCtrl = new KnowledgeBaseCourseSynchronizationController(ctrl);
		}

		/// <summary>
		/// Every child controller gets the same user id. A child added in the constructor also
		/// needs a call here, or it keeps the old user.
		/// </summary>
		public override void SwitchUser(int userId)
		{
			this.userId = userId;
			this.unitsCtrl.SwitchUser(userId);
			this.pagesCtrl.SwitchUser(userId);
			this.calendarCtrl.SwitchUser(userId);
			this.synchroCtrl.SwitchUser(userId);
		}
		#endregion

		#region API

		/// <summary>
		/// Convert knowledge base course properties into API http response object.
		/// </summary>
		/// <returns></returns>
		public List<JUserCourse> ApiUsersCourses()
		{
			JUserCourse c = new JUserCourse();
			// The course is found through the main controller's course controller, in its learned
			// course collection. The lookup can return null.
			LearnedCourse lc = ctrl.Course.LearnedCourses.LcCollection.GetKnowledgeBaseCourse();
			if (lc != null) {
				c.id = lc.CourseId;
				c.guid = lc.Guid;
				c.ownerId = lc.OwnerId;
				// These fields have no counterpart on LearnedCourse, so they are filled with
				// constants: zero for ids, flags, languages and per-day counts, an empty
				// collection guid, and collection order 1.
				c.baseCourseId = 0;
				c.isMovie = 0;
				c.languageSource = 0;
				c.languageTaught = 0;
				c.author = lc.Author;
				c.collectionGuid = string.Empty;
				c.collectionOrder = 1;
				c.defaultLessonsPerDay = 0;
				c.defaultPagesPerDay = 0;
				c.rightsOwner = lc.RightsOwner;
				c.title = lc.Title;
				c.titlePrefix = lc.TitlePrefix;
				c.titleSubtitle = lc.TitleSubtitle;
				c.translator = lc.Translator;
				c.type = EnumStringConverter.ToString<COURSE_TYPE>(lc.Type);
				c.version = lc.Version.ToString();
				// CreateDate is converted to UTC before the Unix timestamp is taken, so a local
				// time and its UTC equivalent give the same value.
				c.createDate = (long)UnixTimeStamp.ToUnixTimeStamp(lc.CreateDate.ToUniversalTime());
			}
			// Returns a one-element list when the course exists and an empty list otherwise, never
			// null.
			return lc != null ? new List<JUserCourse>() { c } : new List<JUserCourse>();
		}

		#region IDisposable

		/// <summary>
		/// Only synchroCtrl is disposed. The units, pages and calendar controllers are not released
		/// here.
		/// </summary>
		public void Dispose()
		{
			if (this.synchroCtrl != null) {
				this.synchroCtrl.Dispose();
			}
		}
		#endregion
		#endregion
	}
}
