/*
 * Declares one table-level synchronization step with the same parameters as the database
 * synchronizers.
 */
using System;

namespace DORDANOR.Controllers.Course.Synchronization {
    internal interface ITableSynchronizer {

        void Synchronize( LearnedCourse lc, string remoteXmlPath, TimeSpan offset );

    }
}
