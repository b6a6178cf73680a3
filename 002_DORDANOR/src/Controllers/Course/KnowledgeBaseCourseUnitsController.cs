/*
 * Presents a knowledge-base course as a fixed three-level unit tree for the units API. The user's
 * enabled pages, read in modification order, become depth-3 leaves. They sit under one invented
 * depth-1 node and one depth-2 node, with tree bounds taken from modification times instead of
 * stored tree nodes.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DORDANOR.Model.Databases;
using DORDANOR.Utils.Converters;

namespace DORDANOR.Controllers.Course
{
    public class KnowledgeBaseCourseUnitsController : CourseUnitsController
    {
        public KnowledgeBaseCourseUnitsController(MainController ctrl) : base(ctrl)
        {
        }

        #region APIs public methods

        /// <summary>
        /// Get list of all pages with revison dates and introduced properties
        /// Simulate tree structure with 3 levels (the last is just fictional)
        /// </summary>
        public override List<JCourseUnit> GetApiUsersCoursesUnits(int userId, int courseId)
        {
            var provider = Database.GetProvider();
            // The LearnedCourses join limits results to courses the user has, so no such row means
            // no pages and an empty section. Introduced is 1 when a LearnedPages row exists.
            provider.PrepareQuery(
                "SELECT P.Number, P.Modified, IFNULL(LP.PageNumber > 0, 0) AS Introduced" +
                " FROM LearnedCourses LC, Pages P " +
                "  LEFT JOIN LearnedPages LP ON LP.UserId = LC.UserId AND LP.CourseId = LC.CourseId AND LP.PageNumber = P.Number" +
                " WHERE LC.UserId = $UserId" +
                "   AND LC.CourseId = $CourseId" +
                "   AND P.CourseId = LC.CourseId" +
                "   AND NOT P.Disabled" +
                " ORDER BY P.Modified"
            );
            provider.AddParam("UserId", userId, DbType.Int32);
            provider.AddParam("CourseId", courseId, DbType.Int32);

            List<JCourseUnit> units = new List<JCourseUnit>();
            using (IDataReader reader = provider.ExecuteReader())
            {
                while (reader.Read())
                {
                    var unit = new JCourseUnit();

                    unit.courseId = courseId;
                    unit.number = reader.GetInt32(0);
                    unit.level = string.Empty;
                    unit.name = string.Empty;
                    // lt is the Unix time of the page's last modification and rt is one more. For
                    // example, a page modified at timestamp 1000000 gets 1000000..1000001. Pages
                    // modified in the same second share these values.
                    unit.lt = (int) UnixTimeStamp.ToUnixTimeStamp(reader.GetDateTime(1));
                    unit.rt = unit.lt + 1;
                    unit.depth = 3;
                    unit.introduced = reader.GetBoolean(2);
                    unit.disabled = false;
                    unit.background = string.Empty;
                    unit.pagesNumber = 0;
                    unit.introducedNumber = 0;

                    units.Add(unit);
                }
            }
            provider.Close();

            // root spans 1..int.MaxValue and the section spans 2..int.MaxValue-1, so every leaf
            // range falls inside both. Both carry the same page and introduced counts.
            var root = new JCourseUnit();
            root.courseId = courseId;
            root.name = "Chapter";
            root.depth = 1;
            root.access = true;
            root.introduced = true;
            root.lt = 1;
            root.rt = int.MaxValue;
            root.pagesNumber = units.Count;
            root.introducedNumber = units.Count(x => x.introduced);

            var chapter = new JCourseUnit();
            chapter.courseId = courseId;
            chapter.name = "Section";
            chapter.depth = 2;
            chapter.access = true;
            chapter.introduced = true;
            chapter.lt = root.lt + 1;
            chapter.rt = root.rt - 1;
            chapter.pagesNumber = units.Count;
            chapter.introducedNumber = units.Count(x => x.introduced);
            chapter.children.AddRange(units);

            root.children.Add(chapter);

            return new List<JCourseUnit> {root};
        }
        #endregion
    }
}
