/*
 * Groups the learning sub-controllers of one learned course: repetitions, drills, assessment,
 * statistics and progress are created together from the same main controller and exposed through
 * read-only properties.
 */
using System;
using DORDANOR.data;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;


namespace DORDANOR.Controllers.Course.Learn
{
    /// <summary>
    /// Kontroluje naukę kursu przez użytkownika.
    /// </summary>
    public class LearnedCourseLearnController : Controller
    {
        RepetitionsController repetitionsCtrl;
        DrillsController drillsCtrl;
        AssessController assessCtrl;
        LearnStatisticsController statisticsCtrl;
        LearnedCourseProgressController progressCtrl;

        public RepetitionsController Repetitions { get { return repetitionsCtrl; } }
        public DrillsController Drills { get { return drillsCtrl; } }
        public AssessController Assess { get { return assessCtrl; } }
        public LearnStatisticsController Statistics { get { return statisticsCtrl; } }
        public LearnedCourseProgressController Progress { get { return progressCtrl; } }
        

        public LearnedCourseLearnController(MainController ctrl) : base(ctrl)
        {
            repetitionsCtrl = new RepetitionsController(ctrl);
            drillsCtrl = new DrillsController(ctrl);
            assessCtrl = new AssessController(ctrl);
            statisticsCtrl = new LearnStatisticsController(ctrl);
            progressCtrl = new LearnedCourseProgressController(ctrl);
        }

        /// <summary>
        /// Passes the user to every sub-controller as well, since each keeps its own userId. Drills
        /// and statistics queries filter on it, so a skipped call would leave them reading the
        /// previous user's data.
        /// </summary>
        public override void SwitchUser(int userId)
        {
            this.userId = userId;

            repetitionsCtrl.SwitchUser(userId);
            drillsCtrl.SwitchUser(userId);
            assessCtrl.SwitchUser(userId);
            statisticsCtrl.SwitchUser(userId);
            progressCtrl.SwitchUser(userId);
        }
    }
}
