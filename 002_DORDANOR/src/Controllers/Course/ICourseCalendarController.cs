/*
 * Declares calendar reads and writes for courses: days of a month overall or for one course, a
 * monthly plan, the tags of one day, adding or removing a planned day, and clearing old days. No
 * member takes a user id.
 */
using System.Collections.Generic;

namespace DORDANOR.Controllers.Course {
    public interface ICourseCalendarController {

        List<JCalendarDay> GetApiUsersCoursesCalendar( int year, int month );
        List<JCalendarPlanDay> GetApiUsersLearnedCoursesCalendarPlan( int year, int month );
        List<JCalendarDay> GetApiUsersCoursesCalendar( int courseId, int year, int month );
        List<JCalendarTag> GetApiUsersCoursesCalendarTags( int courseId, int year, int month, int day );
        void DeleteApiUsersLearnedCoursesCalendarDay( int year, int month, int day );
        void PutApiUsersLearnedCoursesCalendarDay( int year, int month, int day );
        void DeleteOldCalendarDays();

    }
}
