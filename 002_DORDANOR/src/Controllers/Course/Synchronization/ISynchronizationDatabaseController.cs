/*
 * Declares the internal synchronization steps, one per data kind: learned state, course content,
 * notes, synchronization files, configuration and calendar days. Every step takes the learned
 * course, the path of the remote XML and a TimeSpan offset, the same signature as
 * ITableSynchronizer.Synchronize. SwitchUser sets the user the steps work for.
 */
using System;

namespace DORDANOR.Controllers.Course.Synchronization {
    internal interface ISynchronizationDatabaseController {

        // props

        void SwitchUser( int userId );

        // scynchronizers

        void SynchronizeLearnedCourse( LearnedCourse lc, string remoteXmlPath, TimeSpan offset );
        void SynchronizeLearnedPages( LearnedCourse lc, string remoteXmlPath, TimeSpan offset );
        void SynchronizeRepetitions( LearnedCourse lc, string remoteXmlPath, TimeSpan offset );
        void SynchronizeDrills( LearnedCourse lc, string remoteXmlPath, TimeSpan offset );

        /// <summary>
        /// These cover course content and notes: course, trees, pages, page content and page
        /// interaction.
        /// </summary>
        void SynchronizeCourses( LearnedCourse lc, string remoteXmlPath, TimeSpan offset );
        void SynchronizeTrees( LearnedCourse lc, string remoteXmlPath, TimeSpan offset );
        void SynchronizePages( LearnedCourse lc, string remoteXmlPath, TimeSpan offset );
        void SynchronizePagesContent( LearnedCourse lc, string remoteXmlPath, TimeSpan offset );
        void SynchronizePagesInteraction( LearnedCourse lc, string remoteXmlPath, TimeSpan offset );
        void SynchronizeNotes( LearnedCourse lc, string remoteXmlPath, TimeSpan offset );

        // files sunc

        void SynchronizeSynchronizationFiles( LearnedCourse lc, string remoteXmlPath, TimeSpan offset );

        // calendar sync

        void SynchronizeLearnedCoursesConfiguration( LearnedCourse lc, string remoteXmlPath, TimeSpan offset );
        void SynchronizeCalendarDays( LearnedCourse lc, string remoteXmlPath, TimeSpan offset );
    }
}
