/*
 * Maps one row of the Courses table to an object that tracks its own changes. Each property setter
 * normalizes its input (strings trimmed, null turned into an empty string, negative integers
 * clamped to 0) and raises the inherited changed flag only when the stored value really differs.
 * Load(courseId) fills the fields straight from a SELECT and leaves changed false. Update and
 * Insert do nothing unless changed is true, and they reset it once the database reports at least
 * one affected row. Insert lets the database assign the id and reads it back, Delete removes the
 * row by id and clears the object, and equality and hashing rest on the id alone.
 */
using System;
using System.Data;
using DORDANOR.Controllers;
using DORDANOR.data.course;

namespace DORDANOR.Model.Databases.Entities
{
	/// <summary>
	/// Courses entity.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("Id={Id}, Guid={Guid}")]
	public class EntityCourse : Entity, IEquatable<EntityCourse>
	{
		/// <summary>
		/// Load and Clear write these fields directly, bypassing the setters, so neither trims,
		/// clamps nor raises changed; only the public properties do that.
		/// </summary>
		private int id;
		private int ownerId;
		private int flags;
		private string guid;
		private Version version;
		private COURSE_TYPE type;
		private string path;
		private string title;
		private string titlePrefix;
		private string titleSubtitle;
		private int langSource;
		private int langTaught;
		private DateTime createDate;
		private string author;
		private string translator;
		private string rightsOwner;
		private string description;
		private DateTime subscribeDate;
		private Version requiredAppVersion;
		private string logo;
		private string defaultExerciseConfiguration;
		private DateTime modified;
		
		
		/// <summary>
		/// ID property.
		/// </summary>
		public int Id {
			get {
				return this.id;
			}
			
			set {
				// Negative ids collapse to 0: setting -5 stores 0, and if id was already 0 nothing
				// changes and changed keeps its old value.
				int newValue = (value > 0 ? value : 0);
				if (newValue != id) {
					id = newValue;
					changed = true;
				}
			}
		}
		
		
		/// <summary>
		/// Course owner ID.
		/// </summary>
		public int OwnerId {
			get { return ownerId; }
			set {
				// Same clamp as Id: any negative owner id is stored as 0, so 0 is the only value
				// that stands for no owner.
				int newValue = (value > 0 ? value : 0);
				if (newValue != ownerId) {
					ownerId = newValue;
					changed = true;
				}
			}
		}
		
		
		/// <summary>
		///  Course internal flags.
		/// </summary>
		public int Flags {
			get { return flags; }
			set {
				// Negative flag values are stored as 0, so a value with the sign bit set, such as
				// int.MinValue, cannot be kept through this setter.
				int newValue = (value > 0 ? value : 0);
				if (newValue !=  flags) {
					flags = newValue;
					changed = true;
				}
			}
		}
		
		
		
		/// <summary>
		/// Course globally unique ID (GUID) property accessor.
		/// </summary>
		public string Guid {
			get {
				return guid;
			}
			
			set {
				// Null becomes an empty string and surrounding whitespace is trimmed, so " abc "
				// is stored as "abc"; assigning "abc" again afterwards compares equal and leaves
				// changed untouched.
				string newValue = (value != null ? value.Trim() : String.Empty);
				if (newValue != guid) {
					this.guid = newValue;
					changed = true;
				}
			}
		}


		/// <summary>
		/// Course version property accessor.
		/// </summary>
		public Version Version {
			get {
				return version;
			}
			
			set {
				// System.Version overloads != to compare version components, so assigning a new
				// Version equal to the current one does not raise changed; a null value is stored
				// as given.
				if (value != version) {
					version = value;
					changed = true;
				}
			}
		}
	
		
		/// <summary>
		/// Course type.
		/// </summary>
		public COURSE_TYPE Type {
			get { return type; }
			set {
				if (value != type) {
					type = value;
					changed = true;
				}
			}
		}
		
		
		/// <summary>
		/// Course path property accessor.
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
		/// Course title property accessor.
		/// </summary>
		public string Title {
			get {
				return title;
			}
			
			set {
				string newValue = (value != null ? value.Trim() : String.Empty);
				if (newValue != title) {
					title = newValue;
					changed = true;
				}
			}
		}

		
		/// <summary>
		/// Course title prefix property.
		/// </summary>
		public string TitlePrefix {
			get { return titlePrefix; }

			set {
				string newValue = (value != null ? value.Trim() : String.Empty);
				if (newValue != titlePrefix) {
					titlePrefix = newValue;
					changed = true;
				}
			}
		}

		
		/// <summary>
		/// Course title subtitle property.
		/// </summary>
		public string TitleSubtitle {
			get { return titleSubtitle; }
			set {
				string newValue = (value != null ? value.Trim() : String.Empty);
				if (newValue != titleSubtitle) {
					titleSubtitle = newValue;
					changed = true;
				}
			}
		}

		
		/// <summary>
		/// Course source language.
		/// </summary>
		public int LangSource {
			get {
				return langSource;
			}
			
			set {
				// Zero passes through unchanged and is also the value Clear assigns, so a cleared
				// course and one set to language 0 hold the same number.
				int newValue = (value >= 0 ? value : 0);
				if (newValue != langSource) {
					langSource = newValue;
					changed = true;
				}
			}
		}




