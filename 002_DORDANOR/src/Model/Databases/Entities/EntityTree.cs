using System;
using System.Linq;
using System.Data;

namespace DORDANOR.Model.Databases.Entities
{
	/// <summary>
	/// Represent a row to Trees table.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("CourseId={CourseId}, Number={Number}")]
	public class EntityTree: Entity, IEquatable<EntityTree>
	{
		/// <summary>
		/// CourseId and Number form the key; Guid, Type, Name, IsDefault and Modified are plain
		/// data.
		/// </summary>
		private int courseId;
		private short number;
		private string guid;
		private DORDANOR.data.course.TOC_TYPE type;
		private string name;
		private bool isDefault;
		private DateTime modified;

		/// <summary>
		/// Course id.
		/// </summary>
		/// <value>The course.</value>
		public int CourseId {
			get { return courseId; }
			set {
				int id= value > 0 ? value: 0;
				if( id != courseId ) {
					courseId= id;
					changed= true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the number.
		/// </summary>
		/// <value>The number.</value>
		public short Number {
			get { return number; }
			set {
				// Values of zero or below become 0, which IsValid rejects.
				short num= value > 0 ? value: (short)0;
				if( num != number ) {
					number= num;
					changed= true;
				}
			}
		}

		/// <summary>
		/// Guid for this tree.
		/// </summary>
		public string Guid {
			get { return guid; }
			set {
				// Null becomes an empty string and surrounding whitespace is trimmed, so " x " and
				// "x" count as the same value and do not set changed.
				string val= value != null ? value.Trim(): string.Empty;
				if( val != guid ) {
					guid= val;
					changed= true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>The type.</value>
		public DORDANOR.data.course.TOC_TYPE Type {
			get { return type; }
			set {
				if( value != type ) {
					type= value;
					changed= true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name {
			get { return name; }
			set {
				string val= value != null ? value.Trim(): string.Empty;
				if( val != name ) {
					name= val;
					changed= true;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is default.
		/// </summary>
		/// <value><c>true</c> if this instance is default; otherwise, <c>false</c>.</value>
		public bool IsDefault {
			get { return isDefault; }
			set {
				if( value != isDefault ) {
					isDefault= value;
					changed= true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the modified.
		/// </summary>
		/// <value>The modified.</value>
		public DateTime Modified {
			get { return modified; }
			set {
				if( value != modified ) {
					modified= value;
					changed= true;
				}
			}
		}

		public EntityTree(): base() {
			this.Clear();
		}

		/// <summary>
		/// Load the specified tree of a course.
		/// </summary>
		public bool Load(int courseId, short treeNumber) {
			this.Clear();

			// Both key values must be positive; otherwise the method returns false without
			// touching the database.
			if( courseId <= 0 || treeNumber <= 0 ) {
				return false;
			}
			
			DORDANOR.Model.Databases.IDatabaseProvider db= DORDANOR.Model.Databases.Database.GetProvider();
			db.PrepareQuery("SELECT Guid, Type, Name, IsDefault, Modified FROM Trees WHERE CourseId = $CourseId AND Number = $Number");
			db.AddParam("CourseId", courseId, DbType.Int32);
			db.AddParam("Number", treeNumber, DbType.Int16);
			using( IDataReader reader= db.ExecuteReader() ) {
				if( reader.Read() ) {
					this.courseId= courseId;
					this.number= treeNumber;
					this.guid= reader.GetString(0);
					// Type is stored as a 16-bit integer and cast straight to the enum; no range
					// check is made on the value read.
					this.type= (DORDANOR.data.course.TOC_TYPE)reader.GetInt16(1);
					this.name= reader.GetString(2);
					this.isDefault= reader.GetBoolean(3);
					this.modified= reader.GetDateTime(4);
					// A loaded record starts unchanged.
					this.changed= false;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Update data base registry.
		/// </summary>
		public override bool Update() {
			// Unchanged or invalid records are not written.
			if( ! this.changed || ! this.IsValid() ) {
				return false;
			}

			DORDANOR.Model.Databases.IDatabaseProvider db= DORDANOR.Model.Databases.Database.GetProvider();

			db.PrepareQuery("UPDATE Trees SET Guid = $Guid, Type = $Type, Name = $Name, IsDefault = $IsDefault, Modified = $Modified WHERE CourseId = $CourseId AND Number = $Number");
			db.AddParam("CourseId", this.courseId, DbType.Int32);
			db.AddParam("Number", this.number, DbType.Int16);
			db.AddParam("Guid", this.guid, DbType.String);
			// The enum is passed with DbType.Int16, matching how Load reads it with GetInt16.
			db.AddParam("Type", this.type, DbType.Int16);
			db.AddParam("Name", this.name, DbType.String);
			db.AddParam("IsDefault", this.isDefault, DbType.Boolean);
			db.AddParam("Modified", this.modified, DbType.DateTime);

			int affected= db.ExecuteNonQuery();
			if( affected > 0 ) {
				this.changed= false;
			}

			return affected > 0;
		}

		/// <summary>
		/// Insert into data base.
		/// </summary>
		public override bool Insert() {
			if( ! this.changed || ! this.IsValid() ) {
				return false;
			}

			DORDANOR.Model.Databases.IDatabaseProvider db= DORDANOR.Model.Databases.Database.GetProvider();
			// INSERT OR REPLACE overwrites an existing tree with the same CourseId and Number.
			db.PrepareQuery("INSERT OR REPLACE INTO Trees (CourseId, Number, Guid, Type, Name, IsDefault, Modified) VALUES ($CourseId, $Number, $Guid, $Type, $Name, $IsDefault, $Modified)");
			db.AddParam("CourseId", this.courseId, DbType.Int32);
			db.AddParam("Number", this.number, DbType.Int16);
			db.AddParam("Guid", this.guid, DbType.String);
			db.AddParam("Type", this.type, DbType.Int16);
			db.AddParam("Name", this.name, DbType.String);
			db.AddParam("IsDefault", this.isDefault, DbType.Boolean);
			db.AddParam("Modified", this.modified, DbType.DateTime);

			int affected= db.ExecuteNonQuery();
			if( affected > 0 ) {
				this.changed= false;
			}

			return affected > 0;
		}

		/// <summary>
		/// Remove from data base.
		/// </summary>
		public override bool Delete() {
			if( this.courseId == 0 || this.number == 0) {
				return false;
			}

			DORDANOR.Model.Databases.IDatabaseProvider db= DORDANOR.Model.Databases.Database.GetProvider();
			db.PrepareQuery("DELETE FROM Trees WHERE CourseId = $CourseId AND Number = $Number");
			db.AddParam("CourseId", this.courseId, DbType.Int32);
			db.AddParam("Number", this.number, DbType.Int16);

			int affected= db.ExecuteNonQuery();
			if( affected > 0 ) {
				this.Clear();
			}
			return affected > 0;
		}

		/// <summary>
		/// Check for valid stored value.
		/// </summary>
		public override bool IsValid() {
			return this.courseId > 0 && this.number > 0;
		}

		/// <summary>
		/// Clear current selected object.
		/// </summary>
		public override void Clear() {
			courseId= 0;
			number= 0;
			guid= string.Empty;
			// REGULAR is the default Type of an empty record.
			type= DORDANOR.data.course.TOC_TYPE.REGULAR;
			name= string.Empty;
			isDefault= false;
			modified= DateTime.MinValue;
			changed= false;
		}

		#region IEquatable

		public bool Equals(EntityTree e) {
			if( e == null ) {
				return false;
			}

			if( object.ReferenceEquals( this, e ) ) {
				return true;
			}

			return courseId == e.courseId && number == e.number;
		}

		/// <summary>
		/// Compare object from class.
		/// </summary>
		/// <returns>The equals.</returns>
		/// <param name="e">E.</param>
		public override bool Equals(Entity e) {
			return Equals(e as EntityTree);
		}

		/// <summary>
		/// Compare object from class object, dynamic cast.
		/// </summary>
		/// <returns>The equals.</returns>
		/// <param name="obj">Object.</param>
		public override bool Equals(object obj) {
			return Equals(obj as EntityTree);
		}

		/// <summary>
		/// Hash code for this instance.
		/// </summary>
		public override int GetHashCode() {
			// XOR of the key fields, consistent with Equals.
			return courseId.GetHashCode() ^ number.GetHashCode();
		}

		#endregion
	}
}
