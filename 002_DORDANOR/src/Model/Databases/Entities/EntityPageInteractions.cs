/*
 * Maps one row of the PagesInteractions table onto an object holding a page's content text and
 * modification time; the row is keyed by course id and page number. Property setters normalise
 * their input and raise the inherited changed flag only when a value really differs. As a result,
 * Update and Insert skip the database when nothing was edited or the key is incomplete. Load
 * clears the object and then fills it from a parameterised SELECT, and Delete clears it again once
 * a row is removed. Equality and hashing look only at the two key fields.
 */
using System;
using System.Data;
using System.Diagnostics;

namespace DORDANOR.Model.Databases.Entities
{
    /// <summary>
    /// The debugger shows just the two key fields, which are also all that Equals and GetHashCode
    /// compare.
    /// </summary>
    [DebuggerDisplay("CourseId={CourseId}, PageNumber={PageNumber}")]
    public class EntityPageInteractions : Entity, IEquatable<EntityPageInteractions>
    {
        private int     courseId;
        private int     pageNumber;
        private string  content;
        private DateTime modified;

        public int CourseId
        {
            get { return courseId; }
            set
            {
                // Zero and negative ids both collapse to 0, the value Clear uses for a missing key
                // part, so IsValid rejects them.
                int newCourseId = value > 0 ? value : 0;
                if (newCourseId != courseId)
                {
                    courseId = newCourseId;
                    changed  = true;
                }
            }
        }
        public int PageNumber
        {
            get { return pageNumber; }
            set
            {
                int newPageNumber = value > 0 ? value : 0;
                if (newPageNumber != pageNumber)
                {
                    pageNumber = newPageNumber;
                    changed    = true;
                }
            }
        }
        public string Content
        {
            get { return content; }
            set
            {
                // Null becomes an empty string and whitespace is trimmed, so assigning " x " when
                // the content is already "x" does not mark the entity changed.
                string newContent = value != null ? value.Trim() : string.Empty;
                if (newContent != content)
                {
                    content = newContent;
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
                    changed  = true;
                }
            }
        }

        public EntityPageInteractions()
        {
            Clear();
        }

        /// <summary>
        /// Returns true only when a row exists for the pair; on non-positive arguments or no
        /// matching row the entity stays in its cleared state with changed false.
        /// </summary>
        public bool Load(int courseId, int pageNum)
        {
            Clear();
            if (courseId <= 0 || pageNum <= 0)
                return false;
            IDatabaseProvider  db = Database.GetProvider();
            db.PrepareQuery("SELECT Content, Modified FROM PagesInteractions " +
                            "WHERE CourseId = $CourseId AND PageNumber = $PageNumber");
            db.AddParam("CourseId", courseId, DbType.Int32);
            db.AddParam("PageNumber", pageNum, DbType.Int32);
            using(IDataReader  reader = db.ExecuteReader())
            {
                if (reader.Read())
                {
                    // The key fields come from the arguments, not the result set, because the
                    // SELECT returns only Content and Modified.
                    this.courseId   = courseId;
                    this.pageNumber = pageNum;
                    this.content    = reader.GetString(0);
                    this.modified   = reader.GetDateTime(1);
                    // The fields were written directly, bypassing the setters, so the freshly
                    // loaded state counts as unmodified.
                    changed         = false;
                    return true;
                }
            }
            return false;
        }
        public override bool Update()
        {
            // Nothing is sent unless a setter changed something and both key parts are positive; a
            // cleared or just-loaded entity returns false here.
            if (!changed || !IsValid())
                return false;
            IDatabaseProvider  db = Database.GetProvider();
            db.PrepareQuery("UPDATE PagesInteractions SET " +
                            "  Content  = $Content, " +
                            "  Modified = $Modified " +
                            "WHERE CourseId = $CourseId AND PageNumber = $PageNumber");
            db.AddParam("CourseId",     courseId, DbType.Int32);
            db.AddParam("PageNumber",   pageNumber, DbType.Int32);
            db.AddParam("Content",      content, DbType.String);
            db.AddParam("Modified",     modified, DbType.DateTime);
            int numRecords = db.ExecuteNonQuery();
            // The flag is reset only when the database reports an affected row, so after a call
            // that touched nothing the entity still counts as changed and can be saved again.
            if (numRecords > 0)
                changed = false;
            return numRecords > 0;
        }
        public override bool Insert()
        {
            if (!changed || !IsValid())
                return false;
            IDatabaseProvider  db = Database.GetProvider();
            // INSERT OR REPLACE overwrites a row that clashes on a unique key instead of rejecting
            // it.
            db.PrepareQuery("INSERT OR REPLACE INTO PagesInteractions (CourseId, " +
                                "PageNumber, Content, Modified) VALUES (" +
                                "$CourseId, $PageNumber, $Content, $Modified" +
                            ")");
            db.AddParam("CourseId",     courseId, DbType.Int32);
            db.AddParam("PageNumber",   pageNumber, DbType.Int32);
            db.AddParam("Content",      content, DbType.String);
            db.AddParam("Modified",     modified, DbType.DateTime);
            int numRecords = db.ExecuteNonQuery();
            if (numRecords > 0)
                changed = false;
            return numRecords > 0;
        }
        public override bool Delete()
        {
            // Only the key is checked, so Delete runs whether or not the entity was changed.
            if (courseId == 0 || pageNumber == 0)
                return false;
            string            delQuery = string.Format(
                                "DELETE FROM PagesInteractions " +
                                "WHERE CourseId = {0} AND PageNumber = {1}",
                                courseId, pageNumber);
            int numRecords = Database.GetProvider().ExecuteNonQuery(delQuery);
            // After a successful delete the object returns to the empty state, so a second Delete
            // stops at the key check and returns false.
            if (numRecords > 0)
                Clear();
            return numRecords > 0;
        }
        public override bool IsValid()
        {
            return courseId > 0 && pageNumber > 0;
        }
        public override void Clear()
        {
            changed     = false;
            courseId    = 0;
            pageNumber  = 0;
            content     = string.Empty;
            // DateTime.MinValue marks a modification time that has been neither set nor loaded.
            modified    = DateTime.MinValue;
        }
        public bool Equals(EntityPageInteractions e)
        {
            if (e == null)
                return false;
            if (ReferenceEquals(this, e))
                return true;
            // Identity is the key pair only: two objects with different Content but the same
            // course and page are equal.
            return (courseId == e.courseId && pageNumber == e.pageNumber);
        }
        public override bool Equals(Entity e)
        {
            return Equals(e as EntityPageInteractions);
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as EntityPageInteractions);
        }
        public override int GetHashCode()
        {
            // An Int32 hashes to its own value, so course 2, page 3 gives 2 ^ 3 = 1, and course 3,
            // page 2 gives 1 too; the collision is allowed because Equals still compares both
            // fields.
            return courseId.GetHashCode() ^ pageNumber.GetHashCode();
        }
    }
}