		/// <summary>
		/// The language material was taught in.
		/// </summary>
		public int LangTaught {
			get {
				return langTaught;
			}
			
			set {
				int newValue = (value >= 0 ? value : 0);
				if (newValue != langTaught) {
					langTaught = newValue;
					changed = true;
				}
			}
		}
		
		
		/// <summary>
		/// Course create date.
		/// </summary>
		public DateTime CreateDate {
      get {
        return createDate;
      }

      set {
        // Dates are stored exactly as given, with no normalization; Clear uses DateTime.MinValue
        // as the empty value.
        if (value != createDate) {
          createDate = value;
          changed = true;
        }
      }
    }
    
    
    /// <summary>
    /// Course author property accessor.
    /// </summary>
    public string Author {
      get {
        return author;
      }

      set {
				string newValue = (value != null ? value.Trim() : String.Empty);
				if (newValue != author) {
          author = newValue;
          changed = true;
        }
      }
    }

	
		/// <summary>
		/// Course translator's name.
		/// </summary>
		public string Translator {
			get {
				return translator;
			}

			set {
				string newValue = (value != null ? value.Trim() : String.Empty);
				if (newValue != translator) {
					translator = newValue;
					changed = true;
				}
			}
		}
		

		/// <summary>
		/// Owner of rights.
		/// </summary>
		public string RightsOwner {
			get {
				return rightsOwner;
			}

			set {
				string newValue = (value != null ? value.Trim() : String.Empty);
				if (newValue != rightsOwner) {
					rightsOwner = newValue;
					changed = true;
				}
			}
		}
		
		
		/// <summary>
		/// Course description.
		/// </summary>
		public string Description {
			get {
				return description;
			}

			set {
				string newValue = (value != null ? value.Trim() : String.Empty);
				if (newValue != description) {
					description = newValue;
					changed = true;
				}
			}
		}
		
	
		
		
		/// <summary>
		/// Course subscribe date.
		/// </summary>
		public DateTime SubscribeDate {
			get {
				return subscribeDate;
			}

			set {
				if (value != subscribeDate) {
					subscribeDate = value;
					changed = true;
				}
			}
		}


