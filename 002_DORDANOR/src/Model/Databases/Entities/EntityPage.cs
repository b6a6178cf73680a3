using System;
using System.Data;
using System.Linq;
using System.Text;

using DORDANOR.data.course.items;

namespace DORDANOR.Model.Databases.Entities
{
	/// <summary>
	/// Page Entity
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("CourseId={CourseId}, Number={Number}, Name={Name}")]
	public class EntityPage : Entity, IEquatable<EntityPage>
	{
		#region Public Accessors

		private int courseId = 0;
		/// <summary>
		/// Gets or sets the identifier of the course containing this page
		/// </summary>
		public int CourseId
		{
			get { return courseId; }
			set {
				// Negative ids are stored as zero, and zero is what IsValid, Delete and Load treat
				// as an unset key, so a setter can never leave a negative id behind.
				var valueTmp = (value > 0) ? value : 0;
				// The changed flag is raised only on a real difference, so assigning the current
				// value again does not make Update or Insert run.
				if (valueTmp != courseId) {
					courseId = valueTmp;
					changed = true;
				}
			}
		}

		private int number = 0;
		/// <summary>
		/// Gets or sets the page number
		/// </summary>
		public int Number
		{
			get { return number; }
			set {
				// Same clamp as CourseId: a page number below 1 becomes 0, which makes the entity
				// invalid for Insert and Update.
				var valueTmp = (value > 0) ? value : 0;
				if (valueTmp != number) {
					number = valueTmp;
					changed = true;
				}
			}
		}

		private ITEM_TYPE type = ITEM_TYPE.EXERCISE_REPEATIBLE;
		/// <summary>
		/// Gets or sets the type of contained data
		/// </summary>
		public ITEM_TYPE Type
		{
			get { return type; }
			set {
				if (value != type) {
					type = value;
					changed = true;
				}
			}
		}

		private CONTENT_TYPE contentType = CONTENT_TYPE.SMXML;
		/// <summary>
		/// Gets or sets the content type
		/// </summary>
		public CONTENT_TYPE ContentType
		{
			get { return contentType; }
			set {
				if (value != contentType) {
					contentType = value;
					changed = true;
				}
			}
		}

		private ITEM_TAG tag = ITEM_TAG.UNDEFINED;
		/// <summary>
		/// Gets or sets the tag
		/// </summary>
		public ITEM_TAG Tag
		{
			get { return tag; }
			set {
				if (value != tag) {
					tag = value;
					changed = true;
				}
			}
		}

		private string name = string.Empty;
		/// <summary>
		/// Gets or sets the title of contained data
		/// </summary>
		public string Name
		{
			get { return name; }
			set {
				// Names are trimmed before comparing, so assigning "Intro " over "Intro" leaves
				// the entity unchanged.
				var valueTmp = (value != null) ? value.Trim() : string.Empty;
				if (valueTmp != name) {
					name = valueTmp;
					changed = true;
				}
			}
		}

		private string keywords = string.Empty;
		/// <summary>
		/// Gets or sets comma-separated keywords
		/// </summary>
		public string Keywords
		{
			get { return keywords; }
			set {
				var valueTmp = (value != null) ? value.Trim() : string.Empty;
				if (valueTmp != keywords) {
					keywords = valueTmp;
					changed = true;
				}
			}
		}

		private int lockedBy = 0;
		/// <summary>
		/// Gets or sets the identifier of the editor holding lock on this page
		/// </summary>
		public int LockedBy
		{
			get { return lockedBy; }
			set {
				// Zero means no editor holds the lock; negative ids are folded into that same
				// state.
				var valueTmp = (value > 0) ? value : 0;
				if (valueTmp != lockedBy) {
					lockedBy = valueTmp;
					changed = true;
				}
			}
		}

		private ITEM_LEVEL level = ITEM_LEVEL.UNDEFINED;
		/// <summary>
		/// Gets or sets the level of this page
		/// </summary>
		public ITEM_LEVEL Level
		{
			get { return level; }
			set {
				if (value != level) {
					level = value;
					changed = true;
				}
			}
		}

		private bool disabled = false;
		/// <summary>
		/// Gets or sets a value indicating whether the page is disabled
		/// </summary>
		public bool Disabled
		{
			get { return disabled; }
			set {
				if (value != disabled) {
					disabled = value;
					changed = true;
				}
			}
		}

		private DateTime modified = DateTime.MinValue;
		/// <summary>
		/// Gets or sets the timestamp of change to Page
		/// </summary>
		public DateTime Modified
		{
			get { return modified; }
			set { 
				if (value != modified) {
					modified = value;
					changed = true;
				}
			}
		}

		#endregion // Public Accessors

		/// <summary>
		/// Initializes a new instance of the <see cref="EntityPage"/> class
		/// </summary>
		public EntityPage()
		{
			Clear();
		}

		/// <summary>
		/// Loads the entity data for the specified page
		/// </summary>
		/// <param name="courseId">Identifier of the course containing this page</param>
		/// <param name="pageNumber">Page number</param>
		/// <returns>Indication whether the entity was successfully loaded</returns>
		public bool Load(int courseId, int pageNumber)
		{
			// Clearing first means a failed load leaves the entity empty and unchanged, not half
			// filled with the previous page's values.
			Clear();
			if (courseId <= 0 || pageNumber <= 0)
				return false;

			var provider = Database.GetProvider();
			provider.PrepareQuery("SELECT Type, ContentType, Name, Tag, LockedBy, Level, Keywords, Disabled, Modified FROM Pages WHERE CourseId = $CourseId AND Number = $Number");
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("Number", pageNumber, DbType.Int32);

			using (var reader = provider.ExecuteReader()) {
				if (reader.Read()) {
					// Fields are written directly rather than through the setters so that loading
					// does not mark the entity as changed.
					this.courseId = courseId;
					number = pageNumber;

					// The enum columns are read as 16-bit integers to match the Int16 parameters
					// written by Insert and Update.
					type = (ITEM_TYPE)(reader.GetInt16(0));
					contentType = (CONTENT_TYPE)(reader.GetInt16(1));
					name = reader.GetString(2);
					tag = (ITEM_TAG)(reader.GetInt16(3));
					lockedBy = reader.GetInt32(4);
					level = (ITEM_LEVEL)(reader.GetInt16(5));
					keywords = reader.GetString(6);
					disabled = reader.GetBoolean(7);
					modified = reader.GetDateTime(8);

					// A freshly loaded entity matches its row, so a following Update does nothing
					// until a property actually changes.
					changed = false;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Updates a corresponding page record in the database
		/// </summary>
		/// <returns>Indication whether the record was successfully updated</returns>
		public override bool Update()
		{
			// An unchanged or keyless entity is not written; a false result here does not mean the
			// database refused the row.
			if (!changed || !IsValid())
				return false;
			
			var provider = Database.GetProvider();
			provider.PrepareQuery("UPDATE Pages SET Type = $Type, ContentType = $ContentType, Name = $Name, Tag = $Tag, LockedBy = $LockedBy, Level = $Level, Keywords = $Keywords, Disabled = $Disabled, Modified = $Modified WHERE CourseId = $CourseId AND Number = $Number");
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("Number", number, DbType.Int32);
			provider.AddParam("Type", type, DbType.Int16);
			provider.AddParam("ContentType", contentType, DbType.Int16);
			provider.AddParam("Name", name, DbType.String);
			provider.AddParam("Tag", tag, DbType.Int16);
			provider.AddParam("LockedBy", lockedBy, DbType.Int32);
			provider.AddParam("Level", level, DbType.Int16);
			provider.AddParam("Keywords", keywords, DbType.String);
			provider.AddParam("Disabled", disabled, DbType.Boolean);
			provider.AddParam("Modified", modified, DbType.DateTime);

			var result = provider.ExecuteNonQuery();
			// The flag is kept when no row matched, so a later Insert can still write the same
			// data.
			if (result > 0)
				changed = false;

			return result > 0;
		}

		/// <summary>
		/// Inserts a page record into the database
		/// </summary>
		/// <returns>Indication whether the record was successfully inserted</returns>
		public override bool Insert()
		{
			// Insert shares the changed guard with Update, so an entity that was just loaded
			// cannot be inserted again without a change.
			if (!changed || !IsValid())
				return false;

			var provider = Database.GetProvider();
			provider.PrepareQuery("INSERT INTO Pages (CourseId, Number, Type, ContentType, Name, Tag, LockedBy, Level, Keywords, Disabled, Modified) VALUES ($CourseId, $Number, $Type, $ContentType, $Name, $Tag, $LockedBy, $Level, $Keywords, $Disabled, $Modified)");
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("Number", number, DbType.Int32);
			provider.AddParam("Type", type, DbType.Int16);
			provider.AddParam("ContentType", contentType, DbType.Int16);
			provider.AddParam("Name", name, DbType.String);
			provider.AddParam("Tag", tag, DbType.Int16);
			provider.AddParam("LockedBy", lockedBy, DbType.Int32);
			provider.AddParam("Level", level, DbType.Int16);
			provider.AddParam("Keywords", keywords, DbType.String);
			provider.AddParam("Disabled", disabled, DbType.Boolean);
			provider.AddParam("Modified", modified, DbType.DateTime);

			var result = provider.ExecuteNonQuery();
			if (result > 0)
				changed = false;

			return result > 0;
		}

		/// <summary>
		/// Deletes the corresponding page record from the database
		/// </summary>
		/// <returns>Indication whether the entity was successfully deleted</returns>
		public override bool Delete()
		{
			// Delete needs only the key, not the changed flag; a cleared entity has a zero key and
			// deletes nothing.
			if (courseId == 0 || number == 0)
				return false;

			var provider = Database.GetProvider();
			provider.PrepareQuery("DELETE FROM Pages WHERE CourseId = $CourseId AND Number = $Number");
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("Number", number, DbType.Int32);
			var result = provider.ExecuteNonQuery();
			if (result > 0) {
				// After a successful delete the entity is reset to its empty state, so it cannot
				// be updated back into a row that is gone.
				Clear();
			}
			return result > 0;
		}

		/// <summary>
		/// Determines whether this <see cref="EntityPage"/> is a valid entity
		/// </summary>
		/// <returns>Indication whether this <see cref="EntityPage"/> is a valid entity</returns>
		public override bool IsValid()
		{
			// The key pair CourseId and Number is all that makes an entity storable; the text and
			// enum fields may keep their defaults.
			return courseId > 0 && number > 0;
		}

		/// <summary>
		/// Resets all the entity's members
		/// </summary>
		public override void Clear()
		{
			// Clear puts everything back to the constructor defaults and leaves the entity marked
			// unchanged.
			changed = false;

			courseId = 0;
			number = 0;

			type = ITEM_TYPE.EXERCISE_REPEATIBLE;
			contentType = CONTENT_TYPE.SMXML;
			name = string.Empty;
			tag = ITEM_TAG.UNDEFINED;
			lockedBy = 0;
			level = ITEM_LEVEL.UNDEFINED;
			keywords = string.Empty;
			disabled = false;
			modified = DateTime.MinValue;
		}

		#region Equality members

		/// <summary>
		/// Determines whether the specified object is equal to the current object
		/// </summary>
		/// <param name="e">Page entity to compare with the current one</param>
		/// <returns>Bool value indicating whether the specified object is equal to the current object</returns>
		public bool Equals(EntityPage e)
		{
			// If parameter is null, return false
			if (e == null)
				return false;
 
			// Optimization for a common success case
			if (object.ReferenceEquals(this, e))
				return true;
 
			// Check properties that this class declares
			if (this.courseId == e.courseId && this.number == e.number)
				return true;
			// Two pages are equal when they share the same course and number, whatever their other
			// fields hold.
			return false;
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object
		/// </summary>
		/// <param name="e">Page entity to compare with the current one</param>
		/// <returns>Bool value indicating whether the specified object is equal to the current object</returns>
		public override bool Equals(Entity e)
		{
			return this.Equals(e as EntityPage);
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object
		/// </summary>
		/// <param name="obj">Objec to compare with the current one</param>
		/// <returns>Bool value indicating whether the specified object is equal to the current object</returns>
		public override bool Equals(object obj)
		{
			return this.Equals(obj as EntityPage);
		}

        /// <summary>
        /// Serves as a hash function for a particular type
        /// </summary>
        /// <returns>Hash code of this object</returns>
        public override int GetHashCode()
		{
			// The hash uses the same two key fields as Equals, so equal pages hash alike; for
			// example course 3 page 5 gives 3 ^ 5 = 6.
			return this.courseId.GetHashCode() ^ this.number.GetHashCode();	// XOR
        }

		#endregion // Equality members
	}
}
