/*
 * Loads every row of the Courses table into EntityCourse objects, replacing whatever the
 * collection held. Unlike EntityCourse.Load, each value is assigned through the property setters,
 * so the setters' normalization applies.
 */
using System;
using System.Data;
using DORDANOR.Controllers;
using DORDANOR.data.course;

namespace DORDANOR.Model.Databases.Entities
{
	/// <summary>
	/// Courses entity collection type.
	/// </summary>
	public class EntityCourseCollection : EntityCollection<EntityCourse>
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public EntityCourseCollection() : base()
		{
		}
		
		
		/// <summary>
		/// Loads entity collection.
		/// </summary>
		public override void Load()
		{
			// Clearing first makes Load a full reload, so calling it twice does not duplicate
			// courses.
			Clear();
			
			var provider = Database.GetProvider();
			const string query = "SELECT Id, OwnerId, Guid, Version, Type, Path," +
			                     " Title, TitlePrefix, TitleSubtitle, " +
			                     " LangSource, LangTaught, CreateDate, Author, Translator, RightsOwner," +
			                     " Description, SubscribeDate, RequiredAppVersion," +
			                     " Flags, Logo, Modified, DefaultExerciseConfiguration FROM Courses";
			                     
			
			provider.PrepareQuery(query);
			using(var records = provider.ExecuteReader()) {
				while (records.Read()) {
					
					// Construct entity instance
					var el = new EntityCourse();
					// Assigning through the properties trims strings and clamps negative integers.
					// It also sets changed on any element whose values differ from the cleared
					// defaults, for example every element with a positive Id.
					el.Id = records.GetInt32(0);
					el.OwnerId = records.GetInt32(1);
					el.Guid = records.GetString(2);
					el.Version = new Version(records.GetString(3));
					el.Type = (COURSE_TYPE) records.GetInt16(4);
					el.Path = records.GetString(5);
					el.Title = records.GetString(6);
					el.TitlePrefix = records.GetString(7);
					el.TitleSubtitle = records.GetString(8);
					el.LangSource = records.GetInt16(9);
					el.LangTaught = records.GetInt16(10);
					el.CreateDate = records.GetDateTime(11);
					el.Author = records.GetString(12);
					el.Translator = records.GetString(13);
					el.RightsOwner = records.GetString(14);
					el.Description = records.GetString(15);
					el.SubscribeDate = records.GetDateTime(16);
					el.RequiredAppVersion = new Version(records.GetString(17));
					el.Flags = records.GetInt32(18);
					el.Logo = records.GetString(19);
					el.Modified = records.GetDateTime(20);
					el.DefaultExerciseConfiguration = records.GetString(21);
					Add(el);
				}
			}
			
			// The provider is closed only after the reader has been disposed at the end of the
			// using block.
			provider.Close();
		}
	}
}
