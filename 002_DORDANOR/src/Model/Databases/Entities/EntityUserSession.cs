/*
 * Maps one row of the UserSessions table, keyed by a string Id, onto a change-tracked entity.
 * Property setters normalize input and set the inherited changed flag only when a value actually
 * differs. Insert and Update write only while that flag is set and Id is non-empty, and they clear
 * the flag once a row is affected. Load fills fields directly, so a freshly read session starts
 * unchanged, while Delete and every Load start reset the object through Clear. Equality and
 * hashing depend on Id alone.
 */
using System;
using System.Data;

namespace DORDANOR.Model.Databases.Entities
{
    /// <summary>
    /// Represents a user session entity.
    /// </summary>
    public class EntityUserSession : Entity, IEquatable<EntityUserSession>
    {
	    #region Variables

        /// <summary>
        /// Clear, the Id setter and Load all assign non-null values here, which lets GetHashCode
        /// call id.GetHashCode directly.
        /// </summary>
        private string id;
        private int userId;
        private string userName;
        private string userEmail;

        #endregion

        #region Properties

        public string Id
        {
            get => id;
            set
            {
                // Null becomes empty and whitespace is trimmed before comparing, so setting "  abc
                // " stores "abc" and setting "abc" again leaves changed as it was.
                string v = value?.Trim() ?? string.Empty;
                if (v != id)
                {
                    id = v;
                    changed = true;
                }
            }
        }

        public int UserId
        {
            get => userId;
            set
            {
                // Zero and negative values collapse to 0: setting -5 stores 0, and if userId was
                // already 0 the entity stays unchanged.
                int v = (value > 0) ? value : 0;
                if (v != userId)
                {
                    userId = v;
                    changed = true;
                }
            }
        }

        public string UserName
        {
            get => userName;
            set
            {
                string v = value?.Trim() ?? string.Empty;
                if (v != userName)
                {
                    userName = v;
                    changed = true;
                }
            }
        }

        public string UserEmail
        {
            get => userEmail;
            set
            {
                string v = value?.Trim() ?? string.Empty;
                if (v != userEmail)
                {
                    userEmail = v;
                    changed = true;
                }
            }
        }
	    #endregion

	    #region Constructor

	    public EntityUserSession()
        {
            Clear();
        }
	    #endregion

	    #region Methods

	    /// <summary>
	    /// Loads the session data from the database by id.
	    /// </summary>
	    public bool Load(string id)
        {
            // Clearing first means a null, empty or unmatched id leaves the entity blank and
            // unchanged instead of holding values from an earlier load.
            Clear();
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            IDatabaseProvider db = Database.GetProvider();
            db.PrepareQuery("SELECT UserId, UserName, UserEmail FROM UserSessions WHERE Id = $Id");
            db.AddParam("Id", id, DbType.String);
            using (IDataReader reader = db.ExecuteReader())
            {
                if (reader.Read())
                {
                    // Fields are assigned directly, bypassing the setters, so the id is kept
                    // exactly as passed, without trimming, and changed is reset to false just
                    // below.
                    this.id = id;
                    userId = reader.GetInt32(0);
                    userName = reader.GetString(1);
                    userEmail = reader.GetString(2);
                    changed = false;
                    return true;
                }
            }
            return false;
        }

	    /// <summary>
	    /// Updates the session data in the database.
	    /// </summary>
	    public override bool Update()
        {
            // An entity just loaded or saved has changed set to false, so calling Update without
            // touching a property returns false without running the query.
            if (!changed || !IsValid())
            {
                return false;
            }
            IDatabaseProvider db = Database.GetProvider();
            db.PrepareQuery("UPDATE UserSessions SET UserId = $UserId, UserName = $UserName, UserEmail = $UserEmail WHERE Id = $Id");
            db.AddParam("Id", id, DbType.String);
            db.AddParam("UserId", userId, DbType.Int32);
            db.AddParam("UserName", userName, DbType.String);
            db.AddParam("UserEmail", userEmail, DbType.String);
            int i = db.ExecuteNonQuery();
            // A zero count, such as when no row matches the Id, leaves changed true, so a later
            // Insert still proceeds.
            if (i > 0)
            {
                changed = false;
            }
            return i > 0;
        }

	    /// <summary>
	    /// Inserts the session data into the database.
	    /// </summary>
	    public override bool Insert()
        {
            if (!changed || !IsValid())
            {
                return false;
            }
            IDatabaseProvider db = Database.GetProvider();
            // INSERT OR REPLACE replaces a conflicting existing row instead of failing, so Insert
            // can overwrite a stored session.
            db.PrepareQuery("INSERT OR REPLACE INTO UserSessions (Id, UserId, UserName, UserEmail) VALUES ($Id, $UserId, $UserName, $UserEmail)");
            db.AddParam("Id", id, DbType.String);
            db.AddParam("UserId", userId, DbType.Int32);
            db.AddParam("UserName", userName, DbType.String);
            db.AddParam("UserEmail", userEmail, DbType.String);
            int i = db.ExecuteNonQuery();
            if (i > 0)
            {
                changed = false;
            }
            return i > 0;
        }

	    /// <summary>
	    /// Deletes the session data from the database.
	    /// </summary>
	    public override bool Delete()
        {
            // Delete ignores changed, so it runs for a loaded or a newly filled entity as long as
            // Id is set.
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            IDatabaseProvider db = Database.GetProvider();
            db.PrepareQuery("DELETE FROM UserSessions WHERE Id = $Id");
            db.AddParam("Id", id, DbType.String);
            int i = db.ExecuteNonQuery();
            if (i > 0)
            {
                // After a successful delete the object is blank, so IsValid is false and Update or
                // Insert is refused until Id is set again.
                Clear();
            }
            return i > 0;
        }

	    /// <summary>
	    /// Checks if the session data in the database is valid.
	    /// </summary>
	    public override bool IsValid()
        {
            return !string.IsNullOrEmpty(id);
        }

	    /// <summary>
	    /// Resets the element data to its default state.
	    /// </summary>
	    public override void Clear()
        {
            id = string.Empty;
            userId = 0;
            userName = string.Empty;
            userEmail = string.Empty;
            changed = false;
        }

	    /// <summary>
	    /// Checks if this session data is equal to another session data object.
	    /// </summary>
	    public bool Equals(EntityUserSession e)
        {
            if (e == null)
            {
                return false;
            }
            if (ReferenceEquals(this, e))
            {
                return true;
            }
            // Only Id is compared, so two cleared entities, both with an empty Id, count as equal
            // and the user fields are ignored.
            return id == e.id;
        }

	    /// <summary>
	    /// Overrides the default Equals method to compare two session data objects.
	    /// </summary>
	    public override bool Equals(Entity e)
        {
            return Equals(e as EntityUserSession);
        }

	    /// <summary>
	    /// Overrides the default Equals method to compare two session data objects.
	    /// </summary>
	    public override bool Equals(object obj)
        {
            return Equals(obj as EntityUserSession);
        }

	    public override int GetHashCode()
        {
            // Hashes the same single field that Equals compares, so equal entities produce equal
            // hash codes.
            return id.GetHashCode();
        }
	    #endregion
    }
}
