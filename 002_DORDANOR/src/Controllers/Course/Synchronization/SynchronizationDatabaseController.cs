/*
 * Gives the synchronization code one object that imports each table from a remote change file. It
 * creates one table synchronizer per table once, in the constructor, and reuses it for the
 * controller's lifetime. Each public method passes the course, the XML path and the server time
 * offset unchanged to its synchronizer. No method opens a transaction or checks its arguments, so
 * the caller must wrap the calls in a transaction and choose their order. Switching the user only
 * records the new id; the synchronizers are not rebuilt.
 */
using System;

namespace DORDANOR.Controllers.Course.Synchronization
{
    /// <summary>
    /// Stateless apart from the fixed set of synchronizers and the inherited user id.
    /// </summary>
    class SynchronizationDatabaseController : Controller, ISynchronizationDatabaseController
    {
        /// <summary>
        /// Each synchronizer field is set once in the constructor and never reassigned, so every
        /// call for a table reaches the same instance.
        /// </summary>
        private LearnedCoursesTableSynchronizer learnedCourseSynchronizer;
        private LearnedPagesTableSynchronizer learnedPagesSynchronizer;
        private RepetitionsTableSynchronizer repetitionsSynchronizer;
        private DrillsTableSynchronizer drillsSynchronizer;
        private CoursesTableSynchronizer courseSynchronizer;
        private TreesTableSynchronizer treesSynchronizer;
        private PagesTableSynchronizer pagesSynchronizer;
        private PagesContentTableSynchronizer pagesContentSynchronizer;
        private PagesInteractionsTableSynchronizer pagesInteractionsSynchronizer;
        private NotesTableSynchronizer notesSynchronizer;
        private SynchronizationFilesTableSynchronizer synchronizationFilesSynchronizer;
        private LearnedCoursesConfigurationTableSynchronizer learnedCoursesConfigurationSynchronizer;
        private LearnedPagesConfigurationTableSynchronizer learnedPagesConfigurationSynchronizer;
        private CalendarDaysTableSynchronizer calendarDaySynchronizer;

        /// <summary>
        /// All fourteen synchronizers are built at construction, so a synchronizer that needs
        /// per-user state must receive it through Synchronize arguments.
        /// </summary>
        public SynchronizationDatabaseController(MainController ctrl)
            : base(ctrl) 
        {
            this.learnedCourseSynchronizer = new LearnedCoursesTableSynchronizer();
            this.learnedPagesSynchronizer = new LearnedPagesTableSynchronizer();
            this.repetitionsSynchronizer = new RepetitionsTableSynchronizer();
            this.drillsSynchronizer = new DrillsTableSynchronizer();
            this.courseSynchronizer = new CoursesTableSynchronizer();
            this.treesSynchronizer = new TreesTableSynchronizer();
            this.pagesSynchronizer = new PagesTableSynchronizer();
            this.pagesContentSynchronizer = new PagesContentTableSynchronizer();
            this.pagesInteractionsSynchronizer = new PagesInteractionsTableSynchronizer();
            this.notesSynchronizer = new NotesTableSynchronizer();
            this.synchronizationFilesSynchronizer = new SynchronizationFilesTableSynchronizer();
            this.learnedCoursesConfigurationSynchronizer = new LearnedCoursesConfigurationTableSynchronizer();
            this.learnedPagesConfigurationSynchronizer = new LearnedPagesConfigurationTableSynchronizer();
            this.calendarDaySynchronizer = new CalendarDaysTableSynchronizer();
        }

        /// <summary>
        /// Only stores the id. The synchronizers keep working with whatever course object each call
        /// passes in.
        /// </summary>
        public override void SwitchUser(int userId)
        {
            this.userId = userId;
        }

        /// <summary>
        /// Imports the learned-course record of lc. Like the methods below, any exception passes
        /// straight through to the caller's transaction handling.
        /// </summary>
        public void SynchronizeLearnedCourse(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            this.learnedCourseSynchronizer.Synchronize(lc, remoteXmlPath, offset);
        }

        public void SynchronizeLearnedPages(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            this.learnedPagesSynchronizer.Synchronize(lc, remoteXmlPath, offset);
        }

        public void SynchronizeRepetitions(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            this.repetitionsSynchronizer.Synchronize(lc, remoteXmlPath, offset);
        }

        public void SynchronizeDrills(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            this.drillsSynchronizer.Synchronize(lc, remoteXmlPath, offset);
        }

        public void SynchronizeLearnedCoursesConfiguration(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            this.learnedCoursesConfigurationSynchronizer.Synchronize(lc, remoteXmlPath, offset);
        }

        public void SynchronizeLearnedPagesConfiguration(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            this.learnedPagesConfigurationSynchronizer.Synchronize(lc, remoteXmlPath, offset);
        }

        public void SynchronizeCalendarDays(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            this.calendarDaySynchronizer.Synchronize(lc, remoteXmlPath, offset);
        }

        public void SynchronizeCourses(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            this.courseSynchronizer.Synchronize(lc, remoteXmlPath, offset);
        }

        /// <summary>
        /// Imports the trees table through treesSynchronizer, with the same contract as the other
        /// forwarding methods.
        /// </summary>
        public void SynchronizeTrees(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            this.treesSynchronizer.Synchronize(lc, remoteXmlPath, offset);
        }

        public void SynchronizePages(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            this.pagesSynchronizer.Synchronize(lc, remoteXmlPath, offset);
        }

        public void SynchronizePagesContent(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            this.pagesContentSynchronizer.Synchronize(lc, remoteXmlPath, offset);
        }

        public void SynchronizePagesInteraction(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            this.pagesInteractionsSynchronizer.Synchronize(lc, remoteXmlPath, offset);
        }

        public void SynchronizeNotes(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            this.notesSynchronizer.Synchronize(lc, remoteXmlPath, offset);
        }

        public void SynchronizeSynchronizationFiles(LearnedCourse lc, string remoteXmlPath, TimeSpan offset)
        {
            this.synchronizationFilesSynchronizer.Synchronize(lc, remoteXmlPath, offset);
        }
    }
}
