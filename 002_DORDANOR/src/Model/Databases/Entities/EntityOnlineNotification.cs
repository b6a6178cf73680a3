/*
 * Maps one row of the OnlineNotifications table, identified by a positive Id, to an object holding
 * its validity window, type, content and disabled and synchronized flags. Setters normalise values
 * and raise the inherited changed flag only on a real change. Load fills the fields from a query
 * and resets that flag, while Update and Insert write the fields back only when the flag is set
 * and the Id is valid. Delete removes the row by Id and clears the object afterwards, and equality
 * and hashing use the Id alone.
 */
namespace DORDANOR.Model.Databases.Entities
{
    using System;
    using System.Data;
    using System.Diagnostics;
    using DORDANOR.Model.Databases;

    [DebuggerDisplay("Id={Id}")]
    public class EntityOnlineNotification : Entity, IEquatable<EntityOnlineNotification>
    {
        #region Fields

        private Int32 id;
        private DateTime validFrom;
        private DateTime validTo;
        private String type;
        private String content;
        private Boolean disabled;
        private Boolean synchronized;

        #endregion
        #region Properties

        /// <summary>
        /// Values of zero or below are stored as 0, which IsValid treats as no record; for example,
        /// Id = -3 leaves 0.
        /// </summary>
        public Int32 Id { get { return this.id; } set { Int32 val = value > 0 ? value : 0; if (val != this.id) { this.id = val; this.changed = true; } } }
        public DateTime ValidFrom { get { return this.validFrom; } set { if (value != this.validFrom) { this.validFrom = value; this.changed = true; } } }
        public DateTime ValidTo { get { return this.validTo; } set { if (value != this.validTo) { this.validTo = value; this.changed = true; } } }
        /// <summary>
        /// Null becomes an empty string and other text is trimmed before the comparison, so
        /// reassigning the same text with extra spaces is not counted as a change.
        /// </summary>
        public String Type { get { return this.type; } set { String val = value != null ? value.Trim() : String.Empty; if (val != this.type) { this.type = val; this.changed = true; } } }
        public String Content { get { return this.content; } set { String val = value != null ? value.Trim() : String.Empty; if (val != this.content) { this.content = val; this.changed = true; } } }
        public Boolean Disabled { get { return this.disabled; } set { if (value != this.disabled) { this.disabled = value; this.changed = true; } } }
        public Boolean Synchronized { get { return this.synchronized; } set { if (value != this.synchronized) { this.synchronized = value; this.changed = true; } } }

        #endregion

        public EntityOnlineNotification() { this.Clear(); }
        
        #region Functionality

        public Boolean Load(Int32 Id)
        {
            // Clearing first means that a miss, or an Id of zero or below, leaves an object with
            // Id 0 that IsValid rejects.
            this.Clear();
            if (Id <= 0) { return false; }
            
            IDatabaseProvider db = Database.GetProvider();
            db.PrepareQuery("SELECT ValidFrom, ValidTo, Type, Content, Disabled, Synchronized FROM OnlineNotifications WHERE Id = $Id");
            db.AddParam("Id", Id, DbType.Int32);
            using (IDataReader reader = db.ExecuteReader()) {
                if (reader.Read()) {
                    // Assigning through the Id property raises the changed flag, and the reset
                    // below clears it, so a freshly loaded object is reported as unchanged.
                    this.Id = Id;
                    this.validFrom = reader.GetDateTime(0);
                    this.validTo = reader.GetDateTime(1);
                    this.type = reader.GetString(2);
                    this.content = reader.GetString(3);
                    this.disabled = reader.GetBoolean(4);
                    this.synchronized = reader.GetBoolean(5);
                    this.changed = false;
                    return true;
                }
            }
            return false;
        }

