/*
 * Maps one row of SynchronizationFiles onto an object recording a file's type, page number, media
 * id, hash, length, removed and added flags and modification time; the row is identified by a
 * course id and a URL. Setters trim strings into non-null values, raise negative numbers to 0 and
 * set the inherited changed flag only on a real difference. Load clears the object and fills it
 * from a parameterised SELECT. Update, Insert and Delete are parameterised as well, and Update and
 * Insert also require a pending change and a valid key. Equality and hashing use only the course
 * id and URL.
 */
using System;
using System.Data;
using System.Diagnostics;
using DORDANOR.data.course;

namespace DORDANOR.Model.Databases.Entities
{
    /// <summary>
    /// The debugger shows the course id and URL, the pair that Equals and GetHashCode compare.
    /// </summary>
    [DebuggerDisplay("CourseId={CourseId}, Url={Url}")]
    public class EntitySynchronizationFile : Entity, IEquatable<EntitySynchronizationFile>
    {
        private int                 courseId;
        private string              url;
        private COURSE_FILE_TYPE    type;
        private int                 pageNumber;
        private string              mediaId;
        private string              hash;
        private long                length;
        private bool                removed;
        private bool                added;
        private DateTime            modified;

        public int CourseId
        {
            get { return courseId; }
            set
            {
                int newCourseId = value > 0 ? value : 0;
                if (newCourseId != courseId)
                {
                    courseId = newCourseId;
                    changed  = true;
                }
            }
        }
        public string Url
        {
            get { return url; }
            set
            {
                // Trimming means " a.png " and "a.png" are the same URL key; null becomes empty,
                // which IsValid rejects.
                string newUrl = value != null ? value.Trim() : string.Empty;
                if (newUrl != url)
                {
                    url     = newUrl;
                    changed = true;
                }
            }
        }
        /// <summary>
        /// The enum is stored as given; Load and the writes convert it to and from a 16-bit integer
        /// column.
        /// </summary>
        public COURSE_FILE_TYPE Type
        {
            get { return type; }
            set
            {
                if (value != type)
                {
                    type    = value;
                    changed = true;
                }
            }
        }
        public int PageNumber
        {
            get { return pageNumber; }
            set
            {
                // Page 0 is a legal stored value here and is not part of the key; only negatives
                // are raised to 0.
                int newPageNum = value > 0 ? value : 0;
                if (newPageNum != pageNumber)
                {
                    pageNumber = newPageNum;
                    changed    = true;
                }
            }
        }
        public string MediaId
        {
            get { return mediaId; }
            set
            {
                string newMediaId = value != null ? value.Trim() : string.Empty;
                if (newMediaId != mediaId)
                {
                    mediaId = newMediaId;
                    changed = true;
                }
            }
        }
        public string Hash
        {
            get { return hash; }
            set
            {
                string newHash = value != null ? value.Trim() : string.Empty;
                if (newHash != hash)
                {
                    hash    = newHash;
                    changed = true;
                }
            }
        }
        public long Length
        {
            get { return length; }
            set
            {
                // Negative lengths become 0, and 0 itself is kept.
                long newLength = value > 0 ? value : 0;
                if (newLength != length)
                {
                    length  = newLength;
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
        public bool Added
        {
            get { return added; }
            set
            {
                if (value != added)
                {
                    added   = value;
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

        public EntitySynchronizationFile()
        {
            Clear();
        }

        /// <summary>
        /// Needs a positive course id and a non-empty url. The url argument is stored as passed,
        /// without the trimming the Url setter applies, so a padded string is looked up and kept as
        /// padded.
        /// </summary>
        public bool Load(int courseId, string url)
        {
            Clear();
            if (courseId <= 0 || string.IsNullOrEmpty(url))
                return false;
            IDatabaseProvider  db = Database.GetProvider();
            db.PrepareQuery("SELECT Type, PageNumber, MediaId, Hash, Length, Removed, " +
                            "Added, Modified FROM SynchronizationFiles " +
                            "WHERE CourseId = $CourseId " +
                            "  AND Url = $Url");
            db.AddParam("CourseId", courseId, DbType.Int32);
            db.AddParam("Url", url, DbType.String);
            using(IDataReader  reader = db.ExecuteReader())
            {
                if (reader.Read())
                {
                    this.courseId   = courseId;
                    this.url        = url;
                    // The Type column is read as a 16-bit integer and cast to the enum unchecked,
                    // so an unknown number becomes an unnamed enum value.
                    this.type       = (COURSE_FILE_TYPE) reader.GetInt16(0);
                    this.pageNumber = reader.GetInt32(1);
                    this.mediaId    = reader.GetString(2);
                    this.hash       = reader.GetString(3);
                    this.length     = reader.GetInt64(4);
                    this.removed    = reader.GetBoolean(5);
                    this.added      = reader.GetBoolean(6);
                    this.modified   = reader.GetDateTime(7);
                    // The fields were written directly, so the loaded state counts as saved.
                    changed         = false;
                    return true;
                }
            }
            return false;
        }
        public override bool Update()
        {
            // Without a pending change or a valid key the method returns false and sends nothing.
            if (!changed || !IsValid())
                return false;
            IDatabaseProvider  db = Database.GetProvider();
            // SET and WHERE share the $Url parameter, so Url is rewritten with its own value and
            // the row is located by the current course id and url.
            db.PrepareQuery("UPDATE SynchronizationFiles SET " +
                            "  Url        = $Url, " +
                            "  Type       = $Type, " +
                            "  PageNumber = $PageNumber, " +
                            "  MediaId    = $MediaId, " +
                            "  Hash       = $Hash, " +
                            "  Length     = $Length, " +
                            "  Removed    = $Removed, " +
                            "  Added      = $Added, " +
                            "  Modified   = $Modified " +
                            "WHERE CourseId = $CourseId " +
                            "  AND Url = $Url");
            db.AddParam("CourseId",    courseId, DbType.Int32);
            db.AddParam("Url",         url, DbType.String);
            db.AddParam("Type",        type, DbType.Int16);
            db.AddParam("PageNumber",  pageNumber, DbType.Int32);
            db.AddParam("MediaId",     mediaId, DbType.String);
            db.AddParam("Hash",        hash, DbType.String);
            db.AddParam("Length",      length, DbType.UInt64);
            db.AddParam("Removed",     removed, DbType.Boolean);
            db.AddParam("Added",       added, DbType.Boolean);
            db.AddParam("Modified",    modified, DbType.DateTime);
            int numRecords = db.ExecuteNonQuery();
            // The flag is reset only when a row was actually updated.
            if (numRecords > 0)
                changed = false;
            return numRecords > 0;
        }
        public override bool Insert()
        {
            if (!changed || !IsValid())
                return false;
            IDatabaseProvider  db = Database.GetProvider();
            // A plain INSERT, unlike the INSERT OR REPLACE used for the other entities here, so an
            // existing row is not overwritten by this statement.
            db.PrepareQuery("INSERT INTO SynchronizationFiles (CourseId, Url, " +
                                "Type, PageNumber, MediaId, Hash, Length, " +
                                "Removed, Added, Modified) VALUES (" +
                                "$CourseId, $Url, " +
                                "$Type, $PageNumber, $MediaId, $Hash, $Length, " +
                                "$Removed, $Added, $Modified" +
                            ")");
            db.AddParam("CourseId",    courseId, DbType.Int32);
            db.AddParam("Url",         url, DbType.String);
            db.AddParam("Type",        type, DbType.Int16);
            db.AddParam("PageNumber",  pageNumber, DbType.Int32);
            db.AddParam("MediaId",     mediaId, DbType.String);
            db.AddParam("Hash",        hash, DbType.String);
            db.AddParam("Length",      length, DbType.UInt64);
            db.AddParam("Removed",     removed, DbType.Boolean);
            db.AddParam("Added",       added, DbType.Boolean);
            db.AddParam("Modified",    modified, DbType.DateTime);
            int numRecords = db.ExecuteNonQuery();
            // changed stays set when no row was inserted, leaving the entity ready for another
            // attempt.
            if (numRecords > 0)
                changed = false;
            return numRecords > 0;
        }
        public override bool Delete()
        {
            // Only the key is required, not a pending change.
            if (courseId == 0 || string.IsNullOrEmpty(url))
                return false;
            IDatabaseProvider  db = Database.GetProvider();
            db.PrepareQuery("DELETE FROM SynchronizationFiles " +
                            "WHERE CourseId = $CourseId " +
                            "  AND Url = $Url");
            db.AddParam("CourseId", courseId, DbType.Int32);
            db.AddParam("Url", url, DbType.String);
            int numRecords = db.ExecuteNonQuery();
            // A successful delete resets the object, so repeating Delete returns false at the
            // guard.
            if (numRecords > 0)
                Clear();
            return numRecords > 0;
        }
        public override bool IsValid()
        {
            // The key is complete only with a positive course id and a non-empty url.
            return courseId > 0 && !string.IsNullOrEmpty(url);
        }
        public override void Clear()
        {
            changed     = false;
            courseId    = 0;
            url         = string.Empty;
            // UNDEFINED is the enum's reset value, and the string fields start empty rather than
            // null, so the string comparisons and GetHashCode never meet null.
            type        = COURSE_FILE_TYPE.UNDEFINED;
            pageNumber  = 0;
            hash        = string.Empty;
            length      = 0;
            mediaId     = string.Empty;
            removed     = false;
            added       = false;
            modified    = DateTime.MinValue;
        }
        public bool Equals(EntitySynchronizationFile e)
        {
            if (e == null)
                return false;
            if (ReferenceEquals(this, e))
                return true;
            // String == compares ordinally and case-sensitively, so URLs that differ only in
            // letter case count as different files.
            return (courseId == e.courseId && url == e.url);
        }
        public override bool Equals(Entity e)
        {
            return Equals(e as EntitySynchronizationFile);
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as EntitySynchronizationFile);
        }
        public override int GetHashCode()
        {
            // url is never null here, because Clear, the setter and Load each store a non-null
            // string.
            return (courseId.GetHashCode() ^
                    url.GetHashCode());
        }
    }
}
