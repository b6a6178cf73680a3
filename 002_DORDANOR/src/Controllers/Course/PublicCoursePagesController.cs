/*
 * Pages controller for public courses that runs search through its own search controller and turns
 * down every page write. Creating and updating pages return null, and deleting pages or saving and
 * deleting files return false.
 */
using DORDANOR.Controllers.Course.Search;
using DORDANOR.data;
using DORDANOR.Global;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Utils;
using DORDANOR.Utils.Converters;
using DORDANOR.Utils.Files;

namespace DORDANOR.Controllers.Course
{
	/// <summary>
	/// Public course pages controller.
	/// </summary>
	public class PublicCoursePagesController : CoursePagesController
	{
		// Search controller
		private PublicCoursePagesSearchController searchCtrl = null;

		#region Init

		public PublicCoursePagesController(MainController ctrl)
			: base(ctrl)
		{
			this.searchCtrl = new PublicCoursePagesSearchController(ctrl);
		}

		public override void SwitchUser(int userId)
		{
			// The base class is switched first, then the search controller, so both act for the
			// same user.
			base.SwitchUser(userId);
			this.searchCtrl.SwitchUser(userId);
		}
		#endregion

		#region API

		public override JPagesSearch GetApiUsersCoursesPagesSearch(int userId, int courseId, string phrase, int limit, int offset, string lang, bool matchcase, bool wholewords)
		{
			// All arguments go through unchanged. Paging, language and match options are handled
			// entirely by PublicCoursePagesSearchController.
			return this.searchCtrl.Search(userId, courseId, phrase, limit, offset, lang, matchcase, wholewords);
		}

		/// <summary>
		/// Null here means no page was created. Callers must check for null instead of expecting
		/// content.
		/// </summary>
		public override JPageNewContent PostApiUsersPages(int userId, string pageData, string contentType)
		{
			return null;
		}

		public override JPageNewContent PutApiUsersCoursesPages(int userId, int courseId, int pageNum, string contentType, string pageData)
		{
			return null;
		}

		public override bool DeleteApiUsersCoursesPages(int userId, int courseId, int pageNum)
		{
			return false;
		}

		public override bool PutApiUsersCoursesPagesFiles(int userId, int courseId, int pageNum, string mediaId, string fileName, byte[] bytes)
		{
			return false;
		}

		public override bool DeleteApiUsersCoursesPagesFiles(int userId, int courseId, int pageNum, string fileName)
		{
			return false;
		}
		#endregion
	}
}
