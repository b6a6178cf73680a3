/*
 * Loads the trees of one course from the Trees table into EntityTree objects; the course id is
 * fixed when the collection is built.
 */
using System;
using System.Data;
using DORDANOR.data.course;

namespace DORDANOR.Model.Databases.Entities
{
	/// <summary>
	/// Collection of trees.
	/// </summary>
	public class EntityTreeCollection : EntityCollection<EntityTree>
	{
		private int courseId;
		
		
		/// <summary>
		/// Course ID property accessor.
		/// </summary>
		public int CourseId {
			get {
				return courseId;
			} 
		}
		
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="courseId">Course ID.</param>
		public EntityTreeCollection(int courseId) : base()
		{
			this.courseId = courseId;
		}
		
		
		/// <summary>
		/// Loads collection.
		/// </summary>
		public override void Load()
		{
			Clear();
			
			// A non-positive course id leaves the collection empty without querying the database.
			if (courseId <= 0)
				return;
			
			const string query = "SELECT Number, Guid, Type, Name, IsDefault, Modified FROM Trees WHERE CourseId = $CourseId";
			IDatabaseProvider provider = Database.GetProvider();
			provider.PrepareQuery(query);
			provider.AddParam("CourseId", courseId, DbType.Int32);
			
			using(var records = provider.ExecuteReader()) {
				while (records.Read()) {
					var el = new EntityTree();
					// CourseId is not selected, so each tree takes the collection's id, which the
					// WHERE clause makes equal to the row's.
					el.CourseId = courseId;
					el.Number = records.GetInt16(0);
					el.Guid = records.GetString(1);
					el.Type = (TOC_TYPE) records.GetInt16(2);
					el.Name = records.GetString(3);
					// IsDefault is read with GetBoolean, and Type is cast to TOC_TYPE from a
					// 16-bit integer.
					el.IsDefault = records.GetBoolean(4);
					el.Modified = records.GetDateTime(5);
					
					Add(el);
				}
			}
			
			provider.Close();
		}
	}
}
