using System;
using System.Data;
using DORDANOR.Controllers;
namespace DORDANOR.Model.Databases.Entities
{
	/// <summary>
	/// Course files entity.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("CourseId={CourseId}, Path={Path}")]
	public class EntityCourseFile : Entity, IEquatable<EntityCourseFile>
	{
		private int courseId;
		private string path;
		private int pageNumber;
		private long offset;
    private long length;
    private string hash;

    
    /// <summary>
		/// Course id.
		/// </summary>
		public int CourseId {
      get {
        return courseId;
      }

      set {
				// Negative course ids become 0, which IsValid treats as invalid.
				int newValue = (value > 0 ? value : 0);
        if (newValue != courseId) {
          this.courseId = newValue;
          changed = true;
        }
			}
		}


		/// <summary>
		/// File path.
		/// </summary>
		public string Path {
      get {
        return path;
      }

      set {
				string newValue = (value != null ? value.Trim() : String.Empty);
				if (newValue != path) {
					path = newValue;
          changed = true;
        }
      }
    }


    /// <summary>
		/// File part page number.
		/// </summary>
		public int PageNumber {
      get {
        return pageNumber;
      }

      set {
				int newValue = (value > 0 ? value : 0);
				if (newValue != pageNumber) {
					pageNumber = newValue;
          changed = true;
        }
      }
    }
    
	
    /// <summary>
		/// File part offset.
		/// </summary>
		public long Offset {
      get {
        return offset;
      }

      set {
				// Offset and length clamp negatives to 0, for example -1 becomes 0, so a part
				// cannot start before the file.
				long newValue = (value > 0 ? value : 0);
				if (newValue != offset) {
					offset = newValue;
          changed = true;
        }
      }
    }
    
    
    /// <summary>
		/// File part length.
		/// </summary>
		public long Length {
      get {
        return length;
      }

      set {
				long newValue = (value > 0 ? value : 0);
				if (newValue != length) {
					length = newValue;
          changed = true;
        }
      }
    }
    
    
    /// <summary>
		/// File hash.
		/// </summary>
		public string Hash {
      get {
        return hash;
      }

      set {
				string newValue = (value != null ? value.Trim() : String.Empty);
				if (newValue != hash) {
					hash = newValue;
          changed = true;
        }
      }
    }
    
    
		/// <summary>
		/// Constructor.
		/// </summary>
		public EntityCourseFile() : base()
		{
			Clear(); 
		}
		
		
	
