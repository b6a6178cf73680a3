using System;
using System.Data;
using System.Linq;

namespace DORDANOR.Model.Databases.Entities
{
	/// <summary>
	/// Represent a row to CalendarDays table.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("UserId={userId}, Day={day}, Disabled={disabled}")]
	public class EntityCalendarDay: Entity, IEquatable<EntityCalendarDay>
	{
		/// <summary>
		/// UserId and Day form the key for Equals, GetHashCode, Load, Update and Delete.
		/// </summary>
		private int userId;
		private int day;
		private bool disabled;
		private DateTime modified;

		/// <summary>
		/// Get or Set User ID.
		/// </summary>
		public int UserId {
			get { return userId; }
			set {
				// Non-positive values become 0, which IsValid rejects, blocking Update and Insert.
				int id= value > 0 ? value: 0;
				if( id != userId ) {
					userId= id;
					changed= true;
				}
			}
		}

		/// <summary>
		/// Get or Set Date ID.
		/// </summary>
		public int Day {
			get { return day; }
			set {
				int id= value > 0 ? value: 0;
				if( id != day ) {
					day= id;
					changed= true;
				}
			}
		}

		/// <summary>
		/// Disabled marks the day as off for this user.
		/// </summary>
		public bool Disabled {
			get { return disabled; }
			set {
				if( value != disabled ) {
					disabled= value;
					changed= true;
				}
			}
		}

		/// <summary>
		/// Entity modified value.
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

		public EntityCalendarDay(): base() {
			this.Clear();
		}

		/// <summary>
		/// Load the specified calendar day of a user.
		/// </summary>
		public bool Load(int userId, int day) {
			// Clearing first leaves an empty record whenever the load fails.
			this.Clear();

			if( userId <= 0 || day <= 0 ) {
				return false;
			}

			DORDANOR.Model.Databases.IDatabaseProvider db= DORDANOR.Model.Databases.Database.GetProvider();
			db.PrepareQuery("SELECT Disabled, Modified FROM CalendarDays WHERE UserId = $UserId AND Day = $Day");
			db.AddParam("UserId", userId, DbType.Int32);
			db.AddParam("Day", day, DbType.Int32);

			using( IDataReader reader= db.ExecuteReader() ) {
				if( reader.Read() ) {
					this.userId= userId;
					this.day= day;
					// Column indexes 0 and 1 follow the order Disabled, Modified in the SELECT.
					this.disabled= reader.GetBoolean(0);
					this.modified= reader.GetDateTime(1);
					// A loaded record starts unchanged, so Update writes nothing until a property
					// changes.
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
			// Unchanged or invalid records are not written and the method returns false.
			if( ! this.changed || ! this.IsValid() ) {
				return false;
			}

			DORDANOR.Model.Databases.IDatabaseProvider db= DORDANOR.Model.Databases.Database.GetProvider();

			db.PrepareQuery("UPDATE CalendarDays SET Disabled = $Disabled, Modified = $Modified WHERE UserId = $UserId AND Day = $Day");
			db.AddParam("UserId", this.userId, DbType.Int32);
			db.AddParam("Day", this.day, DbType.Int32);

			db.AddParam("Disabled", this.disabled, DbType.Boolean);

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
			// INSERT OR REPLACE overwrites an existing row for the same user and day.
			db.PrepareQuery("INSERT OR REPLACE INTO CalendarDays (UserId, Day, Disabled, Modified) VALUES ($UserId, $Day, $Disabled, $Modified)");
			db.AddParam("UserId", this.userId, DbType.Int32);
			db.AddParam("Day", this.day, DbType.Int32);

			db.AddParam("Disabled", this.disabled, DbType.Boolean);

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
			if( this.userId == 0 || this.day == 0 ) {
				return false;
			}

			DORDANOR.Model.Databases.IDatabaseProvider db= DORDANOR.Model.Databases.Database.GetProvider();
			db.PrepareQuery("DELETE FROM CalendarDays WHERE UserId = $UserId AND Day = $Day");
			db.AddParam("UserId", this.userId, DbType.Int32);
			db.AddParam("Day", this.day, DbType.Int32);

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
			return this.userId > 0 && this.day > 0;
		}

		/// <summary>
		/// Clear current selected object.
		/// </summary>
		public override void Clear() {
			// Unlike the other entities, Clear here does not reset changed, so a pending change
			// survives Clear and Delete.
			userId= 0;
			day= 0;
			disabled= false;
			modified= DateTime.MinValue;
		}

		#region IEquatable

		public bool Equals(EntityCalendarDay e) {
			if( e == null ) {
				return false;
			}

			if( object.ReferenceEquals( this, e ) ) {
				return true;
			}

			return userId == e.userId && day == e.day;
		}

		/// <summary>
		/// Compare object from class.
		/// </summary>
		/// <returns>The equals.</returns>
		/// <param name="e">E.</param>
		public override bool Equals(Entity e) {
			return Equals(e as EntityCalendarDay);
		}

		/// <summary>
		/// Compare object from class object, dynamic cast.
		/// </summary>
		/// <returns>The equals.</returns>
		/// <param name="obj">Object.</param>
		public override bool Equals(object obj) {
			return Equals(obj as EntityCalendarDay);
		}

		/// <summary>
		/// Hash code for this instance.
		/// </summary>
		public override int GetHashCode() {
			// XOR of the two key fields, matching the fields Equals compares.
			return userId.GetHashCode() ^ day.GetHashCode();
		}

		#endregion
	}
}
