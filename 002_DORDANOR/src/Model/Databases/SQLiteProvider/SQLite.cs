using System;
using System.Data;
using System.Data.SQLite;

namespace DORDANOR.Model.Databases.SQLiteProvider
{
	/// <summary>
	/// IDatabaseProvider over System.Data.SQLite. Each thread gets its own provider and connection,
	/// so a transaction takes in every call its thread makes until Commit or Rollback. Parameters
	/// are named in SQL as $Name and added by Name.
	/// </summary>
	public class SQLite : IDatabaseProvider
	{
		public static string Path;
		/// <summary>
		/// Null or empty means the file has no password.
		/// </summary>
		public static string Password;

		[ThreadStatic]
		private static SQLite instance;

		private SQLiteConnection connection;
		private string connectionPath;
		private SQLiteCommand command;
		private SQLiteTransaction transaction;

		/// <summary>
		/// Opens the thread's connection if it is closed or was opened for another Path.
		/// </summary>
		public static SQLite GetInstance()
		{
			if (instance == null) {
				instance = new SQLite();
			}
			if (instance.connection == null || instance.connectionPath != Path) {
				instance.open();
			}
			return instance;
		}

		private void open()
		{
			close();
			var builder = new SQLiteConnectionStringBuilder { DataSource = Path };
			if (!string.IsNullOrEmpty(Password)) {
				builder.Password = Password;
			}
			connection = new SQLiteConnection(builder.ConnectionString);
			connection.Open();
			connectionPath = Path;
		}

		private void close()
		{
			if (connection == null) {
				return;
			}
			command?.Dispose();
			command = null;
			transaction = null;
			connection.Dispose();
			connection = null;
		}

		private SQLiteCommand createCommand(string sql)
		{
			var cmd = connection.CreateCommand();
			cmd.CommandText = sql;
			return cmd;
		}

		PROVIDER_TYPE IDatabaseProvider.ProviderType => PROVIDER_TYPE.SQLITE;

		void IDatabaseProvider.PrepareQuery(string sql)
		{
			// A reader still open on the previous command keeps working after this Dispose.
			command?.Dispose();
			command = createCommand(sql);
		}

		void IDatabaseProvider.AddParam(string name, object value, DbType type)
		{
			var param = command.CreateParameter();
			param.ParameterName = "$" + name;
			param.DbType = type;
			param.Value = value;
			command.Parameters.Add(param);
		}

		IDataReader IDatabaseProvider.ExecuteReader() => command.ExecuteReader();
		IDataReader IDatabaseProvider.ExecuteReader(string sql) => createCommand(sql).ExecuteReader();

		int IDatabaseProvider.ExecuteInt() => toInt(command.ExecuteScalar());
		int IDatabaseProvider.ExecuteInt(string sql) => toInt(createCommand(sql).ExecuteScalar());

		/// <summary>
		/// No row or NULL gives 0.
		/// </summary>
		private static int toInt(object value)
		{
			return value == null || value is DBNull ? 0 : Convert.ToInt32(value);
		}

		object IDatabaseProvider.ExecuteScalar() => command.ExecuteScalar();
		object IDatabaseProvider.ExecuteScalar(string sql) => createCommand(sql).ExecuteScalar();

		int IDatabaseProvider.ExecuteNonQuery() => command.ExecuteNonQuery();
		int IDatabaseProvider.ExecuteNonQuery(string sql) => createCommand(sql).ExecuteNonQuery();

		Int64 IDatabaseProvider.Insert()
		{
			command.ExecuteNonQuery();
			return connection.LastInsertRowId;
		}

		Int64 IDatabaseProvider.Insert(string sql)
		{
			createCommand(sql).ExecuteNonQuery();
			return connection.LastInsertRowId;
		}

		void IDatabaseProvider.BeginTransaction()
		{
			transaction = connection.BeginTransaction();
		}

		void IDatabaseProvider.CommitTransaction()
		{
			transaction.Commit();
			transaction = null;
		}

		void IDatabaseProvider.RollbackTransaction()
		{
			// Also called after a failed Begin or Commit, when there may be nothing to roll back.
			var t = transaction;
			transaction = null;
			t?.Rollback();
		}

		/// <summary>
		/// Closes the thread's connection; the next GetInstance opens it again. Inside a
		/// transaction it does nothing, so a callee's Close does not end its caller's transaction.
		/// </summary>
		void IDatabaseProvider.Close()
		{
			if (transaction == null) {
				close();
			}
		}

		bool IDatabaseProvider.Synchronous
		{
			set { createCommand("PRAGMA synchronous = " + (value ? "FULL" : "OFF")).ExecuteNonQuery(); }
		}

		void IDatabaseProvider.VacuumDatabase()
		{
			createCommand("VACUUM").ExecuteNonQuery();
		}

		string IDatabaseProvider.IntegrityCheck()
		{
			return Convert.ToString(createCommand("PRAGMA integrity_check").ExecuteScalar());
		}

		void IDatabaseProvider.AnalyzeDatabase()
		{
			createCommand("ANALYZE").ExecuteNonQuery();
		}
	}
}
