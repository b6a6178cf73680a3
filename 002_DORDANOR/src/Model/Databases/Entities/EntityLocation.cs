/*
 * Holds the single Zone value stored in the Location table, with the same change tracking as the
 * other entities. The setter raises the changed flag, Load reads the first row without raising it,
 * and Update writes the zone back. The record can only be read and updated through this class,
 * never created or removed.
 */
namespace DORDANOR.Model.Databases.Entities
{
    using System;
    using System.Data;
    using System.Diagnostics;
    using DORDANOR.Controllers;

    [DebuggerDisplay("Zone={zone}")]
    public class EntityLocation : Entity, IEquatable<EntityLocation>
    {
        #region Fields

        private URL_ZONE zone;

        #endregion
        #region Properties

        public URL_ZONE Zone { get { return this.zone; } set { if (value != this.zone) { this.zone = value; this.changed = true; } } }

        #endregion

        public EntityLocation() { this.Clear(); }

        #region Functionality

        public Boolean Load()
        {
            this.Clear();
            // Only the first row is read; the zone is stored as a 16-bit integer and cast to
            // URL_ZONE.
            using (IDataReader reader = Database.GetProvider().ExecuteReader("SELECT Zone FROM Location")) {
                if (reader.Read()) {
                    this.zone = (URL_ZONE)reader.GetInt16(0);
                    this.changed = false;
                    return true;
                }
            }
            return false;
        }

        public override Boolean Update()
        {
            if (this.changed == false) { return false; }
            // IsValid always returns true here, so only the changed flag decides whether the query
            // runs.
            if (this.IsValid() == false) { return false; }
            IDatabaseProvider db = Database.GetProvider();
            // The statement has no WHERE clause, so every row of the table receives the new zone.
            db.PrepareQuery("UPDATE Location SET Zone = $Zone");
            db.AddParam("Zone", this.zone, DbType.Int16);
            Int32 updated = db.ExecuteNonQuery();
            if (updated > 0) { this.changed = false; }
            return updated > 0;
        }

        // Can not new or delete entity.
        public override Boolean Insert() { throw new NotSupportedException(); }

        public override Boolean Delete() { throw new NotSupportedException(); }

        public override Boolean IsValid() { return true; /* Entity always in valid state. */ }

        public override void Clear()
        {
            // UNDEFINED is the reset value, so a failed Load leaves the zone at UNDEFINED.
            this.zone = URL_ZONE.UNDEFINED;

            this.changed = false;
        }

        public Boolean Equals(EntityLocation e)
        {
            if (e == null) { return false; }
            if (Object.ReferenceEquals(this, e)) { return true; }
            return this.zone == e.zone;
        }

        public override Boolean Equals(Entity e) { return this.Equals(e as EntityLocation); }

        public override Boolean Equals(Object obj) { return this.Equals(obj as EntityLocation); }

        public override Int32 GetHashCode() { return this.zone.GetHashCode(); }

        #endregion
    }
}
