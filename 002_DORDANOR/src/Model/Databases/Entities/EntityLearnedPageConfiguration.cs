/*
 * Maps one row of the LearnedPagesConfiguration table to an object that tracks unsaved edits
 * through the inherited changed flag; a row is keyed by user, course and page number. Property
 * setters normalise their input and raise that flag only when a value actually differs. Load
 * writes fields directly, so a freshly read object starts unchanged. Update and Insert run only
 * when the flag is set and IsValid accepts the key, and clear the flag on success; Delete clears
 * the whole object once a row is removed. Equality and hashing use the three key fields alone.
 */
namespace DORDANOR.Model.Databases.Entities
{
    using System;
    using System.Data;
    using System.Diagnostics;
    using DORDANOR.Model.Databases;
    
    
    [DebuggerDisplay("UserId={UserId}, CourseId={CourseId}, PageNumber={PageNumber}")]
    public class EntityLearnedPageConfiguration : Entity, IEquatable<EntityLearnedPageConfiguration>
    {
        #region Fields

        private Int32 userId;
        private Int32 courseId;
        private Int32 pageNumber;
        private String exerciseConfiguration;
        private Boolean removed;
        private DateTime modified;
        
        #endregion
        #region Properties

        /// <summary>
        /// Zero or negative input is stored as 0, so PageNumber = -5 leaves 0, which IsValid later
        /// rejects; the same rule holds for UserId and CourseId, and the changed flag is raised
        /// only when the stored value differs.
        /// </summary>
        public Int32 UserId { get { return this.userId; } set { Int32 val = value > 0 ? value : 0; if (val != this.userId) { this.userId = val; this.changed = true; } } }
        public Int32 CourseId { get { return this.courseId; } set { Int32 val = value > 0 ? value : 0; if (val != this.courseId) { this.courseId = val; this.changed = true; } } }
        public Int32 PageNumber { get { return this.pageNumber; } set { Int32 val = value > 0 ? value : 0; if (val != this.pageNumber) { this.pageNumber = val; this.changed = true; } } }
        /// <summary>
        /// Null becomes an empty string and other input is trimmed before the comparison, so
        /// assigning "  abc " over "abc" does not mark the object changed.
        /// </summary>
        public String ExerciseConfiguration { get { return this.exerciseConfiguration; } set { String val = value != null ? value.Trim() : String.Empty; if (val != this.exerciseConfiguration) { this.exerciseConfiguration = val; this.changed = true; } } }
        public Boolean Removed { get { return this.removed; } set { if (value != this.removed) { this.removed = value; this.changed = true; } } }
        public DateTime Modified { get { return this.modified; } set { if (value != this.modified) { this.modified = value; this.changed = true; } } }

        #endregion

        public EntityLearnedPageConfiguration() { this.Clear(); }

        #region Functionality

        public Boolean Load(Int32 userId, Int32 courseId, Int32 pageNum)
        {
            // Clearing first means that a failed lookup leaves an empty, invalid object rather
            // than the previous row's values.
            this.Clear();
            if (courseId <= 0 || pageNum <= 0) { return false; }
            
            IDatabaseProvider db = Database.GetProvider();
            db.PrepareQuery("SELECT ExerciseConfiguration, Removed, Modified FROM LearnedPagesConfiguration WHERE UserId = $UserId AND CourseId = $CourseId AND PageNumber = $PageNumber");
            db.AddParam("UserId", userId, DbType.Int32);
            db.AddParam("CourseId", courseId, DbType.Int32);
            db.AddParam("PageNumber", pageNum, DbType.Int32);
            using (IDataReader reader = db.ExecuteReader()) {
                if (reader.Read()) {
                    // Fields are assigned only once a row is found, and they bypass the property
                    // setters, so the changed flag stays false for a freshly loaded row.
                    this.userId = userId;
                    this.courseId = courseId;
                    this.pageNumber = pageNum;
                    this.exerciseConfiguration = reader.GetString(0);
                    this.removed = reader.GetBoolean(1);
                    this.modified = reader.GetDateTime(2);
                    this.changed = false;
                    return true;
                }
            }
            return false;
        }