        public override Boolean Update()
        {
            // The query is skipped when nothing changed since the last load or save, or when the
            // Id is not positive.
            if (this.changed == false) { return false; }
            if (this.IsValid() == false) { return false; }
            IDatabaseProvider db = Database.GetProvider();
            db.PrepareQuery("UPDATE OnlineNotifications SET ValidFrom = $ValidFrom, ValidTo = $ValidTo, Type = $Type, Content = $Content, Disabled = $Disabled, Synchronized = $Synchronized WHERE Id = $Id");
            db.AddParam("Id", this.id, DbType.Int32);
            db.AddParam("ValidFrom", this.validFrom, DbType.DateTime);
            db.AddParam("ValidTo", this.validTo, DbType.DateTime);
            db.AddParam("Type", this.type, DbType.String);
            db.AddParam("Content", this.content, DbType.String);
            db.AddParam("Disabled", this.disabled, DbType.Boolean);
            db.AddParam("Synchronized", this.synchronized, DbType.Boolean);
            Int32 updated = db.ExecuteNonQuery();
            // If no row has this Id, the method returns false and the flag stays set, so a
            // following Insert can still write the data.
            if (updated > 0) { this.changed = false; }
            return updated > 0;
        }

        public override Boolean Insert()
        {
            if (this.changed == false) { return false; }
            if (this.IsValid() == false) { return false; }
            IDatabaseProvider db = Database.GetProvider();
            // Because of INSERT OR REPLACE, a row that conflicts on a unique key is replaced
            // rather than rejected.
            db.PrepareQuery("INSERT OR REPLACE INTO OnlineNotifications (Id, ValidFrom, ValidTo, Type, Content, Disabled, Synchronized) VALUES ($Id, $ValidFrom, $ValidTo, $Type, $Content, $Disabled, $Synchronized)");
            db.AddParam("Id", this.Id, DbType.Int32);
            db.AddParam("ValidFrom", this.validFrom, DbType.DateTime);
            db.AddParam("ValidTo", this.validTo, DbType.DateTime);
            db.AddParam("Type", this.type, DbType.String);
            db.AddParam("Content", this.content, DbType.String);
            db.AddParam("Disabled", this.disabled, DbType.Boolean);
            db.AddParam("Synchronized", this.synchronized, DbType.Boolean);
            Int32 updated = db.ExecuteNonQuery();
            if (updated > 0) { this.changed = false; }
            return updated > 0;
        }

        public override Boolean Delete()
        {
            // A cleared object has Id 0 and returns false without a query; after a successful
            // delete Clear zeroes the Id, so a repeated call also stops here.
            if (this.id == 0) { return false; }
            IDatabaseProvider db = Database.GetProvider();
            db.PrepareQuery("DELETE FROM OnlineNotifications WHERE Id = $Id");
            db.AddParam("Id", this.Id, DbType.Int32);
            Int32 deleted = db.ExecuteNonQuery();
            if (deleted > 0) { this.Clear(); }
            return deleted > 0;
        }

        public override Boolean IsValid()
        {
            return this.id > 0;
        }

        public override void Clear()
        {
            this.id = 0;
            // DateTime.MinValue is the reset value for both bounds of the validity window.
            this.validFrom = DateTime.MinValue;
            this.validTo = DateTime.MinValue;
            this.type = String.Empty;
            this.content = String.Empty;
            this.disabled = false;
            this.synchronized = false;
        }

        public Boolean Equals(EntityOnlineNotification e)
        {
            if (e == null) { return false; }
            if (Object.ReferenceEquals(this, e)) { return true; }
            // Only Id is compared, so two copies with different content but the same Id are equal;
            // GetHashCode uses the same single field, which keeps the two consistent.
            return this.id == e.id;
        }

        public override Boolean Equals(Entity e) { return this.Equals(e as EntityOnlineNotification); }

        public override Boolean Equals(Object obj) { return this.Equals(obj as EntityOnlineNotification); }

        public override Int32 GetHashCode() { return this.id.GetHashCode(); }

        #endregion
    }
}
