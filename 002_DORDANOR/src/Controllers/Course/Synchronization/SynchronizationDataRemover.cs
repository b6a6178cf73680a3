using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;
using System;
using System.Collections.Generic;
using System.Data;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /// <summary>
    /// Removes synchronized learning data.
    /// 
    /// Whereas some of the data is removed on a reset of learned course,
    /// some cannot.
    /// 
    /// List of synchronized data removable by this:
    /// 1) notes with Removed flag
    /// 2) learned pages configuration data with Removed flag
    /// 3) repetition history
    /// </summary>
    internal class SynchronizationDataRemover
    {
        /// <summary>
        /// Removes synchronized notes (just those actual on the learning server).
        /// </summary>
        public void RemoveSynchronizedNotesData(LearnedCourse lc)
        {
            // A null course leaves the notes untouched.
            if (lc == null) { return; }

            IDatabaseProvider provider = Database.GetProvider();
            // Only notes flagged as removed and last changed before the course's Synchronized time
            // are deleted. Removals made after that time are kept so they can still be sent to the
            // server.
            provider.PrepareQuery(
                "DELETE FROM Notes " +
                "WHERE UserId = $UserId " +
                "  AND CourseId = $CourseId " +
                "  AND Removed " +
                "  AND Modified < $Modified"
                );
            provider.AddParam("UserId", lc.UserId, DbType.Int32);
            provider.AddParam("CourseId", lc.CourseId, DbType.Int32);
            provider.AddParam("Modified", lc.Synchronized, DbType.DateTime);
            provider.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes synchronized learned pages configuration data (just those actual on the learning server).
        /// </summary>
        public void RemoveSynchronizedLearnedPagesConfigurationData(LearnedCourse lc)
        {
            if (lc == null) { return; }

            IDatabaseProvider provider = Database.GetProvider();
            // Same rule as for notes: only flagged rows older than the last synchronization are
            // purged.
            provider.PrepareQuery(
                "DELETE FROM LearnedPagesConfiguration " +
                "WHERE UserId = $UserId " +
                "  AND CourseId = $CourseId " +
                "  AND Removed " +
                "  AND Modified < $Modified"
                );
            provider.AddParam("UserId", lc.UserId, DbType.Int32);
            provider.AddParam("CourseId", lc.CourseId, DbType.Int32);
            provider.AddParam("Modified", lc.Synchronized, DbType.DateTime);
            provider.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes synchronized repetitions history data (just those modified before the last synchronization).
        /// </summary>
        public void RemoveSynchronizedRepetitionHistoryData(LearnedCourse lc)
        {
            if (lc == null) { return; }

            IDatabaseProvider provider = Database.GetProvider();
            // All history rows older than the last synchronization are deleted, whether or not
            // they are flagged.
            provider.PrepareQuery(
                "DELETE FROM RepetitionsHistory " +
                "WHERE UserId = $UserId " +
                "  AND CourseId = $CourseId " +
                "  AND Modified < $Modified"
                );
            provider.AddParam("UserId", lc.UserId, DbType.Int32);
            provider.AddParam("CourseId", lc.CourseId, DbType.Int32);
            provider.AddParam("Modified", lc.Synchronized, DbType.DateTime);
            provider.ExecuteNonQuery();
        }
    }
}
