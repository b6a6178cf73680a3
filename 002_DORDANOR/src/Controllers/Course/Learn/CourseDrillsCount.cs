/*
 * Read-only pair of a course id and its number of pending drills, one per course in
 * DrillsController.CountTodayRepetitionDrills results.
 */
namespace DORDANOR.Controllers.Course.Learn
{
    public class CourseDrillsCount
    {
        private int courseId;
        private int count;

        public int CourseId { get { return courseId; } }
        public int Count { get { return count; } }


        public CourseDrillsCount(int courseId, int count)
        {
            this.courseId = courseId;
            this.count = count;
        }
    }
}
