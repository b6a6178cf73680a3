/*
 * Declares the internal generators that produce synchronization XML tags as strings, one per data
 * kind. Each takes a course id, a DateTime from and a TimeSpan offset, and SwitchUser sets the
 * user whose data they read.
 */
using System;

namespace DORDANOR.Controllers.Course.Synchronization {
    internal interface ISynchronizationXmlController {

        void SwitchUser( int userId );

        // calendar xml

        string GenerateLearnedCourseTag( int courseId, DateTime from, TimeSpan offset );
        string GenerateLearnedPageTags( int courseId, DateTime from, TimeSpan offset );
        string GenerateRepetitionTags( int courseId, DateTime from, TimeSpan offset );
        string GenerateDrillTags( int courseId, DateTime from, TimeSpan offset );

        string GenerateSynchronizationFileTags( int courseId, DateTime from, TimeSpan offset );

        string GenerateNoteTags( int courseId, DateTime from, TimeSpan offset );

        string GenerateLearnedCourseConfigurationTags( int courseId, DateTime from, TimeSpan offset );
        string GenerateCalendarDayTags( int courseId, DateTime from, TimeSpan offset );
        string GenerateRepetitionHistoryTags( int courseId, DateTime from, TimeSpan offset );

        /// <summary>
        /// The Private generators cover course structure and content: course, trees, pages, page
        /// content, page interaction and tree nodes.
        /// </summary>
        string GeneratePrivateCourseTag( int courseId, DateTime from, TimeSpan offset );
        string GeneratePrivateTreeTags( int courseId, DateTime from, TimeSpan offset );
        string GeneratePrivatePageTags( int courseId, DateTime from, TimeSpan offset );
        string GeneratePrivatePageContentTags( int courseId, DateTime from, TimeSpan offset );
        string GeneratePrivatePageInteractionTags( int courseId, DateTime from, TimeSpan offset );
        string GeneratePrivateTreeNodeTags( int courseId, DateTime from, TimeSpan offset );
    }
}
