/*
 * Builds a course's table of contents for a user as a tree of JCourseUnit nodes, and loads one
 * interactive video unit with its media files. The tree is rebuilt from nested-set rows read in
 * left-value order. A "previous" pointer is walked up and down parent links to place each unit,
 * and page and introduced counts are pushed to every ancestor as each unit is placed. The video
 * lookup requires the course to be in the learned-course collection and uses that course's tree
 * number.
 */
using System.Collections.Generic;
using System.Data;
using DORDANOR.Model.Databases;
using DORDANOR.data.course.items;

namespace DORDANOR.Controllers.Course {
    public abstract class CourseUnitsController : Controller, ICourseUnitsController {
        protected CourseUnitsController(MainController ctrl) : base(ctrl) {
        }

        public override void SwitchUser(int userId) {
            this.userId = userId;
        }

        /// <summary>
        /// Uses the userId argument rather than the controller's field. Only root.children is
        /// returned, so the synthetic root never reaches the caller; it gives top-level units a
        /// parent to attach to and count into.
        /// </summary>
        public virtual List<JCourseUnit> GetApiUsersCoursesUnits(int userId, int courseId) {
            JCourseUnit root = new JCourseUnit { name = "root" };
            // Empty starting unit. The depth test below sends a new unit to root while
            // previous.depth is not above 0, so the first depth-1 row becomes a top-level unit.
            JCourseUnit previous = new JCourseUnit();
            IDatabaseProvider db = Database.GetProvider();
            db.PrepareQuery("SELECT P.Number, P.Level, P.Name, TN.RT, TN.LT, TN.Depth,    IFNULL(LP.PageNumber > 0, 0) AS Introduced,    P.Disabled AS IsDisabled,    P.Type FROM LearnedCourses LC, TreeNodes TN, Pages P    LEFT JOIN LearnedPages LP ON LP.UserId = LC.UserId AND LP.CourseId = LC.CourseId AND LP.PageNumber = P.Number WHERE LC.UserId = $UserId   AND LC.CourseId = $CourseId   AND TN.CourseId = LC.CourseId   AND TN.TreeNumber = LC.TreeNumber   AND P.CourseId = LC.CourseId   AND P.Number = TN.PageNumber ORDER BY TN.LT");
            db.AddParam("UserId", userId, DbType.Int32);
            db.AddParam("CourseId", courseId, DbType.Int32);
            using(IDataReader reader = db.ExecuteReader()) {
                while(reader.Read()) {
                    JCourseUnit unit = new JCourseUnit();
                    unit.courseId = courseId;
                    unit.number = reader.GetInt32(0);
                    unit.level = ItemLevel.ToString((ITEM_LEVEL)reader.GetInt16(1));
                    unit.name = reader.GetString(2);
                    unit.rt = reader.GetInt32(3);
                    unit.lt = reader.GetInt32(4);
                    unit.depth = reader.GetInt32(5);
                    unit.introduced = reader.GetBoolean(6);
                    unit.disabled = reader.GetBoolean(7);
                    // Only depth-1 units get a background path; deeper units get an empty string.
                    unit.background = unit.depth == 1 ? CourseFilesPathHelper.GetMediaMiscBackgroundPath(courseId, unit.number) : string.Empty;
                    unit.pagesNumber = 0;
                    unit.introducedNumber = 0;
                    // Placement compares the new depth with the previous row's depth. With depths
                    // 1, 2, 3, 3, 2: the 1 goes under root, the 2 goes under it, and the 3 goes
                    // under the 2. The next 3 becomes a sibling of the first 3. The last 2 climbs
                    // from the second 3 to the first 2 and takes that node's parent, the depth-1
                    // unit.
                    if(unit.depth > previous.depth) {
                        // Units deeper than 3 are flattened. A depth-4 row after a depth-3 node
                        // whose parent is at depth 2 gets that depth-2 parent and is relabelled
                        // depth 3, so it sits beside the depth-3 node. Later deeper rows get the
                        // same result.
                        if(unit.depth > 3) {
                            while(previous.parent.depth > 3) {
                                previous = previous.parent;
                            }
                            unit.parent = previous.parent;
                            unit.depth = previous.depth;
                        } else {
                            unit.parent = previous.depth > 0 ? previous : root;
                        }
                    } else if(unit.depth == previous.depth) {
                        unit.parent = previous.parent;
                    } else if(unit.depth < previous.depth) {
                        // Climbs until previous is no deeper than the new unit, falling back to
                        // root where a parent is missing. The unit then shares previous's parent.
                        while(previous.depth > unit.depth) {
                            previous = previous.parent ?? root;
                        }
                        unit.parent = previous.parent ?? root;
                    }
                    // Disabled units are still attached to the tree but add nothing to any count.
                    if(!unit.disabled) {
                        // A unit counts itself only when it is deeper than level 1 and its page
                        // type is one of the two exercise types.
                        if(unit.depth > 1 && ((ITEM_TYPE)reader.GetInt16(8) == ITEM_TYPE.EXERCISE_REPEATIBLE || (ITEM_TYPE)reader.GetInt16(8) == ITEM_TYPE.EXERCISE_ONCE)) {
                            unit.pagesNumber++;
                            if(unit.introduced) {
                                unit.introducedNumber++;
                            }
                        }
                        // Each ancestor, root included, gains one page for every enabled unit
                        // below it, whatever that unit's type. A parent's total can therefore
                        // exceed the sum of its children's counts. The introduced count follows
                        // the unit's own introduced flag.
                        for(JCourseUnit current = unit; current.parent != null; current = current.parent) {
                            current.parent.pagesNumber++;
                            if(unit.introduced) {
                                current.parent.introducedNumber++;
                            }
                        }
                    }
                    unit.parent.children.Add(unit);
                    previous = unit;
                }
            }
            db.Close();
            return root.children;
        }

