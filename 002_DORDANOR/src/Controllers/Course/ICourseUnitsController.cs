/*
 * Declares the two unit reads of a course: the list of units, and one unit looked up by movie id
 * and returned as interactive video data.
 */
using DORDANOR.Model.Databases;
using DORDANOR.Utils.Converters;
using DORDANOR.Utils.Tools;
using System.Collections.Generic;

namespace DORDANOR.Controllers.Course {
    public interface ICourseUnitsController {

        // units

        List<JCourseUnit> GetApiUsersCoursesUnits( int userId, int courseId );
        JInteractiveVideo GetApiUsersCoursesUnitsUnit(int userId, int courseId, int movieId);
    }
}
