using DORDANOR.Model.Databases.SQLiteProvider;

namespace DORDANOR.Model.Databases
{
	/// <summary>
	/// Gives the database provider; SQLiteDbSchema.Init must have set the file first.
	/// </summary>
	public static class Database
	{
		public static IDatabaseProvider GetProvider()
		{
			return SQLite.GetInstance();
		}
	}
}
