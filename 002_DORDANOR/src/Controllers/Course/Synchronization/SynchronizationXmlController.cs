/*
 * Builds XML fragments from local course data for synchronization. Each Generate method reads one
 * table, or the in-memory learned course for the course tag, for the given course and often the
 * current user. All methods except the repetition history keep only rows whose Modified is
 * strictly later than from, and each row becomes a tag whose Modified is shifted by offset before
 * ToXml. List methods put one tag per line; single-row methods return the first match. An empty
 * string means nothing matched.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Xml.Serialization;

using DORDANOR.data.course;
using DORDANOR.data.course.items;
using DORDANOR.Utils.Converters;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Core;

namespace DORDANOR.Controllers.Course.Synchronization {
    /// <summary>
    /// Контроллер преобразовывающий данные с клиента в xml.
    /// </summary>
    public class SynchronizationXmlController : Controller,
        ISynchronizationXmlController
    {
        #region Implementation of Controller

        public SynchronizationXmlController(MainController ctrl)
            : base(ctrl)
        { }

        public override void SwitchUser(int userId) {
            // The stored userId is what every $UserId parameter below binds, so it has to be set
            // for the right user before the user-scoped methods run.
            this.userId = userId;
        }

        #endregion


        /// <summary>
        /// Returns at most one tag, because only the first row is read. An empty string means the
        /// course row was not modified after from.
        /// </summary>
        public string GenerateLearnedCourseTag(int courseId, DateTime from, TimeSpan offset) {
            IDatabaseProvider dbProvider = Database.GetProvider();
            dbProvider.PrepareQuery(
                @"SELECT LENGTH(OptRec), OptRec, OptRecRev, TreeNumber, LastPageNum, SelectedUnitNum, Modified
                    FROM LearnedCourses
                   WHERE UserId = $UserId
                     AND CourseId = $CourseId
                     AND Modified > $Modified");
            dbProvider.AddParam("UserId", userId, DbType.Int32);
            dbProvider.AddParam("CourseId", courseId, DbType.Int32);
            dbProvider.AddParam("Modified", from, DbType.DateTime);

            using (IDataReader reader = dbProvider.ExecuteReader()) {
                if (reader.Read()) {
                    XmlTagLearnedCourse tag = new XmlTagLearnedCourse();

                    // Считать OptimizationRecord из бд    
                    byte[] optBytes = new byte[reader.GetInt32(0)];
                    // The blob is copied in one GetBytes call into a buffer sized by
                    // LENGTH(OptRec) from column 0, so the whole stored value is taken. For
                    // example, a LENGTH of 5000 allocates 5000 bytes and copies all of them
                    // starting at offset 0.
                    reader.GetBytes(1, 0, optBytes, 0, optBytes.Length);
                    tag.OptRec = OptimizationRecord.FromBytes(optBytes);

                    tag.Revision = reader.GetInt64(2);
                    tag.TreeNumber = reader.GetInt16(3);
                    tag.LastPageNum = reader.GetInt32(4);
                    tag.SelectedUnitNum = reader.GetInt32(5);
                    // The offset only changes the time written to the XML. The query compares the
                    // unshifted stored Modified with from, and the same holds in every method
                    // below.
                    tag.Modified = reader.GetDateTime(6).Add(offset);

                    return tag.ToXml();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Produces one line per page row changed after from. A single tag object is reused for
        /// every row.
        /// </summary>
        public string GenerateLearnedPageTags(int courseId, DateTime from, TimeSpan offset) {
            StringBuilder sbTags = new StringBuilder();

            IDatabaseProvider dbProvider = Database.GetProvider();
            dbProvider.PrepareQuery(
                @"SELECT PageNumber, Date, Modified
                    FROM LearnedPages
                   WHERE UserId = $UserId
                     AND CourseId = $CourseId
                     AND Modified > $Modified");
            dbProvider.AddParam("UserId", userId, DbType.Int32);
            dbProvider.AddParam("CourseId", courseId, DbType.Int32);
            dbProvider.AddParam("Modified", from, DbType.DateTime);

            XmlTagLearnedPage tag = new XmlTagLearnedPage();
            using (IDataReader reader = dbProvider.ExecuteReader()) {
                while (reader.Read()) {
                    // Clearing the reused tag first keeps each row's XML independent of the row
                    // before it; the same pattern recurs in the methods below.
                    tag.Clear();

                    tag.PageNumber = reader.GetInt32(0);
                    tag.Date = reader.GetInt32(1);
                    tag.Modified = reader.GetDateTime(2).Add(offset);

                    sbTags.AppendLine(tag.ToXml());
                }
            }

            return sbTags.ToString();
        }

        /// <summary>
        /// Reads every changed repetition row for this user and course, copies its scheduling
        /// fields into the reused tag, and derives LastGrade from the Grades column.
        /// </summary>
        public string GenerateRepetitionTags(int courseId, DateTime from, TimeSpan offset) {
            StringBuilder sbTags = new StringBuilder();

            IDatabaseProvider dbProvider = Database.GetProvider();
            dbProvider.PrepareQuery(
                @"SELECT PageNumber, Modified, LastRepetition, Interval, Dismissed,
                       AFactor, UFactor, FirstGrade, EstimatedFI, ExpectedFI, NormalizedGrade,
                       RepetitionsCategory, Lapses, Repetitions, IntervalHistory, Grades
                  FROM Repetitions
                   WHERE UserId = $UserId
                     AND CourseId = $CourseId
                     AND Modified > $Modified");
            dbProvider.AddParam("UserId", userId, DbType.Int32);
            dbProvider.AddParam("CourseId", courseId, DbType.Int32);
            dbProvider.AddParam("Modified", from, DbType.DateTime);

            XmlTagRepetition tag = new XmlTagRepetition();
            using (IDataReader reader = dbProvider.ExecuteReader()) {
                while (reader.Read()) {
                    tag.Clear();

                    tag.PageNumber = reader.GetInt32(0);
                    tag.Modified = reader.GetDateTime(1).Add(offset);
                    tag.LastRepetition = reader.GetInt32(2);
                    tag.Interval = reader.GetInt32(3);
                    tag.Dismissed = reader.GetBoolean(4);
                    tag.AFactor = reader.GetFloat(5);
                    tag.UFactor = reader.GetFloat(6);
                    tag.FirstGrade = reader.GetInt16(7);
                    tag.EstimatedFI = reader.GetFloat(8);
                    tag.ExpectedFI = reader.GetFloat(9);
                    tag.NormalizedGrade = reader.GetFloat(10);
                    tag.RepetitionCategory = reader.GetInt16(11);
                    tag.Lapses = reader.GetInt16(12);
                    tag.Repetitions = reader.GetInt16(13);

                    // IntervalHistory is passed on exactly as stored, without parsing.
                    tag.IntervalHistory = reader.GetString(14);
                    int grades = reader.GetInt32(15);
                    // When Grades exceeds FirstGrade, bits 4–7 of Grades give the last grade;
                    // otherwise the first grade is reused. Example: Grades 0x35 (53) with
                    // FirstGrade 5 gives 53 > 5, so (0x35 & 0xF0) >> 4 = 3. Grades 4 with
                    // FirstGrade 4 gives 4.
                    tag.LastGrade = (grades > tag.FirstGrade) ? (short) ((grades & 0xF0)>>4) : tag.FirstGrade;

                    sbTags.AppendLine(tag.ToXml());
                }
            }

            return sbTags.ToString();
        }

        /// <summary>
        /// Follows the same per-row pattern as learned pages and adds Counter and Done for each
        /// drill.
        /// </summary>
        public string GenerateDrillTags(int courseId, DateTime from, TimeSpan offset) {
            StringBuilder sbTags = new StringBuilder();

            IDatabaseProvider dbProvider = Database.GetProvider();
            dbProvider.PrepareQuery(
                @"SELECT PageNumber, Date, Counter, Done, Modified
                    FROM Drills
                   WHERE UserId = $UserId
                     AND CourseId = $CourseId
                     AND Modified > $Modified");
            dbProvider.AddParam("UserId", userId, DbType.Int32);
            dbProvider.AddParam("CourseId", courseId, DbType.Int32);
            dbProvider.AddParam("Modified", from, DbType.DateTime);

            XmlTagDrill tag = new XmlTagDrill();
            using (IDataReader reader = dbProvider.ExecuteReader()) {
                while (reader.Read()) {
                    tag.Clear();

                    tag.PageNumber = reader.GetInt32(0);
                    tag.Date = reader.GetInt32(1);
                    tag.Counter = reader.GetInt32(2);
                    tag.Done = reader.GetBoolean(3);
                    tag.Modified = reader.GetDateTime(4).Add(offset);

                    sbTags.AppendLine(tag.ToXml());
                }
            }

            return sbTags.ToString();
        }

        /// <summary>
        /// Rows are filtered by course only, with no user filter, and only rows flagged Added or
        /// Removed after from are sent. This is the same condition the SynchronizationFiles check
        /// in IsSynchronizationRequired applies.
        /// </summary>
        public string GenerateSynchronizationFileTags(int courseId, DateTime from, TimeSpan offset) {
            StringBuilder sbTags = new StringBuilder();

            IDatabaseProvider dbProvider = Database.GetProvider();
            dbProvider.PrepareQuery(
                @"SELECT Url, Type, PageNumber, MediaId, Hash, Length, Removed, Modified
                    FROM SynchronizationFiles
                   WHERE CourseId = $CourseId
                   AND Modified > $Modified
                   AND (Added OR Removed)");
            dbProvider.AddParam("CourseId", courseId, DbType.Int32);
            dbProvider.AddParam("Modified", from, DbType.DateTime);

            XmlTagSynchronizationFile tag = new XmlTagSynchronizationFile();
            using (IDataReader reader = dbProvider.ExecuteReader()) {
                while (reader.Read()) {
                    tag.Clear();

                    tag.Url = reader.GetString(0);
                    // The stored Int16 is cast straight to COURSE_FILE_TYPE; a number with no
                    // named member passes through as that number.
                    tag.Type = (COURSE_FILE_TYPE) reader.GetInt16(1);
                    tag.PageNumber = reader.GetInt32(2);
                    tag.MediaId = reader.GetString(3);
                    tag.Hash = reader.GetString(4);
                    tag.Length = reader.GetInt64(5);
                    tag.Removed = reader.GetBoolean(6);
                    // Extension is derived from the Url rather than stored. For example,
                    // 'audio/x1.mp3' gives '.mp3', which is trimmed to 'mp3'. A Url without an
                    // extension gives an empty string.
                    tag.Extension = Path.GetExtension(tag.Url).TrimStart('.');
                    tag.Modified = reader.GetDateTime(7).Add(offset);

                    sbTags.AppendLine(tag.ToXml());
                }
            }

            return sbTags.ToString();
        }

        /// <summary>
        /// Removed notes are emitted as well, with Removed set, so deletions are sent as tags
        /// instead of being left out.
        /// </summary>
        public string GenerateNoteTags(int courseId, DateTime from, TimeSpan offset) {
            StringBuilder sbTags = new StringBuilder();

            IDatabaseProvider dbProvider = Database.GetProvider();
            dbProvider.PrepareQuery(
                @"SELECT PageNumber, Content, Removed, Modified
                    FROM Notes
                   WHERE UserId = $UserId
                     AND CourseId = $CourseId
                     AND Modified > $Modified");
            dbProvider.AddParam("UserId", userId, DbType.Int32);
            dbProvider.AddParam("CourseId", courseId, DbType.Int32);
            dbProvider.AddParam("Modified", from, DbType.DateTime);

            XmlTagNote tag = new XmlTagNote();
            using (IDataReader reader = dbProvider.ExecuteReader()) {
                while (reader.Read()) {
                    tag.Clear();

                    tag.PageNumber = reader.GetInt32(0);
                    tag.Content = reader.GetString(1);
                    tag.Removed = reader.GetBoolean(2);
                    tag.Modified = reader.GetDateTime(3).Add(offset);

                    sbTags.AppendLine(tag.ToXml());
                }
            }

            return sbTags.ToString();
        }

        /// <summary>
        /// Works as the single-row counterpart of the list methods, in the same way as
        /// GenerateLearnedCourseTag: it returns the first matching configuration row as XML, or an
        /// empty string.
        /// </summary>
        public string GenerateLearnedCourseConfigurationTags(int courseId, DateTime from, TimeSpan offset) {
            IDatabaseProvider dbProvider = Database.GetProvider();
            dbProvider.PrepareQuery(
                @"SELECT RepetitionsPerDay, PagesPerDay, ExercisesConfiguration, Modified
                    FROM LearnedCoursesConfiguration
                   WHERE UserId = $UserId
                     AND CourseId = $CourseId
                     AND Modified > $Modified");
            dbProvider.AddParam("UserId", userId, DbType.Int32);
            dbProvider.AddParam("CourseId", courseId, DbType.Int32);
            dbProvider.AddParam("Modified", from, DbType.DateTime);

            using (IDataReader reader = dbProvider.ExecuteReader()) {
                if (reader.Read()) {
                    XmlTagLearnedCourseConfiguration tag = new XmlTagLearnedCourseConfiguration {
                        RepetitionsPerDay = reader.GetInt32(0),
                        PagesPerDay = reader.GetInt32(1),
                        ExercisesConfiguration = reader.GetString(2),
                        Modified = reader.GetDateTime(3).Add(offset)
                    };

                    return tag.ToXml();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Every matching row is turned into a tag, one XML line per changed page
        /// configuration.
        /// </summary>
        public string GenerateLearnedPageConfigurationTags(int courseId, DateTime from, TimeSpan offset) {
            // Unlike the reused-tag methods, this one builds a fresh tag for each row through an
            // object initializer, so no Clear call is needed.
            StringBuilder sbTags = new StringBuilder();
            IDatabaseProvider dbProvider = Database.GetProvider();
            dbProvider.PrepareQuery(
                @"SELECT PageNumber, ExerciseConfiguration, Removed, Modified
                    FROM LearnedPagesConfiguration
                   WHERE UserId = $UserId
                   AND CourseId = $CourseId
                   AND Modified > $Modified");
            dbProvider.AddParam("UserId", userId, DbType.Int32);
            dbProvider.AddParam("CourseId", courseId, DbType.Int32);
            dbProvider.AddParam("Modified", from, DbType.DateTime);

            using (IDataReader reader = dbProvider.ExecuteReader()) {
                while (reader.Read()) {
                    XmlTagLearnedPageConfiguration tag = new XmlTagLearnedPageConfiguration {
                        PageNumber = reader.GetInt32(0),
                        ExerciseConfiguration = reader.GetString(1),
                        Removed = reader.GetBoolean(2),
                        Modified = reader.GetDateTime(3).Add(offset)
                    };

                    sbTags.AppendLine(tag.ToXml());
                }
            }
            return sbTags.ToString();
        }

        /// <summary>
        /// courseId is not used here. Calendar days are filtered only by user and Modified, so
        /// every course gets the same days.
        /// </summary>
        public string GenerateCalendarDayTags(int courseId, DateTime from, TimeSpan offset) {
            StringBuilder sbTags = new StringBuilder();
            
            IDatabaseProvider dbProvider = Database.GetProvider();
            dbProvider.PrepareQuery(
                @"SELECT Day, Disabled, Modified
                    FROM CalendarDays
                   WHERE UserId = $UserId
                     AND Modified > $Modified");
            dbProvider.AddParam("UserId", userId, DbType.Int32);
            dbProvider.AddParam("Modified", from, DbType.DateTime);

            XmlTagCalendarDay tag = new XmlTagCalendarDay();
            using (IDataReader reader = dbProvider.ExecuteReader()) {
                while (reader.Read()) {
                    tag.Clear();

                    tag.Date = reader.GetInt32(0);
                    tag.Disabled = reader.GetBoolean(1);
                    tag.Modified = reader.GetDateTime(2).Add(offset);

                    sbTags.AppendLine(tag.ToXml());
                }
            }
            return sbTags.ToString();
        }

        /// <summary>
        /// Unlike the other methods, this one ignores from and offset: each call returns every
        /// history row for this user and course, with no Modified filter and no time shift. The
        /// inner join with Pages keeps only history rows whose PageNumber matches a page of the
        /// course, and it supplies that page's Type.
        /// </summary>
        public string GenerateRepetitionHistoryTags(int courseId, DateTime from, TimeSpan offset) {
            StringBuilder sbTags = new StringBuilder();

            IDatabaseProvider dbProvider = Database.GetProvider();
            dbProvider.PrepareQuery(
                @"SELECT P.Type, RH.PageNumber, RH.RepetitionDate, RH.RepetitionDay, 
                       RH.LastInterval, RH.UsedInterval, RH.NextInterval, RH.Grade, 
                       RH.TimeToCheck, RH.TimeToGrade, RH.FirstLearn, RH.AlgorithmVersion
                    FROM Pages P, RepetitionsHistory RH
                   WHERE P.CourseId = $CourseId
                   AND P.Number = RH.PageNumber
                   AND RH.UserId = $UserId
                   AND RH.CourseId = P.CourseId ");
            dbProvider.AddParam("UserId", userId, DbType.Int32);
            dbProvider.AddParam("CourseId", courseId, DbType.Int32);

            XmlTagRepetitionHistory tag = new XmlTagRepetitionHistory();
            using (IDataReader reader = dbProvider.ExecuteReader()) {
                while (reader.Read()) {

                    ITEM_TYPE type = (ITEM_TYPE) reader.GetInt16(0);

                    tag.Clear();

                    tag.PageNumber = reader.GetInt32(1);
                    tag.RepetitionDate = reader.GetString(2);
                    tag.RepetitionDay = reader.GetInt32(3);
                    tag.LastInterval = reader.GetInt32(4);
                    tag.UsedInterval = reader.GetInt32(5);
                    tag.NextInterval = reader.GetInt32(6);
                    tag.Grade = reader.GetInt16(7);
                    tag.TimeToCheck = reader.GetInt64(8);
                    tag.TimeToGrade = reader.GetInt64(9);
                    tag.FirstLearn = reader.GetBoolean(10);
                    tag.AlgorithmVersion = reader.GetInt16(11);

                    // The page type from Pages is passed to ToXml as a separate argument rather
                    // than being stored on the tag.
                    sbTags.AppendLine(tag.ToXml(type));
                }
            }
            return sbTags.ToString();
        }


        /// <summary>
        /// Builds the tag from the in-memory LearnedCourse instead of a query. The result is empty
        /// when the course is not found or when its CourseModified is not later than from; for
        /// example, from equal to CourseModified gives an empty string.
        /// </summary>
        public string GeneratePrivateCourseTag(int courseId, DateTime from, TimeSpan offset) {
            LearnedCourse lCourse = ctrl.Course.LearnedCourses.LcCollection.Get(courseId);
            if (lCourse == null)
                return string.Empty;

            if (lCourse.CourseModified <= from)
                return string.Empty;

            XmlTagCourse tag = new XmlTagCourse {
                Title = lCourse.Title,
                TitlePrefix = lCourse.TitlePrefix,
                TitleSubtitle = lCourse.TitleSubtitle,
                Author = lCourse.Author,
                RightsOwner = lCourse.RightsOwner,
                Translator = lCourse.Translator,
                Type = lCourse.Type,
                LanguageSource = lCourse.LangSource,
                LanguageTaught = lCourse.LangTaught,
                CreateDate = lCourse.CreateDate,
                Version = lCourse.Version,
                Description = lCourse.Description,
                DefaultExerciseConfig = lCourse.CourseDefaultExerciseConfiguration,
                Modified = lCourse.CourseModified.Add(offset)};

            return tag.ToXml();
        }

        /// <summary>
        /// Tree rows are course-level data and have no UserId filter. Each row gets a fresh tag
        /// rather than a cleared, shared one.
        /// </summary>
        public string GeneratePrivateTreeTags(int courseId, DateTime from, TimeSpan offset) {
            StringBuilder sbTags = new StringBuilder();
            IDatabaseProvider dbProvider = Database.GetProvider();
            dbProvider.PrepareQuery(
                @"SELECT Number, Guid, Type, Name, IsDefault, Modified
                    FROM Trees
                   WHERE CourseId = $CourseId
                   AND Modified > $Modified");
            dbProvider.AddParam("CourseId", courseId, DbType.Int32);
            dbProvider.AddParam("Modified", from, DbType.DateTime);

            using (IDataReader reader = dbProvider.ExecuteReader()) {
                while (reader.Read()) {
                    XmlTagTree tag = new XmlTagTree();
                    tag.Number = reader.GetInt16(0);
                    tag.Guid = reader.GetString(1);
                    tag.Type = (TOC_TYPE) reader.GetInt16(2);
                    tag.TocName = reader.GetString(3);
                    tag.IsDefault = reader.GetBoolean(4);
                    tag.Modified = reader.GetDateTime(5).Add(offset);

                    sbTags.AppendLine(tag.ToXml());
                }
            }
            return sbTags.ToString();
        }

        /// <summary>
        /// Numeric columns are cast to ITEM_TYPE, CONTENT_TYPE, ITEM_TAG and ITEM_LEVEL with no
        /// range check, so a stored number outside an enum passes through unchanged.
        /// </summary>
        public string GeneratePrivatePageTags(int courseId, DateTime from, TimeSpan offset) {
            StringBuilder sbTags = new StringBuilder();
            IDatabaseProvider dbProvider = Database.GetProvider();
            dbProvider.PrepareQuery(
                @"SELECT Number, Type, ContentType, Name, Tag, LockedBy, Level, Keywords, Disabled, Modified
                    FROM Pages
                   WHERE CourseId = $CourseId
                   AND Modified > $Modified");
            dbProvider.AddParam("CourseId", courseId, DbType.Int32);
            dbProvider.AddParam("Modified", from, DbType.DateTime);

            XmlTagPage tag = new XmlTagPage();
            using (IDataReader reader = dbProvider.ExecuteReader()) {
                while (reader.Read()) {
                    tag.Clear();

                    tag.Number = reader.GetInt32(0);
                    tag.Type = (ITEM_TYPE) reader.GetInt16(1);
                    tag.ContentType = (CONTENT_TYPE)reader.GetInt16(2);
                    tag.PageName = reader.GetString(3);
                    tag.Tag = (ITEM_TAG) reader.GetInt16(4);
                    tag.LockedBy = reader.GetInt32(5);
                    tag.Level = (ITEM_LEVEL) reader.GetInt16(6);
                    tag.Keywords = reader.GetString(7);
                    tag.Disabled = reader.GetBoolean(8);
                    tag.Modified = reader.GetDateTime(9).Add(offset);

                    sbTags.AppendLine(tag.ToXml());
                }
            }
            return sbTags.ToString();
        }

        /// <summary>
        /// Sends the full text fields of each changed page (titles, question and answer), filtered
        /// by course only.
        /// </summary>
        public string GeneratePrivatePageContentTags(int courseId, DateTime from, TimeSpan offset) {
            StringBuilder sbTags = new StringBuilder();
            IDatabaseProvider dbProvider = Database.GetProvider();
            dbProvider.PrepareQuery(
                @"SELECT PageNumber, LessonTitle, ChapterTitle, QuestionTitle, Question, Answer, Modified
                    FROM PagesContent
                   WHERE CourseId = $CourseId
                   AND Modified > $Modified");
            dbProvider.AddParam("CourseId", courseId, DbType.Int32);
            dbProvider.AddParam("Modified", from, DbType.DateTime);

            XmlTagPageContent tag = new XmlTagPageContent();
            using (IDataReader reader = dbProvider.ExecuteReader()) {
                while (reader.Read()) {
                    tag.Clear();

                    tag.PageNumber = reader.GetInt32(0);
                    tag.LessonTitle = reader.GetString(1);
                    tag.ChapterTitle = reader.GetString(2);
                    tag.QuestionTitle = reader.GetString(3);
                    tag.Question = reader.GetString(4);
                    tag.Answer = reader.GetString(5);
                    tag.Modified = reader.GetDateTime(6).Add(offset);

                    sbTags.AppendLine(tag.ToXml());
                }
            }
            return sbTags.ToString();
        }

        /// <summary>
        /// Sends each changed interaction's Content string as stored, one tag per page row,
        /// filtered by course only.
        /// </summary>
        public string GeneratePrivatePageInteractionTags(int courseId, DateTime from, TimeSpan offset) {
            StringBuilder sbTags = new StringBuilder();
            IDatabaseProvider dbProvider = Database.GetProvider();
            dbProvider.PrepareQuery(
                @"SELECT PageNumber, Content, Modified
                    FROM PagesInteractions
                   WHERE CourseId = $CourseId
                   AND Modified > $Modified");
            dbProvider.AddParam("CourseId", courseId, DbType.Int32);
            dbProvider.AddParam("Modified", from, DbType.DateTime);

            XmlTagPageInteraction tag = new XmlTagPageInteraction();
            using (IDataReader reader = dbProvider.ExecuteReader()) {
                while (reader.Read()) {
                    tag.Clear();

                    tag.PageNumber = reader.GetInt32(0);
                    tag.Content = reader.GetString(1);
                    tag.Modified = reader.GetDateTime(2).Add(offset);

                    sbTags.AppendLine(tag.ToXml());
                }
            }
            return sbTags.ToString();
        }

        /// <summary>
        /// Copies TreeNumber, PageNumber, LT, RT and Depth from each changed node row unchanged,
        /// filtered by course only.
        /// </summary>
        public string GeneratePrivateTreeNodeTags(int courseId, DateTime from, TimeSpan offset) {
            StringBuilder sbTags = new StringBuilder();
            IDatabaseProvider dbProvider = Database.GetProvider();
            dbProvider.PrepareQuery(
                @"SELECT TreeNumber, PageNumber, LT, RT, Depth, Modified
                    FROM TreeNodes
                   WHERE CourseId = $CourseId
                   AND Modified > $Modified");
            dbProvider.AddParam("CourseId", courseId, DbType.Int32);
            dbProvider.AddParam("Modified", from, DbType.DateTime);

            XmlTagTreeNode tag = new XmlTagTreeNode();
            using (IDataReader reader = dbProvider.ExecuteReader()) {
                while (reader.Read()) {
                    tag.Clear();

                    tag.TreeNumber = reader.GetInt16(0);
                    tag.PageNumber = reader.GetInt32(1);
                    tag.LT = reader.GetInt32(2);
                    tag.RT = reader.GetInt32(3);
                    tag.Depth = reader.GetInt32(4);
                    tag.Modified = reader.GetDateTime(5).Add(offset);

                    sbTags.AppendLine(tag.ToXml());
                }
            }
            return sbTags.ToString();
        }
    }
}
