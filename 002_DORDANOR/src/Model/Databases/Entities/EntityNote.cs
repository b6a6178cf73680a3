/*
 * Maps one row of the Notes table, a user's note on a page of a course, to an object that tracks
 * unsaved edits. Every property setter normalizes its input and sets the inherited changed flag
 * only when the stored value actually differs. Update and Insert skip the database entirely while
 * that flag is clear. Load reads a row by Id or by the UserId, CourseId and PageNumber triple,
 * writing fields directly so freshly loaded state counts as unchanged. Delete removes the row by
 * Id and resets the object through Clear, and equality and hashing rest on Id alone.
 */
using System;
using System.Data;
using System.Diagnostics;

#pragma warning disable 659

namespace DORDANOR.Model.Databases.Entities
{
    [DebuggerDisplay("Id={Id}, UserId={UserId}, CourseId={CourseId}, PageNumber={PageNumber}")]
    public class EntityNote : Entity, IEquatable<EntityNote>
    {
        /// <summary>
        /// Zero means the note has no database row yet; IsValid and Delete treat an id of 0 as
        /// unsaved.
        /// </summary>
        private int       id;
        private int       userId;
        private int       courseId;
        private int       pageNumber;
        private string    content;
        private bool      removed;
        private DateTime  modified;

        public int Id
        {
            get { return id; }
            set
            {
                // Negative or zero input collapses to 0, so setting Id to -5 stores 0 and marks a
                // change only if id was nonzero before.
                int val = value > 0 ? value : 0;
                if (val != id)
                {
                    id = val;
                    changed = true;
                }
            }
        }

        public int UserId
        {
            get { return userId; }
            set
            {
                int val = value > 0 ? value : 0;
                if (val != userId)
                {
                    userId = val;
                    changed = true;
                }
            }
        }

        public int CourseId
        {
            get { return courseId; }
            set
            {
                int val = value > 0 ? value : 0;
                if (val != courseId)
                {
                    courseId = val;
                    changed = true;
                }
            }
        }

        public int PageNumber
        {
            get { return pageNumber; }
            set
            {
                int val = value > 0 ? value : 0;
                if (val != pageNumber)
                {
                    pageNumber = val;
                    changed = true;
                }
            }
        }

        public string Content
        {
            get { return content; }
            set
            {
                // Null becomes an empty string and other text is trimmed before comparing, so
                // assigning "  hi " over a stored "hi" leaves changed untouched.
                string val = value != null ? value.Trim() : string.Empty;
                if (val != content)
                {
                    content = val;
                    changed = true;
                }
            }
        }

        public bool Removed
        {
            get { return removed; }
            set
            {
                if (value != removed)
                {
                    removed = value;
                    changed = true;
                }
            }
        }

        public DateTime Modified
        {
            get { return modified; }
            set
            {
                if (value != modified)
                {
                    modified = value;
                    changed = true;
                }
            }
        }

        public EntityNote() 
        {
            Clear();
        }

