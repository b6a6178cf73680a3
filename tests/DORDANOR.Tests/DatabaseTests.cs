/*
 * Checks the SQLite schema setup. Init on a new file writes the current version and lets an entity
 * be stored and read back, while Init on a file with an unknown version throws and leaves the file
 * as it was.
 */
using System;
using System.Data.SQLite;
using System.IO;
using DORDANOR.Global.Exceptions;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Model.Databases.SQLiteProvider;
using Xunit;

namespace DORDANOR.Tests
{
	public class DatabaseTests
	{
		/// <summary>
		/// Packs the version into one number as Major * 1000 + Minor, so 2.1 reads as 2001.
		/// </summary>
		private static int version(string path)
		{
			using (var c = new SQLiteConnection("Data Source=" + path))
			{
				c.Open();
				using (var cmd = new SQLiteCommand("SELECT Major * 1000 + Minor FROM Version", c))
				{
					return Convert.ToInt32(cmd.ExecuteScalar());
				}
			}
		}

		[Fact]
		public void InitBuildsCurrentSchemaAndEntitiesRoundTrip()
		{
			string path = Path.Combine(TestDatabase.NewFolder(), "UserData.dat");
			Assert.True(SQLiteDbSchema.Init(path, null));
			Assert.Equal(SQLiteDbSchema.CURRENT_VERSION, version(path));

			var course = new EntityCourse { Guid = "guid-1", Path = "/c/course.bin", Title = "Ünïcode" };
			Assert.True(course.Insert());
			var loaded = new EntityCourse();
			// In a fresh database the first inserted course gets id 1.
			Assert.True(loaded.Load(1));
			Assert.Equal("guid-1", loaded.Guid);
			Assert.Equal("Ünïcode", loaded.Title);
			Assert.Equal("/c/course.bin", loaded.Path);
		}

		[Fact]
		public void UnknownVersionIsRefused()
		{
			string path = Path.Combine(TestDatabase.NewFolder(), "UserData.dat");
			SQLiteDbSchema.Init(path, null);
			using (var c = new SQLiteConnection("Data Source=" + path))
			{
				c.Open();
				new SQLiteCommand("UPDATE Version SET Major = 2, Minor = 1", c).ExecuteNonQuery();
			}
			Assert.Throws<DORDANORException>(() => SQLiteDbSchema.Init(path, null));
			// The version still reads 2001 after the refusal, so Init neither migrated nor
			// overwrote it.
			Assert.Equal(2001, version(path));
		}
	}
}