		/// <summary>
		/// Required app version.
		/// </summary>
		public Version RequiredAppVersion {
			get {
				return requiredAppVersion;
			}

			set {
				// Compared with Version's value operator, as for the Version property, so an equal
				// version number does not count as a change.
				if (value != requiredAppVersion) {
					requiredAppVersion = value;
					changed = true;
				}
			}
		}
	
		
		/// <summary>
		/// Course logo.
		/// </summary>
		public string Logo {
			get {
				return logo;
			}

			set {
				string newValue = (value != null ? value.Trim() : String.Empty);
				if (newValue != logo) {
					logo = newValue;
					changed = true;
				}
			}
		}
		
		
		/// <summary>
		/// Default exercise configuration for course.
		/// </summary>
		public string DefaultExerciseConfiguration {
			get {
				return defaultExerciseConfiguration;
			}

			set {
				string newValue = (value != null ? value.Trim() : String.Empty);
				if (newValue != defaultExerciseConfiguration) {
					defaultExerciseConfiguration = newValue;
					changed = true;
				}
			}
		}
		
	
		/// <summary>
		/// Last modified date.
		/// </summary>
		public DateTime Modified {
      get {
        return modified;
      }

      set {
        if (value != modified) {
          modified = value;
          changed = true;
        }
      }
    }
    
    
		/// <summary>
		/// Constructor.
		/// </summary>
		public EntityCourse() : base()
		{
			// Clear gives every string an empty value and both versions a Version of 0.0, so a new
			// object never starts with null fields, and changed starts false.
			Clear();
		}
		
		
		/// <summary>
		/// Instructs object to load itself.
		/// </summary>
		/// <returns>True if entity successfully loaded, false otherwise.</returns>
		public bool Load(int courseId)
		{
			// Clearing first means a failed load, whether from a non-positive id or from no
			// matching row, leaves the object empty with id 0 and returns false.
			Clear();
			if (courseId <= 0)
				return false;
			
			// Values are bound as named $-parameters through AddParam, never concatenated into the
			// SQL text.
			IDatabaseProvider provider = Database.GetProvider();
			const string query = "SELECT OwnerId, Guid, Version, Type, Path," +
			                     " Title, TitlePrefix, TitleSubtitle, " +
			                     " LangSource, LangTaught, CreateDate, Author, Translator, RightsOwner," +
			                     " Description, SubscribeDate, RequiredAppVersion," +
			                     " Flags, Logo, Modified, DefaultExerciseConfiguration FROM Courses WHERE Id = $Id";

			provider.PrepareQuery(query);
			provider.AddParam("Id", courseId, DbType.Int32);
			// Reader ordinals below follow the SELECT list exactly, OwnerId at 0 through
			// DefaultExerciseConfiguration at 20; reordering the query means renumbering every Get
			// call.
			using (var records = provider.ExecuteReader()) {
				if (records.Read()) {
					// The id comes from the argument, not from the row, because the query does not
					// select Id.
					this.id = courseId;
					this.ownerId = records.GetInt32(0);
					this.guid = records.GetString(1);
					// Stored version strings are parsed by the Version(string) constructor, which
					// throws on text that is not a valid version, so such a row ends the load with
					// an exception.
					this.version = new Version(records.GetString(2));
					// Type is stored as a 16-bit integer and cast directly to COURSE_TYPE; the
					// cast does not check that the number is a defined member.
					this.type = (COURSE_TYPE) records.GetInt16(3);
					this.path = records.GetString(4);
					this.title = records.GetString(5);
					this.titlePrefix = records.GetString(6);
					this.titleSubtitle = records.GetString(7);
					this.langSource = records.GetInt32(8);
					this.langTaught = records.GetInt32(9);
					this.createDate = records.GetDateTime(10);
					this.author = records.GetString(11);
					this.translator = records.GetString(12);
					this.rightsOwner = records.GetString(13);
					this.description = records.GetString(14);
					this.subscribeDate = records.GetDateTime(15);
					this.requiredAppVersion = new Version(records.GetString(16));
					this.flags = records.GetInt32(17);
					this.logo = records.GetString(18);
				  this.modified = records.GetDateTime(19);
				  this.defaultExerciseConfiguration = records.GetString(20);
				  
				  // The fields were set directly, so changed is reset explicitly to mark the
				  // object as matching the database row.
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
			// Both a pending change and a positive id are required; an object that was never
			// loaded or inserted has id 0 and is never updated.
			if (!changed || !IsValid())
				return false;
				
			IDatabaseProvider provider = Database.GetProvider();
			// Every column except Id is rewritten from the current fields; Id only selects the row
			// to change.
			const string query = "UPDATE Courses SET " +
			                     "Guid = $Guid, OwnerId = $OwnerId, Version = $Version, Type = $Type, Path = $Path, " +
			                     	"Title = $Title, TitlePrefix = $TitlePrefix, TitleSubtitle = $TitleSubtitle, " + 
			                     	"LangSource = $LangSource, LangTaught = $LangTaught, CreateDate = $CreateDate, " + 
			                     	"Author = $Author, Translator = $Translator, RightsOwner = $RightsOwner, " + 
			                     	"Description = $Description, SubscribeDate = $SubscribeDate, " + 
			                     	"RequiredAppVersion = $RequiredAppVersion, Flags = $Flags, " + 
			                     	"Logo = $Logo, Modified = $Modified, DefaultExerciseConfiguration = $DefaultExerciseConfiguration " +
			                     "WHERE Id = $Id";

			provider.PrepareQuery(query);
			provider.AddParam("Id", id, DbType.Int32);
			provider.AddParam("Guid", guid, DbType.String);
			provider.AddParam("OwnerId", ownerId, DbType.Int32);
			// Versions are saved in their string form, so Version 1.2.3 is written as "1.2.3", the
			// same text Load parses back.
			provider.AddParam("Version", version.ToString(), DbType.String);
			// The enum value is passed as is, tagged DbType.Int16 to match how Load reads it with
			// GetInt16.
			provider.AddParam("Type", type, DbType.Int16);
			provider.AddParam("Path", path, DbType.String);
			provider.AddParam("Title", title, DbType.String);
			provider.AddParam("TitlePrefix", titlePrefix, DbType.String);
			provider.AddParam("TitleSubtitle", titleSubtitle, DbType.String);
			provider.AddParam("LangSource", langSource, DbType.Int32);
			provider.AddParam("LangTaught", langTaught, DbType.Int32);
			provider.AddParam("CreateDate", createDate, DbType.DateTime);
			provider.AddParam("Author", author, DbType.String);
			provider.AddParam("Translator", translator, DbType.String);
			provider.AddParam("RightsOwner", rightsOwner, DbType.String);
			provider.AddParam("Description", description, DbType.String);
			provider.AddParam("SubscribeDate", subscribeDate, DbType.DateTime);
			provider.AddParam("RequiredAppVersion", requiredAppVersion.ToString(), DbType.String);
			provider.AddParam("Flags", flags, DbType.Int32);
			provider.AddParam("Logo", logo, DbType.String);
			provider.AddParam("Modified", modified, DbType.DateTime);
			provider.AddParam("DefaultExerciseConfiguration", defaultExerciseConfiguration, DbType.String);
			
			// ExecuteNonQuery returns the number of affected rows; 0 means no course has this id,
			// in which case changed stays true and false is returned.
			int result = provider.ExecuteNonQuery();
			if (result > 0)
				changed = false;
			
			return (result > 0);
		}
		
		
		/// <summary>
		/// Inserts a course into database.
		/// </summary>
		/// <returns>
		/// True if insertion was successful, false otherwise.
		/// </returns>
		public override bool Insert()
		{
			// Insert does not check IsValid; the id is not written, so the database assigns it,
			// and this object's id is read back afterward.
			if (!changed)
				return false;
				
			IDatabaseProvider provider = Database.GetProvider();
			// INSERT OR REPLACE is SQLite syntax: when the new row breaks a uniqueness constraint
			// of the table, the conflicting row is deleted before the insert instead of the
			// statement failing.
			const string query = "INSERT OR REPLACE INTO Courses (Guid, OwnerId, Version, Type, Path," +
                     " Title, TitlePrefix, TitleSubtitle, " +
                     " LangSource, LangTaught, CreateDate, Author, Translator, RightsOwner," +
                     " Description, SubscribeDate, RequiredAppVersion," +
                     " Flags, Logo, Modified, DefaultExerciseConfiguration) VALUES " + 
			                     "($Guid, $OwnerId, $Version, $Type, $Path, "  +
			                     "$Title, $TitlePrefix, $TitleSubtitle, " + 
			                     "$LangSource, $LangTaught, $CreateDate, " + 
			                     "$Author, $Translator, $RightsOwner, " + 
			                     "$Description, $SubscribeDate, " + 
			                     "$RequiredAppVersion, $Flags, $Logo, " + 
			                     "$Modified, $DefaultExerciseConfiguration)";
			                     
			provider.PrepareQuery(query);
			provider.AddParam("Guid", guid, DbType.String);
			provider.AddParam("OwnerId", ownerId, DbType.Int32);
			provider.AddParam("Version", version.ToString(), DbType.String);
			provider.AddParam("Type", type, DbType.Int16);
			provider.AddParam("Path", path, DbType.String);
			provider.AddParam("Title", title, DbType.String);
			provider.AddParam("TitlePrefix", titlePrefix, DbType.String);
			provider.AddParam("TitleSubtitle", titleSubtitle, DbType.String);
			provider.AddParam("LangSource", langSource, DbType.Int32);
			provider.AddParam("LangTaught", langTaught, DbType.Int32);
			provider.AddParam("CreateDate", createDate, DbType.DateTime);
			provider.AddParam("Author", author, DbType.String);
			provider.AddParam("Translator", translator, DbType.String);
			provider.AddParam("RightsOwner", rightsOwner, DbType.String);
			provider.AddParam("Description", description, DbType.String);
			provider.AddParam("SubscribeDate", subscribeDate, DbType.DateTime);
			provider.AddParam("RequiredAppVersion", requiredAppVersion.ToString(), DbType.String);
			provider.AddParam("Flags", flags, DbType.Int32);
			provider.AddParam("Logo", logo, DbType.String);
			provider.AddParam("Modified", modified, DbType.DateTime);
			provider.AddParam("DefaultExerciseConfiguration", defaultExerciseConfiguration, DbType.String);
			
			int result = provider.ExecuteNonQuery();
			if (result > 0) {
				changed = false;
				// last_insert_rowid() returns the rowid of the latest insert on the connection
				// that runs it. The result is written to the field rather than through the Id
				// setter, so changed stays false after the insert.
				this.id = provider.ExecuteInt("SELECT last_insert_rowid()");
			}
			
			return (result > 0);
		}
		
		
		/// <summary>
		/// Deletes the entity.
		/// </summary>
		/// <returns>True if delete was successful, false otherwise.</returns>
		public override bool Delete()
		{
			// Deletion is refused while guid is empty, which is the state Clear leaves; the row to
			// remove is still chosen by id.
			if (guid == String.Empty)
				return false;
			
			IDatabaseProvider provider = Database.GetProvider();
			const string query = "DELETE FROM Courses WHERE Id = $Id";
			provider.PrepareQuery(query);
			provider.AddParam("Id", id, DbType.Int32);
      int result = provider.ExecuteNonQuery();
      // On success the object is cleared, so it then holds id 0 and cannot be updated until it is
      // loaded or inserted again.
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
			// Validity means only a positive id; Update checks it, but Insert does not.
			return id > 0;
		}
		

		/// <summary>
		/// Clears entity data.
		/// </summary>
		public override void Clear()
		{
			this.id = 0;
			this.guid = String.Empty;
			this.ownerId = 0;
			this.flags = 0;
			this.version = new Version();
			// REGULAR is the course type an empty course starts with.
			this.type = COURSE_TYPE.REGULAR;
			this.path = String.Empty;
			this.title = String.Empty;
			this.titlePrefix = String.Empty;
			this.titleSubtitle = String.Empty;
			this.langSource = 0;
			this.langTaught = 0;
			this.createDate = DateTime.MinValue;
			this.author = String.Empty;
			this.translator = String.Empty;
			this.rightsOwner = String.Empty;
			this.description = String.Empty;
			this.subscribeDate = DateTime.MinValue;
			this.requiredAppVersion = new Version();
			this.logo = String.Empty;
			this.modified = DateTime.MinValue;
			this.defaultExerciseConfiguration = String.Empty;
      // changed is reset so that clearing does not count as a pending edit.
      this.changed = false;
    }
		
		
		/// <summary>
		/// Tests for strict matching.
		/// </summary>
		/// <param name="e">Entity to test.</param>
		/// <returns>True if entities are equal, false otherwise.</returns>
		public bool Equals(EntityCourse e)
		{
			if (e == null)
				return false;
			
			if (ReferenceEquals(this, e))
				return true;
			
			// Identity is the database id only, so two distinct unsaved courses, both with id 0,
			// compare equal, and a loaded copy equals the original even when other fields differ.
			return (this.id == e.id);
		}
		
	
		/// <summary>
		/// Tests for equality.
		/// </summary>
		/// <param name="e">Entity to test.</param>
		/// <returns>True if entities are equal, false otherwise.</returns>
		public override bool Equals(Entity e)
		{
			// The as cast turns null or any other entity type into null, which the typed Equals
			// answers with false.
			return Equals(e as EntityCourse);
		}
		
		
		/// <summary>
		/// Tests for equality with an object.
		/// </summary>
		/// <param name="obj">Entity to test.</param>
		/// <returns>True if entities are equal, false otherwise.</returns>
		public override bool Equals(object obj)
		{
			return Equals(obj as EntityCourse);
		}

		
		/// <summary>
		/// Generates hash code for entity.
		/// </summary>
		/// <returns>Hash code value.</returns>
		public override int GetHashCode()
		{
			// The hash uses the id, matching Equals.
			return this.id.GetHashCode();
		}
	}
}
