/*
 * Keeps one row of per-user data in the OnlineServiceData table, three text fields keyed by
 * UserId, with the same change tracking as the other entities: setters trim their input and set
 * the inherited changed flag only on a real difference. Load reads the row for a user, and Update
 * rewrites an existing row. Insert writes it with INSERT OR REPLACE, so saving works whether or
 * not the row already exists. UserId serves as both the key and the identity for IsValid, Delete,
 * Equals and GetHashCode.
 */
using System.Data;
using System.Diagnostics;

#pragma warning disable 659

namespace DORDANOR.Model.Databases.Entities
{
    [DebuggerDisplay("UserId={userId}")]
    public class EntityOnlineServiceData : Entity, System.IEquatable<EntityOnlineServiceData>
    {
        /// <summary>
        /// UserId is the row key; 0 means no user is set and makes IsValid false.
        /// </summary>
        private int    userId;
        private string learnedCoursesData;
        private string coursesAccessData;
        private string applicationBrandingData;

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

        public string LearnedCoursesData
        {
            get { return learnedCoursesData; }
            set 
            {
                // Null becomes an empty string and other text is trimmed, so reading the property
                // after assigning null gives an empty string rather than null.
                string val = value != null ? value.Trim() : string.Empty;
                if (val != learnedCoursesData)
                {
                    learnedCoursesData = val;
                    changed = true;
                }
            }
        }

        public string CoursesAccessData
        {
            get { return coursesAccessData; }
            set
            {
                string val = value != null ? value.Trim() : string.Empty;
                if (val != coursesAccessData)
                {
                    coursesAccessData = val;
                    changed = true;
                }
            }
        }

        public string ApplicationBrandingData
        {
            get { return applicationBrandingData; }
            set
            {
                string val = value != null ? value.Trim() : string.Empty;
                if (val != applicationBrandingData)
                {
                    applicationBrandingData = val;
                    changed = true;
                }
            }
        }

        public EntityOnlineServiceData()
        {
            Clear();
        }

        public bool Load(int userId)
        {
            Clear();

            // A rejected userId returns false after Clear has already emptied the fields.
            if (userId <= 0) return false;

            IDatabaseProvider provider = Database.GetProvider();

            provider.PrepareQuery("SELECT LearnedCoursesData, CoursesAccessData, ApplicationBrandingData " +
                                  " FROM OnlineServiceData" +
                                  " WHERE UserId = $UserId");

            provider.AddParam("UserId", userId, DbType.Int32);

            using (IDataReader reader = provider.ExecuteReader())
            {
                if (reader.Read())
                {
                    // As with the other fields, direct writes here avoid setting changed; the
                    // userId argument is stored since the query selects only the three data
                    // columns.
                    this.userId                  = userId;
                    this.learnedCoursesData      = reader.GetString(0);
                    this.coursesAccessData       = reader.GetString(1);
                    this.applicationBrandingData = reader.GetString(2);

                    changed = false;

                    return true;
                }
            }
            return false;
        }

        public override bool Update()
        {
            // No write happens unless something changed and a positive UserId is set.
            if (!changed || !IsValid()) return false;

            IDatabaseProvider provider = Database.GetProvider();

            provider.PrepareQuery("UPDATE OnlineServiceData" +
                                  " SET LearnedCoursesData = $LearnedCoursesData, " +
                                  "     CoursesAccessData = $CoursesAccessData, " +
                                  "     ApplicationBrandingData = $ApplicationBrandingData" +
                                  " WHERE UserId = $UserId");

            provider.AddParam("UserId",                  userId                  , DbType.Int32);
            provider.AddParam("LearnedCoursesData",      learnedCoursesData      , DbType.String);
            provider.AddParam("CoursesAccessData",       coursesAccessData       , DbType.String);
            provider.AddParam("ApplicationBrandingData", applicationBrandingData , DbType.String);
            
            // If no row exists for this user, zero rows are affected, the method returns false and
            // changed stays true, so a following Insert still writes the data.
            int result = provider.ExecuteNonQuery();
            if (result > 0)
            {
                changed = false;
            }

            return result > 0;
        }

        public override bool Insert()
        {
            if (!changed || !IsValid()) return false;

            IDatabaseProvider provider = Database.GetProvider();

            // INSERT OR REPLACE turns a key conflict into replacing the existing row rather than
            // failing, so Insert can also serve as a save for a user who already has data; its
            // guard matches Update, requiring a pending change and a positive UserId.
            provider.PrepareQuery("INSERT OR REPLACE INTO OnlineServiceData" +
                                  " (UserId, LearnedCoursesData, CoursesAccessData, ApplicationBrandingData) " +
                                  " VALUES ($UserId, $LearnedCoursesData, $CoursesAccessData, $ApplicationBrandingData)");
            
            provider.AddParam("UserId",                  userId                  , DbType.Int32);
            provider.AddParam("LearnedCoursesData",      learnedCoursesData      , DbType.String);
            provider.AddParam("CoursesAccessData",       coursesAccessData       , DbType.String);
            provider.AddParam("ApplicationBrandingData", applicationBrandingData , DbType.String);
            
            int result = provider.ExecuteNonQuery();
            if (result > 0)
            {
                changed = false;
            }

            return result > 0;
        }

        public override bool Delete()
        {
            // Delete needs only a UserId and ignores changed; a successful delete resets the
            // fields through Clear.
            if (userId == 0) return false;

            string queryText = string.Format("DELETE FROM OnlineServiceData" +
                                             " WHERE UserId = {0}", userId);

            int result = Database.GetProvider().ExecuteNonQuery(queryText);
            if (result > 0)
            {
                Clear();
            }

            return result > 0;
        }

        public override bool IsValid()
        {
            return userId > 0;
        }

        public override void Clear()
        {
            userId                   = 0;
            learnedCoursesData       = string.Empty;
            coursesAccessData        = string.Empty;
            applicationBrandingData  = string.Empty;
        }

        #region Comparison

        public bool Equals(EntityOnlineServiceData e)
        {
            if (e == null) return false;

            if (ReferenceEquals(this, e)) return true;

            // Identity is the UserId alone, so two objects for the same user are equal regardless
            // of their data strings.
            return (userId == e.userId);
        }

        public override bool Equals(Entity e)
        {
            return Equals(e as EntityOnlineServiceData);
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as EntityOnlineServiceData);
        }

        public override int GetHashCode()
        {
            // The hash uses the same UserId as Equals; changing UserId on an object held in a
            // hash-based collection would change its hash.
            return userId.GetHashCode();
        }

        #endregion
    }
}
