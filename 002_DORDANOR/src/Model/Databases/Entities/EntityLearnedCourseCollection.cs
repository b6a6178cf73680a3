/*
 * Loads all LearnedCourses rows of one user, fixed at construction, into EntityLearnedCourse
 * objects. Load clears the list first and yields an empty collection for a non-positive user id.
 * Binary optional-record data is copied into a byte array sized from the blob length that the
 * query returns.
 */
using System;
using System.Data;
using DORDANOR.Controllers;
using DORDANOR.data.course;

namespace DORDANOR.Model.Databases.Entities
{
	/// <summary>
	/// Collection of learned courses.
	/// </summary>
	public class EntityLearnedCourseCollection : EntityCollection<EntityLearnedCourse>
	{
		/// <summary>
		/// Set only by the constructor; every loaded element receives this value because the query
		/// filters on it and does not select it.
		/// </summary>
		private int userId;
		
		
		/// <summary>
		/// User ID property.
		/// </summary>
		public int UserId {
			get {
				return userId;
			} 
		}
		
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="userId">User ID.</param>
		public EntityLearnedCourseCollection(int userId) : base()
		{
			this.userId = userId;
		}
		
		
		
		/// <summary>
		/// Loads entity collection.
		/// </summary>
		public override void Load()
		{
			Clear();
			
			if (userId <= 0)
				return;
			
			var provider = Database.GetProvider();
			const string query = "SELECT CourseId, TreeNumber, Today, TodayDone, LastPageNum, RequestedFI, " +
			                     " LENGTH(OptRec), OptRec, OptRecRev, Flags, Modified, Synchronized, SelectedUnitNum," +
			                     " Status, SynchronizedTimeZone FROM LearnedCourses WHERE UserId = $UserId";
			                     
			                     
			provider.PrepareQuery(query);
			provider.AddParam("UserId", userId, DbType.Int32);
			using(var records = provider.ExecuteReader()) {
				while (records.Read()) {
					
					// Construct entity instance
					var el = new EntityLearnedCourse();
					el.UserId = userId;
					el.CourseId = records.GetInt32(0);
					el.TreeNumber = records.GetInt16(1);
					el.Today = records.GetInt32(2);
					el.TodayDone = records.GetInt32(3);
					el.LastPageNum = records.GetInt32(4);
					el.RequestedFI = records.GetFloat(5);
					
					// Get optional records binary data (blob)s
					var len = records.GetInt32(6);
					if (len > 0) {
						el.OptRec = new byte[len];
						records.GetBytes(7, 0, el.OptRec, 0, el.OptRec.Length);
					}
					
					el.OptRecRev = records.GetInt64(8);
					el.Flags = records.GetInt32(9);
					el.Modified = records.GetDateTime(10);
					el.Synchronized = records.GetDateTime(11);
					el.SelectedUnitNum = records.GetInt32(12);
					// Status is stored as a 16-bit integer and cast to the enum without a range
					// check.
					el.Status = (DORDANOR.Controllers.Course.COURSE_STATUS) records.GetInt16(13);
					el.SynchronizedTimeZone = records.GetString(14);
					Add(el);
				}
			}
			
			provider.Close();
		}
	}
}