        /// <summary>
        /// Returns null only when the course is not in the learned collection. If no page matches
        /// the number, tree and interactive-video content type, the video is still returned with
        /// the requested number but no position, name or type. Its file list and Fill call still
        /// run in that case.
        /// </summary>
        public virtual JInteractiveVideo GetApiUsersCoursesUnitsUnit(int userId, int courseId, int unitId) {
            LearnedCourse course = ctrl.Course.LearnedCourses.LcCollection.Get(courseId);
            if(course == null) {
                return null;
            }
            JInteractiveVideo video = new JInteractiveVideo();
            video.courseId = courseId;
            video.number = unitId;
            video.contentType = ItemContentType.ToString(CONTENT_TYPE.INTERACTIVE_VIDEO);
            IDatabaseProvider db = Database.GetProvider();
            db.PrepareQuery("SELECT TN.RT, TN.LT, TN.Depth, P.Name, P.Type, P.Disabled FROM Pages P, TreeNodes TN WHERE P.CourseId = TN.CourseId   AND P.Number = TN.PageNumber   AND TN.TreeNumber = $TreeNumber   AND P.ContentType = $ContentType   AND P.CourseId = $CourseId   AND P.Number = $Number");
            db.AddParam("CourseId", courseId, DbType.Int32);
            db.AddParam("TreeNumber", course.TreeNumber, DbType.Int32);
            db.AddParam("Number", unitId, DbType.Int32);
            db.AddParam("ContentType", CONTENT_TYPE.INTERACTIVE_VIDEO, DbType.Int16);
            using(IDataReader reader = db.ExecuteReader()) {
                if(reader.Read()) {
                    video.position = new JPosition(reader.GetInt32(0), reader.GetInt32(1), reader.GetInt32(2));
                    video.name = reader.GetString(3);
                    video.type = ItemType.ToString((ITEM_TYPE)reader.GetInt16(4));
                    video.disabled = reader.GetBoolean(5);
                }
            }
            db.Close();
            // Each file name from course storage is turned into a media path for the client.
            foreach(string file in ctrl.Course.LearnedCourses.Storage.GetFileList(courseId, unitId)) {
                video.files.Add(CourseFilesPathHelper.GetMediaPath(courseId, file));
            }
            video.Fill(courseId, unitId);
            return video;
        }

        /// <summary>
        /// Movie ids are passed through as unit numbers, with 0 as the user id, so overrides of the
        /// unit lookup see 0 there.
        /// </summary>
        public virtual JInteractiveVideo GetApiUsersCoursesMoviesMovie(int courseId, int movieId) {
            return GetApiUsersCoursesUnitsUnit(0, courseId, movieId);
        }
    }
}
