/*
 * Maps one row of the Repetitions table onto an object carrying that page's scheduling figures;
 * the row is identified by a user, a course and a page number. The figures are repetition counters
 * and intervals, several float factors, grades, an interval history string, a dismissed flag and a
 * modification time. Every setter clamps negative input (to 0, or to a default for AFactor), trims
 * strings, and raises the inherited changed flag only on a real difference. Load clears the object
 * and fills each field from one parameterised SELECT; Update and Insert write every field back,
 * but only when something changed and all three key parts are positive. Delete removes the row and
 * clears the object; equality and hashing use only the key.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Text;

namespace DORDANOR.Model.Databases.Entities
{
    /// <summary>
    /// The debugger shows the three key fields, the same ones Equals and GetHashCode use.
    /// </summary>
    [DebuggerDisplay("UserId={UserId}, CourseId={CourseId}, PageNumber={PageNumber}")]
    public class EntityRepetition : Entity, IEquatable<EntityRepetition>
    {
        /// <summary>
        /// Default for AFactor, applied by Clear and by the AFactor setter whenever 0 or a negative
        /// value is assigned.
        /// </summary>
        public static readonly float    DEF_AFACTOR     = 3f;
        /// <summary>
        /// Default for FirstGrade, applied only by Clear; the FirstGrade setter has no default and
        /// just raises negatives to 0.
        /// </summary>
        public static readonly short    DEF_FIRSTGRADE  = 6;

        /// <summary>
        /// userId, courseId and pageNumber together form the key, and IsValid requires each of them
        /// to be above 0.
        /// </summary>
        private int     userId;
        private int     courseId;
        private int     pageNumber;
        /// <summary>
        /// Scheduling values: their setters raise negatives to 0, while Load copies database values
        /// into these fields without that check.
        /// </summary>
        private int     lastRepetition;
        private int     interval;
        private int     nextRepetition;
        private float   aFactor;
        private float   uFactor;
        /// <summary>
        /// These float setters compare with exact equality, so any difference in the stored float,
        /// however small, marks the entity changed.
        /// </summary>
        private float   estimatedFI;
        private float   expectedFI;
        private float   normalizedGrade;
        private short   firstGrade;
        private int     grades;
        private short   lapses;
        private short   repetitions;
        private short   repetitionsCategory;
        /// <summary>
        /// Never null: Clear sets it empty and the setter turns null into an empty string after
        /// trimming.
        /// </summary>
        private string  intervalHistory;
        private bool    dismissed;
        /// <summary>
        /// DateTime.MinValue means not set; the setter takes any value as given.
        /// </summary>
        private DateTime modified;

        public int UserId
        {
            get { return userId; }
            set
            {
                // Non-positive ids become 0, which IsValid treats as a missing key part.
                int newUserId = value > 0 ? value : 0;
                if (newUserId != userId)
                {
                    userId      = newUserId;
                    changed     = true;
                }
            }
        }
        public int CourseId
        {
            get { return courseId; }
            set
            {
                int newCourseId = value > 0 ? value : 0;
                if (newCourseId != courseId)
                {
                    courseId    = newCourseId;
                    changed     = true;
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
                    pageNumber  = newPageNumber;
                    changed     = true;
                }
            }
        }
        public int LastRepetition
        {
            get { return lastRepetition; }
            set
            {
                // Unlike the key setters, here 0 is a legal stored value; only negatives are
                // raised to 0.
                int newLastRepetition = value < 0 ? 0 : value;
                if (newLastRepetition != lastRepetition)
                {
                    lastRepetition  = newLastRepetition;
                    changed         = true;
                }
            }
        }
        public int Interval
        {
            get { return interval; }
            set
            {
                int newInterval = value < 0 ? 0 : value;
                if (newInterval != interval)
                {
                    interval    = newInterval;
                    changed     = true;
                }
            }
        }
        public int NextRepetition
        {
            get { return nextRepetition; }
            set
            {
                int newNextRepetition = value < 0 ? 0 : value;
                if (newNextRepetition != nextRepetition)
                {
                    nextRepetition  = newNextRepetition;
                    changed         = true;
                }
            }
        }
        public float AFactor
        {
            get { return aFactor; }
            set
            {
                // A negative input first becomes 0 so that the default substitution below handles
                // it the same way as an explicit 0.
                float newAFactor = value < 0 ? 0 : value;
                if (newAFactor != aFactor)
                {
                    // A value of 0 is stored as DEF_AFACTOR, so the setter never leaves AFactor at
                    // 0. The comparison above uses the value before substitution: with aFactor at
                    // 3, assigning 0 still sets changed even though the stored value stays 3.
                    aFactor = (newAFactor == 0) ? DEF_AFACTOR : newAFactor;
                    changed = true;
                }
            }
        }
        public float UFactor
        {
            get { return uFactor; }
            set
            {
                float newUFactor = value < 0 ? 0 : value;
                if (newUFactor != uFactor)
                {
                    uFactor = newUFactor;
                    changed = true;
                }
            }
        }
        public float EstimatedFI
        {
            get { return estimatedFI; }
            set
            {
                float newEstimatedFI = value < 0 ? 0 : value;
                if (newEstimatedFI != estimatedFI)
                {
                    estimatedFI = newEstimatedFI;
                    changed     = true;
                }
            }
        }
        public float ExpectedFI
        {
            get { return expectedFI; }
            set
            {
                float newExpectedFI = value < 0 ? 0 : value;
                if (newExpectedFI != expectedFI)
                {
                    expectedFI  = newExpectedFI;
                    changed     = true;
                }
            }
        }
        public float NormalizedGrade
        {
            get { return normalizedGrade; }
            set
            {
                float newNormalizedGrade = value < 0 ? 0 : value;
                if (newNormalizedGrade != normalizedGrade)
                {
                    normalizedGrade = newNormalizedGrade;
                    changed         = true;
                }
            }
        }
        public short FirstGrade
        {
            get { return firstGrade; }
            set
            {
                // The (short) cast makes both branches of the conditional short; negatives become
                // 0, and 0 itself is kept.
                short newFirstGrade = value < 0 ? (short)0 : value;
                if (newFirstGrade != firstGrade)
                {
                    firstGrade  = newFirstGrade;
                    changed     = true;
                }
            }
        }
        public int Grades
        {
            get { return grades; }
            set
            {
                int newGrades = value < 0 ? 0 : value;
                if (newGrades != grades)
                {
                    grades      = newGrades;
                    changed     = true;
                }
            }
        }
        public short Lapses
        {
            get { return lapses; }
            set
            {
                short newLapses = value < 0 ? (short)0 : value;
                if (newLapses != lapses)
                {
                    lapses  = newLapses;
                    changed = true;
                }
            }
        }
        public short Repetitions
        {
            get { return repetitions; }
            set
            {
                short newRepetitions = value < 0 ? (short)0 : value;
                if (newRepetitions != repetitions)
                {
                    repetitions = newRepetitions;
                    changed     = true;
                }
            }
        }
        public short RepetitionsCategory
        {
            get { return repetitionsCategory; }
            set
            {
                short newRepetitionsCategory = value < 0 ? (short)0 : value;
                if (newRepetitionsCategory != repetitionsCategory)
                {
                    repetitionsCategory = newRepetitionsCategory;
                    changed             = true;
                }
            }
        }
        public string IntervalHistory
        {
            get { return intervalHistory; }
            set
            {
                // Trimming means a history that differs only by surrounding whitespace counts as
                // unchanged.
                string newIntervalHistory = value != null ? value.Trim() : string.Empty;
                if (newIntervalHistory != intervalHistory)
                {
                    intervalHistory = newIntervalHistory;
                    changed         = true;
                }
            }
        }
        public bool Dismissed
        {
            get { return dismissed; }
            set
            {
                if (value != dismissed)
                {
                    dismissed   = value;
                    changed     = true;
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
                    modified    = value;
                    changed     = true;
                }
            }
        }

        /// <summary>
        /// Clear supplies the defaults, so a new entity has AFactor 3, FirstGrade 6, every other
        /// number 0 and changed false.
        /// </summary>
        public EntityRepetition()
        {
            Clear();
        }

        /// <summary>
        /// Each key part must be positive; otherwise, or when no row matches, the method returns
        /// false and leaves the cleared defaults in place.
        /// </summary>
        public bool Load(int userId, int courseId, int pageNumber)
        {
            Clear();
            if (userId <= 0 || courseId <= 0 || pageNumber <= 0)
                return false;
            IDatabaseProvider  db = Database.GetProvider();
            db.PrepareQuery("SELECT LastRepetition, Interval, NextRepetition, AFactor, " +
                                "UFactor, EstimatedFI, ExpectedFI, NormalizedGrade, " +
                                "FirstGrade, Grades, Lapses, Repetitions, " +
                                "RepetitionsCategory, IntervalHistory, Dismissed, " +
                                "Modified FROM Repetitions " +
                            "WHERE UserId = $UserId AND CourseId = $CourseId AND " +
                                "PageNumber = $PageNumber");
            db.AddParam("UserId",       userId,     DbType.Int32);
            db.AddParam("CourseId",     courseId,   DbType.Int32);
            db.AddParam("PageNumber",   pageNumber, DbType.Int32);
            using(IDataReader  reader = db.ExecuteReader())
            {
                if (reader.Read())
                {
                    // The key fields are taken from the arguments because the SELECT returns only
                    // the sixteen data columns, read below by ordinal in the order of its column
                    // list.
                    this.userId                 = userId;
                    this.courseId               = courseId;
                    this.pageNumber             = pageNumber;
                    this.lastRepetition         = reader.GetInt32(0);
                    this.interval               = reader.GetInt32(1);
                    this.nextRepetition         = reader.GetInt32(2);
                    // Direct field assignment skips the setters, so a stored AFactor of 0 or a
                    // negative value is kept as read rather than normalised.
                    this.aFactor                = reader.GetFloat(3);
                    this.uFactor                = reader.GetFloat(4);
                    this.estimatedFI            = reader.GetFloat(5);
                    this.expectedFI             = reader.GetFloat(6);
                    this.normalizedGrade        = reader.GetFloat(7);
                    this.firstGrade             = reader.GetInt16(8);
                    this.grades                 = reader.GetInt32(9);
                    this.lapses                 = reader.GetInt16(10);
                    this.repetitions            = reader.GetInt16(11);
                    this.repetitionsCategory    = reader.GetInt16(12);
                    this.intervalHistory        = reader.GetString(13);
                    this.dismissed              = reader.GetBoolean(14);
                    this.modified               = reader.GetDateTime(15);
                    // Loaded values count as the saved state, so a later Update sends nothing
                    // unless a setter changes a field.
                    changed                     = false;
                    return true;
                }
            }
            return false;
        }
        public override bool Update()
        {
            // Both a pending change and a complete key are required; otherwise the method returns
            // false without touching the database.
            if (!changed || !IsValid())
                return false;
            IDatabaseProvider  db = Database.GetProvider();
            db.PrepareQuery("UPDATE Repetitions SET " +
                            "  LastRepetition = $LastRepetition, " +
                            "  Interval = $Interval, " +
                            "  NextRepetition = $NextRepetition, " +
                            "  AFactor = $AFactor, " +
                            "  UFactor = $UFactor, " +
                            "  EstimatedFI = $EstimatedFI, " +
                            "  ExpectedFI = $ExpectedFI, " +
                            "  NormalizedGrade = $NormalizedGrade, " +
                            "  FirstGrade = $FirstGrade, " +
                            "  Grades = $Grades, " +
                            "  Lapses = $Lapses, " +
                            "  Repetitions = $Repetitions, " +
                            "  RepetitionsCategory = $RepetitionsCategory, " +
                            "  IntervalHistory = $IntervalHistory, " +
                            "  Dismissed = $Dismissed, " +
                            "  Modified = $Modified " +
                            "WHERE UserId = $UserId AND CourseId = $CourseId AND " +
                                "PageNumber = $PageNumber");
            // Each parameter name matches a $-prefixed placeholder in the query. The three key
            // parameters feed only the WHERE clause, so this statement never moves a row to
            // another user, course or page.
            db.AddParam("UserId",               userId,                 DbType.Int32);
            db.AddParam("CourseId",             courseId,               DbType.Int32);
            db.AddParam("PageNumber",           pageNumber,             DbType.Int32);
            db.AddParam("LastRepetition",       lastRepetition,         DbType.Int32);
            db.AddParam("Interval",             interval,               DbType.Int32);
            db.AddParam("NextRepetition",       nextRepetition,         DbType.Int32);
            db.AddParam("AFactor",              aFactor,                DbType.Single);
            db.AddParam("UFactor",              uFactor,                DbType.Single);
            db.AddParam("EstimatedFI",          estimatedFI,            DbType.Single);
            db.AddParam("ExpectedFI",           expectedFI,             DbType.Single);
            db.AddParam("NormalizedGrade",      normalizedGrade,        DbType.Single);
            db.AddParam("FirstGrade",           firstGrade,             DbType.Int16);
            db.AddParam("Grades",               grades,                 DbType.Int32);
            db.AddParam("Lapses",               lapses,                 DbType.Int16);
            db.AddParam("Repetitions",          repetitions,            DbType.Int16);
            db.AddParam("RepetitionsCategory",  repetitionsCategory,    DbType.Int16);
            db.AddParam("IntervalHistory",      intervalHistory,        DbType.String);
            db.AddParam("Dismissed",            dismissed,              DbType.Boolean);
            db.AddParam("Modified",             modified,               DbType.DateTime);
            int numRecords = db.ExecuteNonQuery();
            // changed is cleared only when at least one row was updated, so an UPDATE that matched
            // no row leaves the entity dirty for a following Insert.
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
            // it, so Insert also works on a record that already exists.
            db.PrepareQuery("INSERT OR REPLACE INTO Repetitions (UserId, CourseId, " +
                                "PageNumber, LastRepetition, Interval, NextRepetition, " +
                                "AFactor, UFactor, EstimatedFI, ExpectedFI, " +
                                "NormalizedGrade, FirstGrade, Grades, Lapses, " +
                                "Repetitions, RepetitionsCategory, IntervalHistory, " +
                                "Dismissed, Modified) VALUES (" +
                            "$UserId, $CourseId, $PageNumber, " +
                            "$LastRepetition, $Interval, $NextRepetition, " +
                            "$AFactor, $UFactor, $EstimatedFI, $ExpectedFI, " +
                            "$NormalizedGrade, $FirstGrade, $Grades, $Lapses, " +
                            "$Repetitions, $RepetitionsCategory, $IntervalHistory, " +
                            "$Dismissed, $Modified" +
                            ")");
            // The DbType of each parameter follows the field width: shorts as Int16 and floats as
            // Single, matching the GetInt16 and GetFloat reads in Load.
            db.AddParam("UserId",               userId,                 DbType.Int32);
            db.AddParam("CourseId",             courseId,               DbType.Int32);
            db.AddParam("PageNumber",           pageNumber,             DbType.Int32);
            db.AddParam("LastRepetition",       lastRepetition,         DbType.Int32);
            db.AddParam("Interval",             interval,               DbType.Int32);
            db.AddParam("NextRepetition",       nextRepetition,         DbType.Int32);
            db.AddParam("AFactor",              aFactor,                DbType.Single);
            db.AddParam("UFactor",              uFactor,                DbType.Single);
            db.AddParam("EstimatedFI",          estimatedFI,            DbType.Single);
            db.AddParam("ExpectedFI",           expectedFI,             DbType.Single);
            db.AddParam("NormalizedGrade",      normalizedGrade,        DbType.Single);
            db.AddParam("FirstGrade",           firstGrade,             DbType.Int16);
            db.AddParam("Grades",               grades,                 DbType.Int32);
            db.AddParam("Lapses",               lapses,                 DbType.Int16);
            db.AddParam("Repetitions",          repetitions,            DbType.Int16);
            db.AddParam("RepetitionsCategory",  repetitionsCategory,    DbType.Int16);
            db.AddParam("IntervalHistory",      intervalHistory,        DbType.String);
            db.AddParam("Dismissed",            dismissed,              DbType.Boolean);
            db.AddParam("Modified",             modified,               DbType.DateTime);
            int numRecords = db.ExecuteNonQuery();
            if (numRecords > 0)
                changed = false;
            return numRecords > 0;
        }
        public override bool Delete()
        {
            // The guard tests course and page only; the user id goes into the WHERE clause as it
            // stands.
            if (courseId == 0 || pageNumber == 0)
                return false;
            // The three integers are formatted into the SQL text: user 5, course 2, page 7 gives
            // WHERE UserId = 5 AND CourseId = 2 AND PageNumber = 7.
            string            delQuery = string.Format(
                                "DELETE FROM Repetitions " +
                                "WHERE UserId = {0} AND CourseId = {1} AND " +
                                "PageNumber = {2}",
                                userId, courseId, pageNumber);
            int numRecords = Database.GetProvider().ExecuteNonQuery(delQuery);
            // A successful delete resets the object, so a second Delete stops at the guard.
            if (numRecords > 0)
                Clear();
            return numRecords > 0;
        }
        public override bool IsValid()
        {
            // All three key parts must be positive; the other fields may hold any value.
            return userId > 0 && courseId > 0 && pageNumber > 0;
        }
        public override void Clear()
        {
            // changed is set to false so that a fresh or cleared entity is not saved until a
            // setter runs.
            changed = false;
            userId = 0;
            courseId = 0;
            pageNumber = 0;
            lastRepetition = 0;
            interval = 0;
            nextRepetition = 0;
            // AFactor and FirstGrade start from their defaults, 3 and 6; every other number starts
            // at 0.
            aFactor = DEF_AFACTOR;
            uFactor = 0;
            estimatedFI = 0;
            expectedFI = 0;
            normalizedGrade = 0;
            firstGrade = DEF_FIRSTGRADE;
            grades = 0;
            lapses = 0;
            repetitions = 0;
            repetitionsCategory = 0;
            intervalHistory = string.Empty;
            dismissed = false;
            modified = DateTime.MinValue;
        }
        public bool Equals(EntityRepetition e)
        {
            if (e == null)
                return false;
            if (ReferenceEquals(this, e))
                return true;
            // Identity is the key triple only; scheduling figures play no part in equality.
            return (userId == e.userId && courseId == e.courseId && pageNumber == e.pageNumber);
        }
        public override bool Equals(Entity e)
        {
            return Equals(e as EntityRepetition);
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as EntityRepetition);
        }
        public override int GetHashCode()
        {
            // XOR of the three key ints: user 1, course 2, page 3 gives 1 ^ 2 ^ 3 = 0. Such
            // collisions are allowed because Equals still compares each key part.
            return userId.GetHashCode() ^ courseId.GetHashCode() ^ pageNumber.GetHashCode();
        }
    }
}
