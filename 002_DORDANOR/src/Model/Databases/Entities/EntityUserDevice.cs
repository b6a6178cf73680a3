/*
 * Maps the one UserDevice row for a user id to an object holding that user's device id, and loads,
 * writes and deletes it through the database provider. The setters normalize input and set the
 * changed flag only when a value really differs. Insert and Update do nothing unless that flag is
 * set and the object is valid, and they clear the flag once a row is affected. Load and a
 * successful Delete reset the object through Clear.
 */
using System;
using System.Data;
using System.Diagnostics;


namespace DORDANOR.Model.Databases.Entities {

	[DebuggerDisplay("UserId={userId} DeviceId={deviceId}")]
	public class EntityUserDevice : Entity, IEquatable<EntityUserDevice> {

		#region ATTRIBUTES (PRIVATE)

		private Int32  userId;		// [p]
		private String deviceId;	// [r]

		#endregion

		#region PROPERTIES (PUBLIC)
		
		public Int32  UserId {
			get { return userId; }
			set {
				// Zero or negative ids collapse to 0, which IsValid treats as unset; for example,
				// setting -5 stores 0.
				Int32 v = value > 0 ? value : 0;
				if (v != userId) { userId = v; changed = true; }
			}
		}
		public String DeviceId {
			get { return deviceId; }
			set {
				// Null becomes empty and whitespace is trimmed, so " ab " over "ab" doesn't mark a
				// change.
				String v = value?.Trim() ?? String.Empty;
				if (v != deviceId) { deviceId = v; changed = true; }
			}
		}
		
		#endregion
		#region CONSTRUCTORS

		public      EntityUserDevice	() { Clear(); }

		#endregion

		#region METHODS (PUBLIC)

		public bool Load(Int32 userId) {
			// Clearing first means a failed lookup leaves the object empty instead of holding an
			// earlier row.
			Clear ();
	
			if (userId <= 0) return false;
			
			var provider = Database.GetProvider ();
			provider.PrepareQuery (
				"SELECT " +
					"DeviceId " +
				"FROM " +
					"UserDevice " +
				"WHERE " +
					"UserId	= $UserId");
			provider.AddParam ("UserId",	userId,					DbType.Int32);
			
			using (var reader = provider.ExecuteReader()) {
				if (reader.Read ()) {

					// Fields are set directly, bypassing the setters, so a freshly read row isn't
					// flagged as changed.
					this.userId				= userId;
					this.deviceId			= reader.GetString (0);
					this.changed			= false;
					return true;
				}
			}
			return false;
		}

		public override bool Update() {
			if (!changed)			return false;
			if (!IsValid())		return false;

			var provider = Database.GetProvider ();
			provider.PrepareQuery (
				"UPDATE " +
					"UserDevice " +
				"SET " +
					"DeviceId = $DeviceId " +
				"WHERE " +
					"UserId	= $UserId");
			provider.AddParam ("UserId",	userId,		DbType.Int32);
			provider.AddParam ("DeviceId",	deviceId,	DbType.String);
		   
			Int32 rows = provider.ExecuteNonQuery ();
			// The flag stays set when no row matched, so a later Insert can still write the data.
			if (rows > 0)		changed	= false;
			return rows > 0;
		}

		public override bool Insert() {
			if (!changed)		return false;
			if (!IsValid())		return false;

			var provider = Database.GetProvider ();
			provider.PrepareQuery (
				"INSERT OR REPLACE INTO UserDevice " +
					"(UserId, DeviceId) " +
				"VALUES ($UserId, $DeviceId)");
			provider.AddParam ("UserId",	userId,		DbType.Int32);
			provider.AddParam ("DeviceId",	deviceId,	DbType.String);

			Int32 rows = provider.ExecuteNonQuery ();
			if (rows > 0)			changed	= false;
			return rows > 0;
		}

		public override bool Delete() {
			// Id 0 means unset, so an empty object never issues a delete.
			if (userId == 0)	return false;
		   
			var provider = Database.GetProvider ();
			provider.PrepareQuery ("DELETE FROM UserDevice WHERE UserId = $UserId");
			provider.AddParam ("UserId",	userId,		DbType.Int32);
			Int32 rows = provider.ExecuteNonQuery ();
			if (rows > 0)		Clear ();
			return rows > 0;
		}
		public override bool IsValid() {
			return userId   > 0 &&
					!String.IsNullOrEmpty (deviceId);
		}
		public override void Clear() {
			userId			= 0;
			deviceId		= String.Empty;		
			changed			= false;
		}
		#endregion

		#region EQUATABILITY

		public bool Equals(EntityUserDevice e) {
			if (e == null)				return false;
			if (ReferenceEquals(this, e))	return true;
			return
				userId	== e.userId &&
				deviceId	== e.deviceId;
		}
		public override bool Equals(Entity e) {
			return Equals (e as EntityUserDevice);
		}
		public override bool Equals(Object obj) {
			return Equals(obj as EntityUserDevice);
		}
		public override int GetHashCode() {
			// deviceId stays non-null through Clear, the setter and Load, so this call doesn't
			// throw.
			return
				userId.GetHashCode()   ^
				deviceId.GetHashCode();
		}
		#endregion
	}
}