        public override Boolean Update()
        {
            // No query is sent unless a property changed since the last load or save, and an
            // incomplete key also returns false without touching the database.
            if (this.changed == false) { return false; }
            if (this.IsValid() == false) { return false; }
            IDatabaseProvider db = Database.GetProvider();
            db.PrepareQuery("UPDATE LearnedPagesConfiguration SET ExerciseConfiguration = $ExerciseConfiguration, Removed = $Removed, Modified = $Modified WHERE UserId = $UserId AND CourseId = $CourseId AND PageNumber = $PageNumber");
            db.AddParam("UserId", this.userId, DbType.Int32);
            db.AddParam("CourseId", this.courseId, DbType.Int32);
            db.AddParam("PageNumber", this.pageNumber, DbType.Int32);
            db.AddParam("ExerciseConfiguration", this.exerciseConfiguration, DbType.String);
            db.AddParam("Removed", this.removed, DbType.Boolean);
            db.AddParam("Modified", this.modified, DbType.DateTime);
            Int32 updated = db.ExecuteNonQuery();
            // The flag is cleared only when a row matched; if no row has this key, the method
            // returns false and the edits stay pending, so Insert can still write them.
            if (updated > 0) { this.changed = false; }
            return updated > 0;
        }

        public override Boolean Insert()
        {
            if (this.changed == false) { return false; }
            if (this.IsValid() == false) { return false; }
            IDatabaseProvider db = Database.GetProvider();
            // Because of INSERT OR REPLACE, a row that conflicts on a unique key is replaced
            // rather than making the call fail.
            db.PrepareQuery("INSERT OR REPLACE INTO LearnedPagesConfiguration (UserId, CourseId, PageNumber, ExerciseConfiguration, Removed, Modified) VALUES ($UserId, $CourseId, $PageNumber, $ExerciseConfiguration, $Removed, $Modified)");
            db.AddParam("UserId", this.userId, DbType.Int32);
            db.AddParam("CourseId", this.courseId, DbType.Int32);
            db.AddParam("PageNumber", this.pageNumber, DbType.Int32);
            db.AddParam("ExerciseConfiguration", this.exerciseConfiguration, DbType.String);
            db.AddParam("Removed", this.removed, DbType.Boolean);
            db.AddParam("Modified", this.modified, DbType.DateTime);
            Int32 updated = db.ExecuteNonQuery();
            if (updated > 0) { this.changed = false; }
            return updated > 0;
        }

        public override Boolean Delete()
        {
            // A cleared object has zero course and page, so it returns false without a query;
            // after a successful delete Clear resets the key, so a repeated call also stops here.
            if (this.courseId == 0 || this.pageNumber == 0) { return false; }
            IDatabaseProvider db = Database.GetProvider();
            db.PrepareQuery("DELETE FROM LearnedPagesConfiguration WHERE UserId = $UserId AND CourseId = $CourseId AND PageNumber = $PageNumber");
            db.AddParam("UserId", this.userId, DbType.Int32);
            db.AddParam("CourseId", this.courseId, DbType.Int32);
            db.AddParam("PageNumber", this.pageNumber, DbType.Int32);
            Int32 deleted = db.ExecuteNonQuery();
            if (deleted > 0) { this.Clear(); }
            return deleted > 0;
        }

        public override Boolean IsValid()
        {
            // All three key parts must be positive; the setters and Clear store 0 for a missing
            // part, so such an object cannot be updated or inserted.
            return this.userId > 0 && this.courseId > 0 && this.pageNumber > 0;
        }

        public override void Clear()
        {
            this.changed = false;
            this.userId = 0;
            this.courseId = 0;
            this.pageNumber = 0;
            this.exerciseConfiguration = String.Empty;
            this.removed = false;
            this.modified = DateTime.MinValue;
        }

        public Boolean Equals(EntityLearnedPageConfiguration e)
        {
            if (e == null) { return false; }
            if (Object.ReferenceEquals(this, e)) { return true; }
            // Only the key is compared, so two objects for the same page with different
            // configuration text or a different Removed flag are equal.
            return this.userId == e.userId && this.courseId == e.courseId && this.pageNumber == e.pageNumber;
        }

        public override Boolean Equals(Entity e) { return this.Equals(e as EntityLearnedPageConfiguration); }

        public override Boolean Equals(Object obj) { return this.Equals(obj as EntityLearnedPageConfiguration); }

        /// <summary>
        /// An Int32 hashes to its own value, so the XOR mixes the raw numbers: key (1, 2, 3) gives
        /// 1 ^ 2 ^ 3 = 0, and a swapped key such as (2, 1, 3) hashes the same, leaving Equals to
        /// tell them apart.
        /// </summary>
        public override Int32 GetHashCode() { return this.userId.GetHashCode() ^ this.courseId.GetHashCode() ^ this.pageNumber.GetHashCode(); }

        #endregion
    }    
}