        public bool Load(int id)
        {
            // Clearing first means a failed lookup, including a rejected id, leaves the object
            // blank instead of holding a previous note.
            Clear();

            if (id <= 0) return false;

            string queryText = string.Format("SELECT UserId, CourseId, PageNumber, Content, Removed, Modified FROM Notes " +
                                             "WHERE Id = {0}", id);

            IDataReader reader = Database.GetProvider().ExecuteReader(queryText);

            using(reader)
            {
                if (reader.Read())
                {
                    // Fields are written directly rather than through the setters, which skips the
                    // clamping and trimming and keeps changed from being set; the id argument is
                    // reused since the query does not select it.
                    this.id         = id;
                    this.userId     = reader.GetInt32(0);
                    this.courseId   = reader.GetInt32(1);
                    this.pageNumber = reader.GetInt32(2);
                    this.content    = reader.GetString(3);
                    this.removed    = reader.GetBoolean(4);
                    this.modified   = reader.GetDateTime(5);

                    // Resetting after the reads makes a just-loaded note count as clean, so Update
                    // returns false until a property really changes.
                    changed = false;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Looks a note up by its user, course and page; all three must be positive or the method
        /// returns false without querying, and only the first returned row is read.
        /// </summary>
        public bool Load(int userId, int courseId, int pageNumber)
        {
            Clear();

            if (userId <= 0 || courseId <= 0 || pageNumber <= 0) return false;

            IDatabaseProvider provider = Database.GetProvider();

            provider.PrepareQuery("SELECT Id, Content, Removed, Modified FROM Notes " +
                                  "WHERE UserId = $UserId " +
                                  "  AND CourseId = $CourseId " +
                                  "  AND PageNumber = $PageNumber");

            provider.AddParam("UserId"    , userId    , DbType.Int32);
            provider.AddParam("CourseId"  , courseId  , DbType.Int32);
            provider.AddParam("PageNumber", pageNumber, DbType.Int32);

            using (IDataReader reader = provider.ExecuteReader())
            {
                if (reader.Read())
                {
                    this.id         = reader.GetInt32(0);
                    this.userId     = userId;
                    this.courseId   = courseId;
                    this.pageNumber = pageNumber;
                    this.content    = reader.GetString(1);
                    this.removed    = reader.GetBoolean(2);
                    this.modified   = reader.GetDateTime(3);

                    changed = false;
                    return true;
                }
            }

            return false;
        }

        public override bool Update()
        {
            // Both a pending change and a positive id are required; an unsaved note or one with no
            // edits returns false without a query.
            if (!changed || !IsValid()) return false;

            IDatabaseProvider provider = Database.GetProvider();

            provider.PrepareQuery("UPDATE Notes " +
                                  "SET " +
                                  "  UserId   = $UserId, " +
                                  "  CourseId = $CourseId, " +
                                  "  PageNumber = $PageNumber, " +
                                  "  Content = $Content, " +
                                  "  Removed = $Removed, " +
                                  "  Modified = $Modified " +
                                  "WHERE Id = $Id");
            
            provider.AddParam("Id"        , id        , DbType.Int32);
            provider.AddParam("UserId"    , userId    , DbType.Int32);
            provider.AddParam("CourseId"  , courseId  , DbType.Int32);
            provider.AddParam("PageNumber", pageNumber, DbType.Int32);
            provider.AddParam("Content"   , content   , DbType.String);
            provider.AddParam("Removed"   , removed   , DbType.Boolean);
            provider.AddParam("Modified"  , modified  , DbType.DateTime);

            // ExecuteNonQuery reports affected rows; when no row has this Id the result is 0,
            // changed stays true and the method returns false.
            int result = provider.ExecuteNonQuery();
            if (result > 0)
            {
                changed = false;
            }

            return result > 0;
        }

        public override bool Insert()
        {
            // Insert does not need an id, but user, course and page must all be set. The Id column
            // is left out of the statement and id is not read back, so after a successful insert
            // IsValid still fails until the note is reloaded, for example through Load(userId,
            // courseId, pageNumber).
            if (!changed || this.userId == 0 || this.courseId == 0 || this.pageNumber == 0) return false;

            IDatabaseProvider provider = Database.GetProvider();

            provider.PrepareQuery("INSERT INTO Notes (UserId, CourseId, PageNumber, Content, Removed, Modified) " +
                                  "VALUES ($UserId, $CourseId, $PageNumber, $Content, $Removed, $Modified)");

            provider.AddParam("UserId"    , userId    , DbType.Int32);
            provider.AddParam("CourseId"  , courseId  , DbType.Int32);
            provider.AddParam("PageNumber", pageNumber, DbType.Int32);
            provider.AddParam("Content"   , content   , DbType.String);
            provider.AddParam("Removed"   , removed   , DbType.Boolean);
            provider.AddParam("Modified"  , modified  , DbType.DateTime);
            
            int result = provider.ExecuteNonQuery();
            if (result > 0)
            {
                changed = false;
            }

            return result > 0;
        }

        public override bool Delete()
        {
            // Delete ignores the changed flag and works for any note with a nonzero id.
            if (Id == 0) return false;

            string queryText = string.Format("DELETE FROM Notes WHERE Id = {0}", this.id);

            int result = Database.GetProvider().ExecuteNonQuery(queryText);
            if (result > 0)
            {
                // Resetting after a successful delete leaves id at 0, so a repeated Delete or
                // Update returns false without touching the database.
                Clear();
            }

            return result > 0;
        }

        public override bool IsValid()
        {
            return id > 0;
        }

        public override void Clear()
        {
            id         = 0;
            userId     = 0;
            courseId   = 0;
            pageNumber = 0;
            content    = string.Empty;
            removed    = false;
            modified   = DateTime.MinValue;
            changed    = false;
        }

        #region Comparison

        public bool Equals(EntityNote e)
        {
            if (e == null) return false;

            if (ReferenceEquals(this, e)) return true;

            // Only the ids are compared, so two different unsaved notes, both with id 0, count as
            // equal.
            return (id == e.id);
        }
        public override bool Equals(Entity e)
        {
            // Casting with as turns an entity of another type into null, which the typed overload
            // reports as not equal.
            return Equals(e as EntityNote);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as EntityNote);
        }

        public override int GetHashCode()
        {
            // Hashing the same id that Equals compares keeps equal notes in the same bucket; the
            // hash changes when Id is set, so a note held in a hash-based collection should keep
            // its Id.
            return id.GetHashCode();
        }

        #endregion
    }
}