		/// <summary>
		/// Instructs object to load other object from underlying database.
		/// </summary>
		/// <param name="courseId">CourseId.</param>
		/// <param name="path">Path property.</param>
		/// <returns>True if object loaded, false otherwise.</returns>
		public bool Load(int courseId, string path)
		{
			Clear();
			
			// Both key parts are required; the path is matched exactly, without the trimming the
			// Path setter applies.
			if (courseId <= 0 || String.IsNullOrEmpty(path))
				return false;
				
			IDatabaseProvider provider = Database.GetProvider();
			const string query = "SELECT PageNumber, Offset, Length, Hash FROM CoursesFiles WHERE CourseId = $CourseId " +
			  " AND Path = $Path";
			provider.PrepareQuery(query);
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("Path", path, DbType.String);
			using (IDataReader records = provider.ExecuteReader()) {
				if (records.Read()) {
					this.courseId = courseId;
					// The path is kept as passed, not trimmed, so the stored key stays exactly
					// equal to the queried one.
					this.path = path;
					this.pageNumber = records.GetInt32(0);
					this.offset = records.GetInt64(1);
					this.length = records.GetInt64(2);
					this.hash = records.GetString(3);
					
					changed = false;
					return true;
				}
			}
			
			return false;
		}
	
		
		/// <summary>
		/// Updates the entity.
		/// </summary>
		/// <returns>True if entity updated, false otherwise.</returns>
		public override bool Update()
		{
			// The row is addressed by the CourseId and Path pair, so renaming a path through the
			// setter and updating looks for a row under the new path and updates nothing.
			if (!changed || !IsValid())
				return false;
				
			IDatabaseProvider provider = Database.GetProvider();
			const string query = "UPDATE CoursesFiles SET PageNumber = $PageNumber, Offset = $Offset, " +
			  " Length = $Length, Hash = $Hash WHERE CourseId = $CourseId  AND Path = $Path";
			
			provider.PrepareQuery(query);
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("Path", path, DbType.String);
			provider.AddParam("PageNumber", pageNumber, DbType.Int32);
			provider.AddParam("Offset", offset, DbType.Int64);
			provider.AddParam("Length", length, DbType.Int64);
			provider.AddParam("Hash", hash, DbType.String);
			
			int result = provider.ExecuteNonQuery();
			if (result > 0)
				changed = false;
			
			return (result > 0);
		}
		
		
		/// <summary>
		/// Inserts an entity into database.
		/// </summary>
		/// <returns>True if insertion was successful, false otherwise.</returns>
		public override bool Insert()
		{
			// A plain INSERT fails on a duplicate key if one is defined, rather than replacing
			// like the course insert.
			if (!changed || !IsValid())
				return false;
				
			IDatabaseProvider provider = Database.GetProvider();
			const string query = "INSERT INTO CoursesFiles (CourseId, Path, PageNumber, Offset, Length, Hash) " +
			  " VALUES ($CourseId, $Path, $PageNumber, $Offset, $Length, $Hash)";
			
			provider.PrepareQuery(query);
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("Path", path, DbType.String);
			provider.AddParam("PageNumber", pageNumber, DbType.Int32);
			provider.AddParam("Offset", offset, DbType.Int64);
			provider.AddParam("Length", length, DbType.Int64);
			provider.AddParam("Hash", hash, DbType.String);
			
			int result = provider.ExecuteNonQuery();
			if (result > 0)
				changed = false;
			
			return (result > 0);
		}


		
		/// <summary>
		/// Deletes the entity.
		/// </summary>
		/// <returns>True if delete was successful, false otherwise.</returns>
		public override bool Delete()
		{
			// Checks only for 0, since the setter already turns negatives into 0.
			if (courseId == 0 || String.IsNullOrEmpty(path))
				return false;
			
			IDatabaseProvider provider = Database.GetProvider();
			const string query = "DELETE FROM CoursesFiles WHERE CourseId = $CourseId " +
			  " AND Path = $Path";
			provider.PrepareQuery(query);
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("Path", path, DbType.String);
			int result = provider.ExecuteNonQuery();
			if (result > 0)
				Clear();
			
			return (result > 0);
		}
		
		
		/// <summary>
		/// Determines whether the entity is valid.
		/// </summary>
		/// <returns>True if entity valid, false otherwise.</returns>
		public override bool IsValid()
		{
			return (courseId > 0 && !String.IsNullOrEmpty(path));
		}
		
		/// <summary>
		/// Clears entity data.
		/// </summary>
		public override void Clear()
		{
			// Reset before the fields, but no setter runs here, so the order does not matter.
			changed = false;
			courseId = 0;
			path = String.Empty;
			pageNumber = 0;
			offset = 0;
			length = 0;
			hash = String.Empty;
		}
	
		
		/// <summary>
		/// Tests for strict matching.
		/// </summary>
		/// <param name="e">Entity to test.</param>
		/// <returns>True if entities are equal, false otherwise.</returns>
		public bool Equals(EntityCourseFile e)
		{
			if (e == null)
				return false;
			
			if (ReferenceEquals(this, e))
				return true;
			
			// Identity is the CourseId and Path pair, the same key the SQL statements use.
			return (this.courseId == e.courseId && this.path == e.path);
		}


		/// <summary>
		/// Tests for equality.
		/// </summary>
		/// <param name="e">Entity to test.</param>
		/// <returns>True if entities are equal, false otherwise.</returns>
		public override bool Equals(Entity e)
		{
			return Equals(e as EntityCourseFile);
		}
		
		
		/// <summary>
		/// Tests for equality with an object.
		/// </summary>
		/// <param name="obj">Entity to test.</param>
		/// <returns>True if entities are equal, false otherwise.</returns>
		public override bool Equals(object obj)
		{
			return Equals(obj as EntityCourseFile);
		}

		
		/// <summary>
		/// Generates hash code for entity.
		/// </summary>
		/// <returns>Hash code value.</returns>
		public override int GetHashCode()
		{
			// Consistent with Equals because both use the same two fields; path is never null
			// after Clear or the setter.
			return this.courseId.GetHashCode() ^ this.path.GetHashCode();
		}
	}
}
