/*
 * Serves page-level course API requests for a user's learned course. It reads a page's metadata
 * and content, lists pages within a tree range along with their learning state, picks the next
 * page to study, dismisses or restores pages, and stores exercise configuration. Pages are found
 * through the learned course's tree: TreeNodes rows keyed by TreeNumber, with LT/RT bounds and
 * Depth. Most queries join Pages with the user's LearnedPages, Drills and Repetitions rows. Note
 * operations go to a LearnedCoursePageNotesController, which must act for the same user as this
 * controller; SwitchUser keeps the two in step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DORDANOR.data.course;
using DORDANOR.data.course.items;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Utils.Converters;

namespace DORDANOR.Controllers.Course
{
    /// <summary>
    /// Abstract: derived classes implement the abstract content and file endpoints and may override
    /// the virtual page readers.
    /// </summary>
    public abstract class CoursePagesController : Controller, ICoursePagesController
    {
        #region Data members

        /// <summary>
        /// Handles every note endpoint below; it is created once per controller and switched to the
        /// same user in SwitchUser.
        /// </summary>
        protected LearnedCoursePageNotesController notesCtrl;

        #endregion

        protected CoursePagesController(MainController ctrl) : base(ctrl)
        {
            notesCtrl = new LearnedCoursePageNotesController(ctrl);
        }

        #region Public methods

        public override void SwitchUser(int userId)
        {
            // The inherited userId and the notes controller's user must change together.
            // getPageConfiguration reads this field rather than a parameter, so a stale value
            // would return another user's settings.
            this.userId = userId;

            notesCtrl.SwitchUser(userId);
        }
        #endregion

        #region API: /api/users/{userId}/courses/{courseId}/pages
        /// <summary>
        /// Search, page creation, content replacement, deletion and page file upload or removal are
        /// left to derived classes.
        /// </summary>
        public abstract JPagesSearch GetApiUsersCoursesPagesSearch(int userId, int courseId, string phrase, int limit,
            int offset, string lang, bool matchcase, bool wholewords);

        public abstract JPageNewContent PostApiUsersPages(int userId, string pageData, string contentType);

        public abstract JPageNewContent PutApiUsersCoursesPages(int userId, int courseId, int pageNum, string contentType,
            string pageData);

        public abstract bool DeleteApiUsersCoursesPages(int userId, int courseId, int pageNum);

        public abstract bool PutApiUsersCoursesPagesFiles(int userId, int courseId, int pageNum, string mediaId,
            string fileName, byte[] bytes);

        public abstract bool DeleteApiUsersCoursesPagesFiles(int userId, int courseId, int pageNum, string fileName);


        /// <summary>
        /// Returns null when the course is not among the learned courses. Otherwise it builds a
        /// JPageXml from one row joining the page with its node in the learned course's tree. If no
        /// row matches, the object has only courseId and number set. mode matters only when it
        /// equals mixed-repetitions, which adds the top-level background.
        /// </summary>
        public virtual JPageXml GetApiUsersCoursesPagesPage(int userId, int courseId, int pageNum, string mode)
        {
            var lc = ctrl.Course.LearnedCourses.LcCollection.Get(courseId);
            if (lc == null)
                return null;

            var page = new JPageXml();

            page.courseId = courseId;
            page.number = pageNum;

            IDatabaseProvider provider = Database.GetProvider();
            // IFNULL turns each missing PagesContent column into an empty string, so pages without
            // a content row still read with GetString. TreeNumber picks the learned course's tree,
            // giving one node per page.
            provider.PrepareQuery("SELECT TN.RT, TN.LT, TN.Depth, P.Name, P.Type, P.Tag, P.Keywords, P.Disabled, P.ContentType, " +
                                  "  IFNULL(PC.LessonTitle, ''), " +
                                  "  IFNULL(PC.ChapterTitle, ''), " +
                                  "  IFNULL(PC.QuestionTitle, ''), " +
                                  "  IFNULL(PC.QuestionTitleEn, ''), " +
                                  "  IFNULL(PC.Question, ''), " +
                                  "  IFNULL(PC.QuestionEn, ''), " +
                                  "  IFNULL(PC.Answer, ''), " +
                                  "  IFNULL(PC.AnswerEn, '') " +
                                  "FROM Pages P, TreeNodes TN" +
                                  "  LEFT JOIN PagesContent PC ON PC.CourseId = P.CourseId AND PC.PageNumber = P.Number" +
                                  " WHERE P.CourseId = $CourseId" +
                                  "   AND P.Number = $Number" +
                                  "   AND TN.CourseId = P.CourseId   AND TN.PageNumber = P.Number" +
                                  "   AND TN.TreeNumber = $TreeNumber");
            provider.AddParam("CourseId", courseId, DbType.Int32);
            provider.AddParam("TreeNumber", lc.TreeNumber, DbType.Int32);
            provider.AddParam("Number", pageNum, DbType.Int32);

            using (IDataReader reader = provider.ExecuteReader())
            {
                if (reader.Read())
                {
                    // Columns 0 to 2 are RT, LT and Depth in the order selected, and they are
                    // passed in that order into JPosition.
                    page.position = new JPosition(reader.GetInt32(0), reader.GetInt32(1), reader.GetInt32(2));
                    page.name = reader.GetString(3);
                    // Type, tag and content type are stored as small integers, cast to their enums
                    // and turned into strings for the response. The content type string is later
                    // parsed back with FromString to choose the file branch.
                    page.type = ItemType.ToString((ITEM_TYPE) reader.GetInt16(4));
                    page.tags = ItemTag.ToString((ITEM_TAG) reader.GetInt16(5));
                    page.keywords = reader.GetString(6);
                    page.disabled = reader.GetBoolean(7);
                    page.contentType = ItemContentType.ToString((CONTENT_TYPE) reader.GetInt16(8));

                    page.data.lessonTitle = reader.GetString(9);
                    page.data.chapterTitle = reader.GetString(10);
                    page.data.questionTitle = reader.GetString(11);
                    page.data.questionTitleEn = reader.GetString(12);
                    page.data.question = reader.GetString(13);
                    page.data.questionEn = reader.GetString(14);
                    page.data.answer = reader.GetString(15);
                    page.data.answerEn = reader.GetString(16);
                }
            }

            // Exercise configuration is resolved only for vocabulary courses, trying the page,
            // course and course-default levels in that order.
            if (lc.Type == COURSE_TYPE.VOCABULARY)
            {
                page.configuration = getPageConfiguration(courseId, pageNum);
            }

            if (mode == "mixed-repetitions")
            {
                // The background comes from the depth-1 ancestor whose range encloses this node's
                // LT/RT.
                page.background = getPageBackgroundPath(lc, page.position.lt, page.position.rt);
            }

            // SMXML and JSON pages list each stored file as a media path. HTML5 pages instead
            // point data.source at the page's HTML5 index. Other content types get neither.
            CONTENT_TYPE type = ItemContentType.FromString(page.contentType);
            switch (type)
            {
                case CONTENT_TYPE.SMXML:
                case CONTENT_TYPE.JSON:
                {
                    var files = ctrl.Course.LearnedCourses.Storage.GetFileList(courseId, pageNum);
                    foreach (var filename in files)
                    {
                        page.files.Add(CourseFilesPathHelper.GetMediaPath(courseId, filename));
                    }
                    break;
                }
                case CONTENT_TYPE.HTML5:
                {
                    page.data.source = CourseFilesPathHelper.GetMediaHtml5IndexPath(courseId, pageNum);
                    break;
                }
            }

            return page;
        }

        /// <summary>
        /// Lists enabled pages whose nodes lie strictly inside the lt..rt range of the learned
        /// course's tree, along with the user's state for today. For example, lt=10 and rt=20
        /// selects nodes with LT above 10 and RT below 20, which leaves out the node at 10..20
        /// itself. Returns null when the course is not learned.
        /// </summary>
        public virtual List<JCoursePage> GetApiUsersLearnedCoursesPages(int userId, int courseId, int lt, int rt)
        {
            var lc = ctrl.Course.LearnedCourses.LcCollection.Get(courseId);
            if (lc == null)
                return null;

            var pages = new List<JCoursePage>();

            // Today as a day count, used both in the query and to compare against the LearnedPages
            // date.
            int intToday = DateInDays.Today;

            var provider = Database.GetProvider();
            // Each LEFT JOIN yields a 0/1 flag: an undone drill dated today, a due repetition that
            // is not dismissed (NextRepetition on or before today), and any dismissed repetition.
            // IntroducedDate is 0 when the user has no LearnedPages row. Ordering by IsDrill puts
            // non-drill pages first, then today's drills by Counter, with LT as the last
            // tie-breaker.
            provider.PrepareQuery(
                "SELECT " +
                "  P.Number, TN.LT, TN.RT, TN.Depth, " +
                "  IFNULL(D.PageNumber > 0, 0) AS IsDrill, " +
                "  IFNULL(R.PageNumber > 0, 0) AS IsRepetition, " +
                "  IFNULL(R2.Dismissed, 0) AS IsDismissed, " +
                "  IFNULL(LP.Date, 0) AS IntroducedDate" +
                " FROM TreeNodes TN, Pages P " +
                "  LEFT JOIN LearnedPages LP ON (LP.CourseId = P.CourseId  AND LP.PageNumber = P.Number AND LP.UserId = $UserId) " +
                "  LEFT JOIN Drills D ON (D.UserId = $UserId AND D.CourseId = P.CourseId AND D.PageNumber = P.Number AND NOT D.Done AND D.Date = $Today) " +
                "  LEFT JOIN Repetitions R ON (R.UserId = $UserId AND R.CourseId = P.CourseId AND R.PageNumber = P.Number AND R.NextRepetition <= $Today AND NOT R.Dismissed) " +
                "  LEFT JOIN Repetitions R2 ON (R2.UserId = $UserId AND R2.CourseId = P.CourseId AND R2.PageNumber = P.Number AND R2.Dismissed)" +
                " WHERE P.CourseId = $CourseId" +
                "   AND TN.CourseId = P.CourseId" +
                "   AND TN.PageNumber = P.Number" +
                "   AND TN.TreeNumber = $TreeNumber" +
                "   AND TN.LT > $LT" +
                "   AND TN.RT < $RT" +
                "   AND NOT P.Disabled" +
                " ORDER BY IsDrill, D.Counter, TN.LT");
            provider.AddParam("UserId", userId, DbType.Int32);
            provider.AddParam("CourseId", courseId, DbType.Int32);
            provider.AddParam("TreeNumber", lc.TreeNumber, DbType.Int32);
            provider.AddParam("LT", lt, DbType.Int32);
            provider.AddParam("RT", rt, DbType.Int32);
            provider.AddParam("Today", intToday, DbType.Int32);

            using (IDataReader reader = provider.ExecuteReader())
            {
                while (reader.Read())
                {
                    var page = new JCoursePage();

                    page.courseId = courseId;
                    page.number = reader.GetInt32(0);
                    page.lt = reader.GetInt32(1);
                    page.rt = reader.GetInt32(2);
                    page.depth = reader.GetInt32(3);

                    page.drill = reader.GetBoolean(4);
                    page.repetition = reader.GetBoolean(5);
                    page.dismissed = reader.GetBoolean(6);

                    // A date of 0 means never introduced, and a date equal to today's day count
                    // marks a page introduced today.
                    int introducedDate = reader.GetInt32(7);
                    page.introduced = introducedDate > 0;
                    page.introducedToday = introducedDate == intToday;
                    
                    // Mode precedence: an unintroduced page is new material. An introduced page is
                    // a repetition if one is due, else a drill if one is pending today, else NONE.
                    // A page that is both due and drilled reports REPETITONS.
                    if (page.introduced)
                    {
                        if (page.repetition)
                        {
                            page.mode = Learn.LearnMode.ToString(Learn.LEARN_MODE.REPETITONS);
                        }
                        else if (page.drill)
                        {
                            page.mode = Learn.LearnMode.ToString(Learn.LEARN_MODE.DRILLS);
                        }
                        else
                        {
                            page.mode = Learn.LearnMode.ToString(Learn.LEARN_MODE.NONE);
                        }
                    }
                    else
                    {
                        page.mode = Learn.LearnMode.ToString(Learn.LEARN_MODE.NEW_MATERIAL);
                    }

                    pages.Add(page);
                }
            }
            provider.Close();

            return pages;
        }

        /// <summary>
        /// Picks the next page to study and returns it through GetApiUsersCoursesPagesPage with an
        /// empty mode, so no background is added. Returns null when the course is not learned or
        /// all three searches give 0. Each search treats 0 as nothing found, and a later search
        /// runs only in that case.
        /// </summary>
        public virtual JPageXml GetApiUsersCoursesPagesNext(int userId, int courseId, int fromLT)
        {
            var lc = ctrl.Course.LearnedCourses.LcCollection.Get(courseId);
            if (lc == null)
                return null;

            int nextPageNum = 0;

            var provider = Database.GetProvider();
            // first look for next new page, next to the current one (positioned after it or not)
            if (fromLT > 0)
            {
                // Candidates are enabled pages at depth above 1 that the user has no LearnedPages
                // row for; the lowest LT at or after fromLT wins. Because the test is >=, the node
                // at fromLT itself is returned if it is still unlearned.
                provider.PrepareQuery(
                    "SELECT P.Number FROM LearnedCourses LC " +
                    "  LEFT JOIN TreeNodes TN ON TN.CourseId = LC.CourseId AND TN.TreeNumber = LC.TreeNumber AND TN.LT >= $FromLT " +
                    "  LEFT JOIN Pages P ON P.CourseId = TN.CourseId AND P.Number = TN.PageNumber " +
                    "  LEFT JOIN LearnedPages LP ON LP.UserId = LC.UserId and LP.CourseId = P.CourseId AND LP.PageNumber = P.Number	  " +
                    "WHERE LC.UserId = $UserId " +
                    "   AND LC.CourseId = $CourseId " +
                    "   AND NOT P.Disabled " +
                    "   AND LP.UserId IS NULL " +
                    "   AND TN.Depth > 1 " +
                    "ORDER BY TN.LT " +
                    "LIMIT 1");
                provider.AddParam("UserId", userId, DbType.Int32);
                provider.AddParam("CourseId", courseId, DbType.Int32);
                provider.AddParam("FromLT", fromLT, DbType.Int32);

                nextPageNum = provider.ExecuteInt();
            }

            // search for next new page without bound to the current LT
            if (nextPageNum == 0)
            {
                // Starts from the node of LastPageNum stored on the LearnedCourses row and takes
                // the first unlearned, enabled node at depth above 1 with LT at or after it. This
                // runs when fromLT is 0 or when nothing followed it.
                provider.PrepareQuery(
                    "SELECT P.Number FROM LearnedCourses LC " +
                    "  LEFT JOIN TreeNodes TN ON TN.CourseId = LC.CourseId AND TN.TreeNumber = LC.TreeNumber AND TN.PageNumber = LC.LastPageNum " +
                    "  LEFT JOIN TreeNodes TN2 ON TN2.CourseId = TN.CourseId AND TN2.TreeNumber = TN.TreeNumber AND TN2.LT >= TN.LT " +
                    "  LEFT JOIN Pages P ON P.CourseId = TN2.CourseId AND P.Number = TN2.PageNumber " +
                    "  LEFT JOIN LearnedPages LP ON LP.UserId = LC.UserId AND LP.CourseId = P.CourseId AND LP.PageNumber = P.number " +
                    "WHERE LC.UserId = $UserId " +
                    "   AND LC.CourseId = $CourseId " +
                    "   AND NOT P.Disabled " +
                    "   AND LP.UserId IS NULL " +
                    "   AND TN2.Depth > 1 " +
                    "ORDER BY TN2.LT " +
                    "LIMIT 1");
                provider.AddParam("UserId", userId, DbType.Int32);
                provider.AddParam("CourseId", courseId, DbType.Int32);

                nextPageNum = provider.ExecuteInt();
            }

            // if no new page fits, look for the next drill
            if (nextPageNum == 0)
            {
                // Drill fallback: an undone drill dated today on an enabled page whose
                // LearnedPages date equals the drill date, taking the lowest Counter first and
                // then the lowest tree position.
                provider.PrepareQuery(
                    "SELECT D.PageNumber FROM Drills D, Pages P " +
                    "  LEFT JOIN TreeNodes TN ON TN.CourseId = D.CourseId AND TN.TreeNumber = $TreeNumber AND TN.PageNumber = D.PageNumber AND TN.Depth > 1 " +
                    "  LEFT JOIN LearnedPages LP ON LP.UserId = D.UserId AND LP.CourseId = D.CourseId AND LP.PageNumber = D.PageNumber" +
                    " WHERE D.CourseId = P.CourseId" +
                    "   AND D.PageNumber = P.Number" +
                    "   AND NOT P.Disabled" +
                    "   AND D.UserId = $UserId" +
                    "   AND D.CourseId = $CourseId" +
                    "   AND NOT D.Done" +
                    "   AND D.Date = $Today" +
                    "   AND LP.Date = D.Date " +
                    "ORDER BY D.Counter, TN.LT" +
                    " LIMIT 1");
                provider.AddParam("UserId", userId, DbType.Int32);
                provider.AddParam("CourseId", courseId, DbType.Int32);
                provider.AddParam("TreeNumber", lc.TreeNumber, DbType.Int32);
                provider.AddParam("Today", DateInDays.Today, DbType.Int32);

                nextPageNum = provider.ExecuteInt();
            }

            return nextPageNum > 0 ? GetApiUsersCoursesPagesPage(userId, courseId, nextPageNum, string.Empty) : null;
        }

        /// <summary>
        /// Each note endpoint passes its arguments unchanged to notesCtrl and returns its result.
        /// </summary>
        public JPageNote GetApiUsersCoursesPagesNote(int userId, int courseId, int pageNum)
        {
            return notesCtrl.GetApiUsersCoursesPagesNote(userId, courseId, pageNum);
        }

        public JPageNewNoteRes PostApiUsersCoursesPagesNote(int userId, int courseId, int pageNum,
            JPageNewNoteReq noteReq, bool newMedia)
        {
            return notesCtrl.PostApiUsersCoursesPagesNote(userId, courseId, pageNum, noteReq, newMedia);
        }

        public JPageNewNoteRes PutApiUsersCoursesPagesNote(int userId, int courseId, int pageNum, JPageNewNoteReq noteReq,
            bool newMedia)
        {
            return notesCtrl.PutApiUsersCoursesPagesNote(userId, courseId, pageNum, noteReq, newMedia);
        }

        public bool DeleteApiUsersCoursesPagesNote(int userId, int courseId, int pageNum)
        {
            return notesCtrl.DeleteApiUsersCoursesPagesNote(userId, courseId, pageNum);
        }

        public bool DeleteApiUsersCoursesPagesNoteMedia(int userId, int courseId, int pageNum, int mediaNumber)
        {
            return notesCtrl.DeleteApiUsersCoursesPagesNoteMedia(userId, courseId, pageNum, mediaNumber);
        }

        public bool PutApiUsersCoursesPagesNoteMedia(int userId, int courseId, int pageNum, int number, string fileName,
            byte[] bytes)
        {
            return notesCtrl.PutApiUsersCoursesPagesNoteMedia(userId, courseId, pageNum, number, fileName, bytes);
        }

        /// <summary>
        /// Restores a dismissed repetition for the page and returns whether it is now active.
        /// Non-positive ids return false without touching the database. When no repetition row
        /// loads, nothing is saved and the result comes from the new entity's Dismissed value.
        /// </summary>
        public bool PutApiUsersLearnedCoursesPage(int userId, int courseId, int pageNumber)
        {
            if (userId <= 0 || courseId <= 0 || pageNumber <= 0)
                return false;

            var repetition = new EntityRepetition();
            if (repetition.Load(userId, courseId, pageNumber))
            {
                if (repetition.Dismissed)
                {
                    repetition.Dismissed = false;
                    repetition.Modified = DateTime.Now;
                    repetition.Update();
                }
            }

            return !repetition.Dismissed;
        }

        /// <summary>
        /// Stores an exercise configuration at a scope chosen by the flags. The page alone is used
        /// when pageNumber is positive and both flags are false; the whole course when allExercises
        /// is set, which wins if both flags are set; the course for pages without their own setting
        /// when nonSetExercises is set. With pageNumber 0 and both flags false, nothing is written.
        /// Null or empty config, or non-positive user or course id, returns at once.
        /// </summary>
        public void PutApiUsersLearnedCoursesPagesConfiguration(int userId, int courseId, int pageNumber,
            bool allExercises, bool nonSetExercises, string config)
        {
            if (userId <= 0 || courseId <= 0 || string.IsNullOrEmpty(config))
                return;

            IDatabaseProvider provider = Database.GetProvider();
            try
            {
                // All writes happen between BeginTransaction and CommitTransaction. Any exception
                // rolls back and is rethrown, and the provider is closed in every case.
                provider.BeginTransaction();

                /* configure for current page */
                if (pageNumber > 0 && !allExercises && !nonSetExercises)
                {
                    var pageConfiguration = new EntityLearnedPageConfiguration();
                    // Load reports whether a row exists, which chooses Update or Insert below. The
                    // key fields are set either way so that a new row gets them.
                    bool exists = pageConfiguration.Load(userId, courseId, pageNumber);

                    pageConfiguration.UserId = userId;
                    pageConfiguration.CourseId = courseId;
                    pageConfiguration.PageNumber = pageNumber;
                    pageConfiguration.ExerciseConfiguration = config;
                    pageConfiguration.Modified = DateTime.Now;

                    if (exists)
                        pageConfiguration.Update();
                    else
                        pageConfiguration.Insert();
                }
                /* configure for all exercises */
                else if (allExercises)
                {
                    var courseConfiguration = new EntityLearnedCourseConfiguration();
                    bool exists = courseConfiguration.Load(userId, courseId);

                    courseConfiguration.UserId = userId;
                    courseConfiguration.CourseId = courseId;
                    // An existing course row keeps its daily limits, while a new one starts at 30
                    // pages and 0 repetitions per day. The nonSetExercises branch uses the same
                    // defaults.
                    courseConfiguration.PagesPerDay = exists ? courseConfiguration.PagesPerDay : 30;
                    courseConfiguration.RepetitionsPerDay = exists ? courseConfiguration.RepetitionsPerDay : 0;
                    courseConfiguration.ExercisesConfiguration = config;
                    courseConfiguration.Modified = DateTime.Now;

                    if (exists)
                        courseConfiguration.Update();
                    else
                        courseConfiguration.Insert();

                    /* remove any overiding course exercises */
                    provider.ExecuteNonQuery(
                        string.Format(
                            "UPDATE LearnedPagesConfiguration SET Removed = 1 WHERE UserId = {0} AND CourseId = {1}",
                            userId, courseId));
                }
                /* configure for non-set exercises */
                else if (nonSetExercises)
                {
                    var courseConfiguration = new EntityLearnedCourseConfiguration();
                    bool exists = courseConfiguration.Load(userId, courseId);

                    courseConfiguration.UserId = userId;
                    courseConfiguration.CourseId = courseId;
                    courseConfiguration.PagesPerDay = exists ? courseConfiguration.PagesPerDay : 30;
                    courseConfiguration.RepetitionsPerDay = exists ? courseConfiguration.RepetitionsPerDay : 0;
                    courseConfiguration.ExercisesConfiguration = config;
                    courseConfiguration.Modified = DateTime.Now;

                    if (exists)
                        courseConfiguration.Update();
                    else
                        courseConfiguration.Insert();

                    /* remove any overiding page exercises */
                    var pageConfiguration = new EntityLearnedPageConfiguration();
                    // Only the current page's own setting is marked removed. Other pages keep
                    // theirs, and a row that is already removed is left alone.
                    if (pageConfiguration.Load(userId, courseId, pageNumber))
                    {
                        if (!pageConfiguration.Removed)
                        {
                            pageConfiguration.Removed = true;
                            pageConfiguration.Modified = DateTime.Now;
                            pageConfiguration.Update();
                        }
                    }
                }

                provider.CommitTransaction();
            }
            catch
            {
                provider.RollbackTransaction();
                throw;
            }
            finally
            {
                provider.Close();
            }
        }

        /// <summary>
        /// Dismisses the page for the user and returns whether a dismissed repetition now exists.
        /// An existing repetition is simply flagged. Without one, only EXERCISE_REPEATIBLE pages
        /// are handled: they are assessed as new material with grade KNOW and Dismiss set. Other
        /// pages leave the new entity unchanged.
        /// </summary>
        public bool DeleteApiUsersLearnedCoursesPage(int userId, int courseId, int pageNumber)
        {
            if (userId <= 0 || courseId <= 0 || pageNumber <= 0)
                return false;

            /* view drill as repetition */
            var repetition = new EntityRepetition();
            if (repetition.Load(userId, courseId, pageNumber))
            {
                if (!repetition.Dismissed)
                {
                    repetition.Dismissed = true;
                    repetition.Modified = DateTime.Now;
                    repetition.Update();
                }
            }
            /* dismiss never learned material */
            else
            {
                var page = new EntityPage();
                if (page.Load(courseId, pageNumber))
                {
                    if (page.Type == ITEM_TYPE.EXERCISE_REPEATIBLE)
                    {
                        var context = new Learn.AssessContext();
                        context.Mode = Learn.LEARN_MODE.NEW_MATERIAL;
                        context.UserId = userId;
                        context.CourseId = courseId;
                        context.PageNum = pageNumber;
                        context.Grade = Learn.ASSESS_GRADE.KNOW;
                        context.DontMark = false;
                        context.Dismiss = true;
                        context.Time = 0;
                        context.TimeToCheck = 0;
                        context.TimeToGrade = 0;

                        // The assessment result goes to statistics and then to repetition history.
                        // The repetition is then loaded again, so the return value reflects the
                        // row as it stands after the assessment.
                        var assess = ctrl.Course.LearnedCourses.Learn.Assess.Assess(context);

                        ctrl.Course.LearnedCourses.Learn.Statistics.Add(assess);
                        ctrl.Course.LearnedCourses.Learn.Repetitions.History.Add(assess);

                        repetition.Load(userId, courseId, pageNumber);
                    }
                }
            }

            return repetition.Dismissed;
        }

        /// <summary>
        /// Returns entities only for listed files that also load from the course file table. Names
        /// with no matching row are skipped, and an empty listing yields an empty list.
        /// </summary>
        protected List<EntityCourseFile> getPageFiles(int courseId, int pageNum)
        {
            var files = new List<EntityCourseFile>();

            var filelist = ctrl.Course.LearnedCourses.Storage.GetFileList(courseId, pageNum);
            foreach (var filename in filelist)
            {
                var file = new EntityCourseFile();
                if (file.Load(courseId, filename))
                {
                    files.Add(file);
                }
            }

            return files;
        }

        /// <summary>
        /// Resolves the exercise configuration for the current userId field by precedence: a
        /// non-removed, non-empty page row, then a non-empty course row, then the learned course's
        /// default. The result's pageNumber is the page's number only in the first case and 0
        /// otherwise. Returns null for a non-positive courseId or when no level has a value.
        /// </summary>
        protected JPageConfiguration getPageConfiguration(int courseId, int pageNum)
        {
            if (courseId <= 0)
                return null;

            var config = new JPageConfiguration();
            config.userId = userId;
            config.courseId = courseId;

            /* get page-specific configuration */
            var pageConfig = new EntityLearnedPageConfiguration();
            if (pageConfig.Load(userId, courseId, pageNum) &&
                !pageConfig.Removed && pageConfig.ExerciseConfiguration != string.Empty)
            {
                config.pageNumber = pageConfig.PageNumber;
                config.configuration = pageConfig.ExerciseConfiguration;
                return config;
            }

            /* get course-specific configuration */
            var courseConfig = new EntityLearnedCourseConfiguration();
            if (courseConfig.Load(userId, courseId) && courseConfig.ExercisesConfiguration != string.Empty)
            {
                config.pageNumber = 0;
                config.configuration = courseConfig.ExercisesConfiguration;
                return config;
            }

            /* get course-default configuration */
            LearnedCourse lc = ctrl.Course.LearnedCourses.LcCollection.Get(courseId);
            if (lc != null && lc.CourseDefaultExerciseConfiguration != string.Empty)
            {
                config.pageNumber = 0;
                config.configuration = lc.CourseDefaultExerciseConfiguration;
                return config;
            }

            return null;
        }

        /// <summary>
        /// In mixed-repetitions mode returns the topmost parent's background
        /// </summary>
        protected string getPageBackgroundPath(LearnedCourse lc, int lt, int rt)
        {
            // A missing course or non-positive bounds give an empty path without running a query.
            if (lc == null || lt <= 0 || rt <= 0)
                return string.Empty;

            IDatabaseProvider provider = Database.GetProvider();
            // Finds the depth-1 node whose range encloses lt..rt. For example, a page at LT 14, RT
            // 15 under a top node at LT 2, RT 40 yields that top node's page number.
            provider.PrepareQuery("SELECT PageNumber FROM TreeNodes " +
                                  "WHERE CourseId = $CourseId " +
                                  "  AND TreeNumber = $TreeNumber " +
                                  "  AND LT <= $LT " +
                                  "  AND RT >= $RT " +
                                  "  AND Depth = 1 LIMIT 1");
            provider.AddParam("CourseId", lc.CourseId, DbType.Int32);
            provider.AddParam("TreeNumber", lc.TreeNumber, DbType.Int16);
            provider.AddParam("LT", lt, DbType.Int32);
            provider.AddParam("RT", rt, DbType.Int32);

            int parentNum = provider.ExecuteInt();

            return CourseFilesPathHelper.GetMediaMiscBackgroundPath(lc.CourseId, parentNum);
        }
        #endregion
    }
}
