/*
 * Loads every row of the UserSessions table into EntityUserSession objects, with no filter and no
 * parameters, after clearing the list.
 */
using System.Data;
using DORDANOR.Controllers;
namespace DORDANOR.Model.Databases.Entities
{
	/// <summary>
	/// Sessions collection.
	/// </summary>
	public class EntityUserSessionCollection : EntityCollection<EntityUserSession>
	{

		/// <summary>
		/// Constructor.
		/// </summary>
		public EntityUserSessionCollection() : base()
		{ }
		
		
		/// <summary>
		/// Instructs object to load itself.
		/// </summary>
		public override void Load()
		{
			Clear();
			
			var provider = Database.GetProvider();
			var query = "SELECT Id, UserId, UserName, UserEmail FROM UserSessions";
			// With nothing to bind, the SQL goes straight to ExecuteReader instead of through
			// PrepareQuery; the session Id is text, read with GetString.
			using (var records = provider.ExecuteReader(query)) {
				while (records.Read()) {
					var el = new EntityUserSession();
					el.Id = records.GetString(0);
					el.UserId = records.GetInt32(1);
					el.UserName = records.GetString(2);
					el.UserEmail = records.GetString(3);
					Add(el);
				}
			}
			
			provider.Close();
		}
	}
}
