/*
 * Reads a user's due spaced-repetition work from the database: a count for one course, counts per
 * active course, and page lists for one course or for all active courses. Each public query method
 * takes a fresh provider from Database.GetProvider, binds the user set by SwitchUser and today's
 * day value, reads the rows and closes the provider. The list methods first read the daily limit
 * through getRepetitionsLimit on the same provider, then either append it as a SQL LIMIT or cut
 * per course in memory. LearnMode turns the mode chosen for each row into the string stored in its
 * mode field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using DORDANOR.Model.Databases;
using DORDANOR.Utils.Converters;
using DORDANOR.Utils.Tools;

namespace DORDANOR.Controllers.Course.Learn {

    /// <summary>
    /// Converts LEARN_MODE to the lowercase strings stored in mode fields and back; matching is
    /// exact and case-sensitive, and any other string, including "none" and null, maps to NONE.
    /// </summary>
    public static class LearnMode {
        public static string ToString( LEARN_MODE mode ) {
            switch( mode ) {
                case LEARN_MODE.REPETITONS:  return "repetitions";
                case LEARN_MODE.NEW_MATERIAL: return "new_material";
                case LEARN_MODE.DRILLS:       return "drills";
                case LEARN_MODE.PREVIEW:      return "preview";
                default:             return "none";
            }
        }

        public static LEARN_MODE FromString( string mode ) {
            switch( mode ) {
                case "repetitions":  return LEARN_MODE.REPETITONS;
                case "new_material": return LEARN_MODE.NEW_MATERIAL;
                case "drills":       return LEARN_MODE.DRILLS;
                case "preview":      return LEARN_MODE.PREVIEW;
                default:             return LEARN_MODE.NONE;
            }
        }
    }

    /// <summary>
    /// NONE is -1, outside the 0 to 3 range used by the real modes.
    /// </summary>
    public enum LEARN_MODE : short {
        NONE           = -1,
        PREVIEW        = 0x000,
        NEW_MATERIAL   = 0x001,
        REPETITONS     = 0x002,
        DRILLS         = 0x003
    }

    /// <summary>
    /// Grades use 0, 3 and 5, so casting any other byte yields an unnamed value.
    /// </summary>
    public enum ASSESS_GRADE : byte {
        DONT_KNOW = 0,
        ALMOST    = 3,
        KNOW      = 5
    }

    /// <summary>
    /// Sub-controller whose queries run for the user set through SwitchUser; it owns a
    /// RepetitionHistoryController built with the same main controller.
    /// </summary>
    public class RepetitionsController : Controller {

        private RepetitionHistoryController repetitionHistoryCtrl = null;
        public RepetitionHistoryController History { get { return repetitionHistoryCtrl; } }

        public RepetitionsController( MainController ctrl ) : base( ctrl ) {
            repetitionHistoryCtrl = new RepetitionHistoryController( ctrl );
        }

        /// <summary>
        /// Sets the field directly and forwards the id to the history controller so both answer for
        /// the same user; without the forward, History would keep querying the previous user.
        /// </summary>
        public override void SwitchUser( int userId ) {
            this.userId = userId;

            repetitionHistoryCtrl.SwitchUser( userId );
        }

        /// <summary>
        /// Returns null when the course is not in the learned-course collection; otherwise three
        /// queries fill the result: the due count for this course, the daily limit and today's done
        /// count.
        /// </summary>
        public JRepetitionsNumber GetApiUsersCoursesRepetitionsNumber( int courseId ) {
            LearnedCourse lc = ctrl.Course.LearnedCourses.LcCollection.Get( courseId );
            if (lc == null) {
                return null;
            }

            IDatabaseProvider sqlCommand = Database.GetProvider();

            // A repetition counts when it is not dismissed and either its next date is today or
            // earlier, or it was last repeated today and has an open drill dated today. Example
            // with Today = 100: NextRepetition 98 counts; NextRepetition 105 with LastRepetition
            // 100 counts only with such a drill. Conditions on P and LP in WHERE make their LEFT
            // JOINs filter: a repetition without a page row, on a disabled page, or learned today
            // is dropped, since comparisons with NULL are not true.
            sqlCommand.PrepareQuery(
                    @"SELECT Count(*) FROM Repetitions R
  LEFT JOIN Pages P on P.CourseId = R.CourseId and P.Number = R.PageNumber
  LEFT JOIN TreeNodes TN ON TN.CourseId = R.CourseId AND TN.TreeNumber = $TreeNumber AND TN.PageNumber = P.Number
  LEFT JOIN LearnedPages LP on LP.UserId = R.UserId AND LP.CourseId = R.CourseId AND LP.PageNumber = R.PageNumber
  LEFT JOIN Drills D ON D.UserId = LP.UserId AND D.CourseId = LP.CourseId AND D.PageNumber = LP.PageNumber AND NOT D.Done AND D.Date = $Today
WHERE R.UserId = $UserId 
  AND R.CourseId = $CourseId 
  AND NOT R.Dismissed 
  AND (R.NextRepetition <= $Today OR (R.LastRepetition = $Today AND D.Date = $Today))
  AND NOT P.Disabled 
  AND LP.Date <> $Today" );

            sqlCommand.AddParam( "UserId", userId, DbType.Int32 );
            sqlCommand.AddParam( "CourseId", courseId, DbType.Int32 );
            // Today is bound as an Int32 day value, so equality and <= compare whole days.
            sqlCommand.AddParam( "Today", DateInDays.Today, DbType.Int32 );
            sqlCommand.AddParam( "TreeNumber", lc.TreeNumber, DbType.Int32 );

            JRepetitionsNumber jReps = new JRepetitionsNumber();
            // Runs the prepared count; the limit below passes its own SQL text.
            jReps.number = sqlCommand.ExecuteInt();
            // Takes the largest RepetitionsPerDay over all of the user's configuration rows, not
            // one for this course; the user id is formatted into the SQL text.
            jReps.limit  = sqlCommand.ExecuteInt( string.Format( @"SELECT MAX(RepetitionsPerDay) FROM LearnedCoursesConfiguration WHERE UserId = {0}", userId ) );
            // Done repetitions are the new and old counts added together from today's course stats.
            sqlCommand.PrepareQuery( @"SELECT DoneNewRepetitions + DoneOldRepetitions FROM LearnedCoursesStats WHERE UserId = $UserId AND CourseId = $CourseId AND Date = $Today" );
            sqlCommand.AddParam( "UserId", userId, DbType.Int32 );
            sqlCommand.AddParam( "CourseId", courseId, DbType.Int32 );
            sqlCommand.AddParam( "Today", DateInDays.Today, DbType.Int32 );
            jReps.doneReps  = sqlCommand.ExecuteInt();
            
            // One Close ends the provider after all three queries have used it.
            sqlCommand.Close();

            return jReps;
        }

        /// <summary>
        /// Due counts for every ACTIVE learned course of the user, one entry per course in
        /// ascending course id; the due rule matches the single-course count, but the tree number
        /// comes from each course's own LearnedCourses row. A course with nothing due yields no
        /// group, so it is absent from the list rather than listed with 0.
        /// </summary>
        public List<JCourseRepetitionsNumber> GetApiUsersCoursesRepetitionsNumberByCourse() {
            List<JCourseRepetitionsNumber> jReps = new List<JCourseRepetitionsNumber>();

            IDatabaseProvider sqlCommand = Database.GetProvider();

            sqlCommand.PrepareQuery(
                    @"SELECT R.CourseId, Count(*) FROM LearnedCourses LC, Repetitions R
  LEFT JOIN Pages P ON P.CourseId = R.CourseId AND P.Number = R.PageNumber
  LEFT JOIN TreeNodes TN ON TN.CourseId = LC.CourseId AND TN.TreeNumber = LC.TreeNumber AND TN.PageNumber = P.Number
  LEFT JOIN LearnedPages LP ON LP.UserId = R.UserId AND LP.CourseId = R.CourseId AND LP.PageNumber = R.PageNumber
  LEFT JOIN Drills D ON D.UserId = LP.UserId AND D.CourseId = LP.CourseId AND D.PageNumber = LP.PageNumber AND D.Date = $Today AND NOT D.Done
WHERE LC.UserId = R.UserId 
  AND LC.CourseId = R.CourseId 
  AND LC.Status = $Status
  AND R.UserId = $UserId 
  AND NOT R.Dismissed 
  AND (R.NextRepetition <= $Today OR (R.LastRepetition = $Today AND D.Date = $Today))
  AND NOT P.Disabled 
  AND LP.Date <> $Today
GROUP BY R.CourseId
ORDER BY R.CourseId "
            );

            sqlCommand.AddParam( "UserId", userId, DbType.Int32 );
            sqlCommand.AddParam( "Today", DateInDays.Today, DbType.Int32 );
            sqlCommand.AddParam( "Status", COURSE_STATUS.ACTIVE, DbType.Int16 );
            // Column 0 is the course id and column 1 its due count.
            using( IDataReader r = sqlCommand.ExecuteReader() ) {
                while( r.Read() ) {
                    JCourseRepetitionsNumber jRep = new JCourseRepetitionsNumber();
                    jRep.courseId = r.GetInt32( 0 );
                    jRep.number = r.GetInt32( 1 );
                    jReps.Add( jRep );
                }
            }

            sqlCommand.Close();

            return jReps;
        }

        /// <summary>
        /// The largest RepetitionsPerDay over the user's course configurations, 0 when the user
        /// has none.
        /// </summary>
        private int getRepetitionsLimit( IDatabaseProvider sqlCommand ) {
            // It prepares its own statement on the caller's provider, so both callers run it
            // before preparing their main query.
            sqlCommand.PrepareQuery( "SELECT IFNULL(MAX(RepetitionsPerDay), 0) FROM LearnedCoursesConfiguration WHERE UserId = $UserId" );
            sqlCommand.AddParam( "UserId", userId, DbType.Int32 );
            return sqlCommand.ExecuteInt();
        }

        /// <summary>
        /// Returns null when the course is not learned by the user; otherwise lists its due pages
        /// in presentation order, cut to the daily limit and optionally shuffled.
        /// </summary>
        public List<JCoursePage> GetApiUsersCoursesRepetitions( int courseId, string sortBy ) {
            LearnedCourse lc = ctrl.Course.LearnedCourses.LcCollection.Get( courseId );
            if (lc == null) {
                return null;
            }

            List<JCoursePage> reps = new List<JCoursePage>();

            IDatabaseProvider sqlCommand = Database.GetProvider();

            // IFNULL turns a user without configuration rows into 0, and 0 means no LIMIT clause is
            // added.
            int repsLimit = getRepetitionsLimit( sqlCommand );

            // Unlike the count, a page last repeated today is listed even without an open drill,
            // and then is neither repetition nor drill. Ordering puts false before true: pages
            // from today that are not due come first, then non-drill before drill, then by drill
            // counter. sortBy "interval" or "shuffle" orders next by interval then tree position;
            // any other value, null included, by tree position then interval. With repsLimit 20
            // the text ends in " LIMIT 20", keeping the first 20 ordered rows.
            sqlCommand.PrepareQuery(
                    @"SELECT P.Number, 
  IFNULL(TN.LT, 0), IFNULL(TN.RT, 0), IFNULL(TN.Depth, 0), 
  R.LastRepetition = $Today AS IntroducedToday,
  R.NextRepetition <= $Today AS IsRepetition,
  IFNULL(D.UserId > 0, 0) AS IsDrill
FROM Repetitions R, Pages P 
  LEFT JOIN TreeNodes TN ON TN.CourseId = P.CourseId AND TN.TreeNumber = $TreeNumber AND TN.PageNumber = P.Number
  LEFT JOIN LearnedPages LP ON LP.UserId = R.UserId AND LP.CourseId = R.CourseId AND LP.PageNumber = R.PageNumber
  LEFT JOIN Drills D ON D.UserId = LP.UserId AND D.CourseId = LP.CourseId AND D.PageNumber = LP.PageNumber AND NOT D.Done AND D.Date = $Today
WHERE P.CourseId = R.CourseId 
  AND P.Number = R.PageNumber
  AND NOT P.Disabled
  AND LP.UserId = R.UserId 
  AND LP.CourseId = R.CourseId 
  AND LP.PageNumber = R.PageNumber 
  AND LP.Date <> $Today
  AND R.UserId = $UserId 
  AND R.CourseId = $CourseId 
  AND (R.NextRepetition <= $Today OR R.LastRepetition = $Today)
  AND NOT R.Dismissed 
ORDER BY IsRepetition, IsDrill, D.Counter, " + (sortBy == "interval" || sortBy == "shuffle" ? "R.Interval, TN.LT" : "TN.LT, R.Interval") + ( repsLimit > 0 ? string.Format( " LIMIT {0}", repsLimit ) : "" ) );

            sqlCommand.AddParam( "UserId", userId, DbType.Int32 );
            sqlCommand.AddParam( "CourseId", courseId, DbType.Int32 );
            sqlCommand.AddParam( "Today", DateInDays.Today, DbType.Int32 );
            sqlCommand.AddParam( "TreeNumber", lc.TreeNumber, DbType.Int32 );
            using( IDataReader r = sqlCommand.ExecuteReader() ) {
                while( r.Read() ) {
                    JCoursePage jRep = new JCoursePage();
                    jRep.courseId = courseId;
                    jRep.number = r.GetInt32( 0 );
                    jRep.lt = r.GetInt32( 1 );
                    jRep.rt = r.GetInt32( 2 );
                    jRep.depth = r.GetInt32( 3 );
                    // Every row comes from Repetitions, so introduced is always true here.
                    jRep.introduced = true;
                    jRep.introducedToday = r.GetBoolean( 4 );
                    jRep.repetition = r.GetBoolean( 5 );
                    jRep.drill = r.GetBoolean( 6 );
                    // A due repetition is labelled repetitions even when it also has an open
                    // drill; a row that is neither, one last repeated today, gets "none".
                    if (jRep.repetition) {
                        jRep.mode = LearnMode.ToString( LEARN_MODE.REPETITONS );
                    }
                    else if(jRep.drill) {
                        jRep.mode = LearnMode.ToString( LEARN_MODE.DRILLS );
                    }
                    else {
                        jRep.mode = LearnMode.ToString( LEARN_MODE.NONE );
                    }
                    reps.Add( jRep );
                }
            }

            sqlCommand.Close();

            // Shuffling runs after the SQL LIMIT, so the kept pages are still chosen by the
            // interval ordering and only their order is random.
            if( sortBy == "shuffle" ) {
                Shuffler.Shuffle( reps );
            }

            return reps;
        }

        /// <summary>
        /// Lists due pages of all ACTIVE learned courses with their names, and always returns a
        /// list, possibly empty.
        /// </summary>
        public List<JRepetition> GetApiUsersCoursesRepetitions() {
            List<JRepetition> reps = new List<JRepetition>();

            IDatabaseProvider sqlCommand = Database.GetProvider();

            int repsLimit = getRepetitionsLimit( sqlCommand );

            // Same due rule as the single-course list, with each course's tree number taken from
            // LearnedCourses. The ORDER BY decides which rows survive the per-course cut below:
            // non-drill rows first, then lower drill counter, interval and tree position.
            sqlCommand.PrepareQuery(
                    @"SELECT P.CourseId, P.Number, P.Name, P.Level, 
  IFNULL(TN.LT, 0), 
  IFNULL(TN.RT, 0), 
  IFNULL(TN.Depth, 0), 
  (R.LastRepetition = $Today) AS IntroducedToday,
  (R.NextRepetition <= $Today) AS IsRepetition,
  IFNULL(D.Date = $Today, 0) AS IsDrill
FROM 
  LearnedCourses LC, Repetitions R 
  LEFT JOIN Pages P ON P.CourseId = R.CourseId AND P.Number = R.PageNumber
  LEFT JOIN TreeNodes TN ON TN.CourseId = R.CourseId AND TN.TreeNumber = LC.TreeNumber AND TN.PageNumber = R.PageNumber
  LEFT JOIN LearnedPages LP ON LP.UserId = R.UserId AND LP.CourseId = R.CourseId AND LP.PageNumber = R.PageNumber
  LEFT JOIN Drills D ON D.UserId = LP.UserId AND D.CourseId = LP.CourseId AND D.PageNumber = LP.PageNumber AND D.Date = $Today AND NOT D.Done
WHERE LC.UserId = R.UserId 
  AND LC.CourseId = R.CourseId 
  AND LC.Status = $Status
  AND R.UserId = $UserId 
  AND NOT R.Dismissed 
  AND ($Today >= R.NextRepetition OR R.LastRepetition = $Today)
  AND NOT P.Disabled
  AND LP.Date <> $Today
ORDER BY IsDrill, D.Counter, R.Interval, TN.LT"
            );

            sqlCommand.AddParam( "UserId", userId, DbType.Int32 );
            sqlCommand.AddParam( "Today", DateInDays.Today, DbType.Int32 );
            sqlCommand.AddParam( "Status", COURSE_STATUS.ACTIVE, DbType.Int16 );
            using( IDataReader r = sqlCommand.ExecuteReader() ) {
                while( r.Read() ) {
                    JRepetition jRep = new JRepetition();
                    jRep.courseId = r.GetInt32( 0 );
                    jRep.number = r.GetInt32( 1 );
                    jRep.name = r.GetString( 2 );
                    jRep.level = null;
                    jRep.lt = r.GetInt32( 4 );
                    jRep.rt = r.GetInt32( 5 );
                    jRep.depth = r.GetInt32( 6 );
                    jRep.introduced = true;
                    jRep.introducedToday = r.GetBoolean( 7 );
                    jRep.repetition = r.GetBoolean( 8 );
                    jRep.drill = r.GetBoolean( 9 );
                    if (jRep.repetition) {
                        jRep.mode = LearnMode.ToString( LEARN_MODE.REPETITONS );
                    }
                    else if(jRep.drill) {
                        jRep.mode = LearnMode.ToString( LEARN_MODE.DRILLS );
                    }
                    else {
                        jRep.mode = LearnMode.ToString( LEARN_MODE.NONE );
                    }
                    reps.Add( jRep );
                }
            }

            sqlCommand.Close();

            // The limit applies per course in memory, so the total can reach the limit times the
            // number of active courses. OrderBy is stable and puts introducedToday rows first
            // while keeping SQL order inside each part; GroupBy keeps that order within each
            // course, and Take keeps the first repsLimit. Example, limit 2, one course with rows A
            // (introduced today), B, C in SQL order: A and B are kept, C is dropped. With limit 0
            // nothing is cut.
            if( repsLimit > 0 ) {
                reps = reps
                    .OrderBy( r => !r.introducedToday )
                    .GroupBy( r => r.courseId )
                    .SelectMany( groupedReps => groupedReps.Take( repsLimit ), ( groupedReps, r ) => r )
                    .ToList();
            }

            // The whole list is always shuffled, mixing courses, so the SQL ordering only decides
            // which rows the cut kept.
            Shuffler.Shuffle( reps );

            return reps;
        }
    }
}
