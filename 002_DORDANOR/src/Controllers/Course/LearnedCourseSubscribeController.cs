/*
 * Keeps the local learned-course list in line with the online subscription list, and creates,
 * resets or deletes a course's local database rows and archive. Syncing by guid subscribes
 * online-only courses as inactive with their logo, retires local-only ones, and reactivates
 * unsubscribed ones that appear online again. subscribeEmptyCourse inserts the Courses, Trees,
 * LearnedCourses and configuration rows in one transaction and only then adds the course to the
 * in-memory collections. Removal reloads those collections from the database afterwards.
 * SwitchUser passes the user on to the logo helper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DORDANOR.Global;
using DORDANOR.Model.Core;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Utils.Converters;
using DORDANOR.data.course;

namespace DORDANOR.Controllers.Course {
    public class LearnedCourseSubscribeController : Controller {
        /// <summary>
        /// Downloads logos for newly subscribed courses; SwitchUser keeps it on the same user.
        /// </summary>
        private LearnedCourseLogoController logoCtrl;

        public LearnedCourseSubscribeController(MainController ctrl) : base(ctrl) {
            logoCtrl = new LearnedCourseLogoController(ctrl);
        }

        public override void SwitchUser(int userId) {
            this.userId = userId;
            logoCtrl.SwitchUser(userId);
        }

        /// <summary>
        /// Runs three passes against a snapshot of local guid-to-status pairs taken before any
        /// change, so courses subscribed in the first pass are not seen by the later passes.
        /// ToDictionary throws if two local courses share a guid.
        /// </summary>
        public void UpadateLocalCourseList() {
            List<JLearnedCourses> onlineCourses = ctrl.OnlineData.LearnedCourses.GetAll();
            Dictionary<string, COURSE_STATUS> localCourses = ctrl.Course.LearnedCourses.LcCollection
                .ToDictionary(c => c.Guid, c => c.Status);

            // Online-only courses are stored with their status forced to INACTIVE, whatever the
            // server sent, and then their logo is fetched.
            foreach(JLearnedCourses json in onlineCourses.Where(c => !localCourses.ContainsKey(c.guid))) {
                json.status = EnumStringConverter.ToString<COURSE_STATUS>(COURSE_STATUS.INACTIVE);
                LearnedCourse course = subscribeEmptyCourse(json);
                logoCtrl.Download(course, json.logoUrl);
            }

            // For local-only courses other than BASE: an ACTIVE one is kept but marked
            // UNSUBSCRIBED, an INACTIVE or PREFETCHED one is deleted with all its data, and any
            // other status is left as is. BASE courses, such as the one made by
            // SubscribeEmptyKnowledgeBaseCourse, are skipped.
            foreach(string guid in localCourses.Keys.Except(onlineCourses.Select(c => c.guid))) {
                LearnedCourse course = ctrl.Course.LearnedCourses.LcCollection.Get(guid);
                if(course != null && course.Type != COURSE_TYPE.BASE) {
                    if(course.Status == COURSE_STATUS.ACTIVE) {
                        course.Status = COURSE_STATUS.UNSUBSCRIBED;
                        course.Update();
                    } else if(course.Status == COURSE_STATUS.INACTIVE || course.Status == COURSE_STATUS.PREFETCHED) {
                        RemoveLocalCourse(course.UserId, course.CourseId);
                    }
                }
            }

            // Selects courses present online that were UNSUBSCRIBED locally at snapshot time. The
            // status is checked again on the freshly fetched object below.
            var resubscribed = onlineCourses
                .Where(c => localCourses.ContainsKey(c.guid) && localCourses[c.guid] == COURSE_STATUS.UNSUBSCRIBED)
                .Select(c => c.guid);
            foreach(string guid in resubscribed) {
                LearnedCourse course = ctrl.Course.LearnedCourses.LcCollection.Get(guid);
                if(course != null && course.Status == COURSE_STATUS.UNSUBSCRIBED) {
                    // Synchronized goes back to DateTime.MinValue, the same value a new
                    // subscription gets.
                    course.Synchronized = DateTime.MinValue;
                    course.SynchronizedTimeZone = TimeZoneInfo.Local.Id;
                    course.Status = COURSE_STATUS.ACTIVE;
                    course.Update();
                }
            }
        }

        /// <summary>
        /// Creates the user's personal BASE course, whose guid embeds the user id. BASE courses
        /// need no default tree, so subscribeEmptyCourse accepts it, and that method fixes the
        /// version at 1.0.0 anyway. Returns null if a course with that guid already exists locally.
        /// </summary>
        public LearnedCourse SubscribeEmptyKnowledgeBaseCourse() {
            JLearnedCourses json = new JLearnedCourses();
            json.guid = "memocards_" + userId.ToString();
            json.type = EnumStringConverter.ToString<COURSE_TYPE>(COURSE_TYPE.BASE);
            json.title = "My MemoCards";
            json.ownerId = userId;
            json.author = ctrl.User.Current.UserName;
            json.rightsOwner = ctrl.User.Current.UserName;
            // createDate is written in the current culture's short date format, which
            // DateTime.Parse in subscribeEmptyCourse reads back with the same culture.
            json.createDate = DateTime.Now.ToShortDateString();
            json.version = new Version(1, 0, 0).ToString();
            json.status = EnumStringConverter.ToString<COURSE_STATUS>(COURSE_STATUS.ACTIVE);
            LearnedCourse course = subscribeEmptyCourse(json);
            // An empty archive is created only when no file exists at the course path, so an
            // archive already on disk is kept.
            if(course != null && !File.Exists(course.Path)) {
                new LearnedCourseStorage(course).CreateEmpty(course.Guid);
            }
            return course;
        }

        /// <summary>
        /// Wipes a course's learned content but keeps its Courses and LearnedCourses rows and its
        /// logo file entry. It then resets the learned-course fields to the defaults a new
        /// subscription gets (RequestedFI 10, default optimization record), with status INACTIVE.
        /// Rows are deleted by CourseId alone, not by user. A failure rolls back and rethrows, the
        /// connection is closed in every case, and the in-memory course is reloaded only after
        /// success.
        /// </summary>
        public void ResetLocalCourse(int userId, string guid) {
            LearnedCourse course = ctrl.Course.LearnedCourses.LcCollection.Get(guid);
            if(course == null) {
                return;
            }
            int courseId = course.CourseId;
            IDatabaseProvider db = Database.GetProvider();
            try {
                db.BeginTransaction();
                db.ExecuteNonQuery(string.Format("DELETE FROM Drills WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM Repetitions WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM LearnedPages WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM Pages WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM PagesContent WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM PagesInteractions WHERE CourseId = {0}", courseId));
                db.PrepareQuery("DELETE FROM CoursesFiles WHERE CourseId = $CourseId AND Path <> $Logo");
                db.AddParam("CourseId", courseId, DbType.Int32);
                // When the course has a logo, its CoursesFiles row is the one this delete keeps.
                db.AddParam("Logo", course.Logo ?? string.Empty, DbType.String);
                db.ExecuteNonQuery();
                db.ExecuteNonQuery(string.Format("DELETE FROM SynchronizationFiles WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM Trees WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM TreeNodes WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM LearnedCoursesStats WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM LearnedPagesConfiguration WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM LearnedCoursesConfiguration WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM Notes WHERE CourseId = {0}", courseId));
                // Every field is zeroed or reset. Synchronized becomes DateTime.MinValue and the
                // time zone the local one, matching what subscribeEmptyCourse writes.
                db.PrepareQuery("UPDATE LearnedCourses SET TreeNumber = $TreeNumber, Today = $Today, TodayDone = $TodayDone, LastPageNum = $LastPageNum, RequestedFI = $RequestedFI, OptRec = $OptRec, OptRecRev = $OptRecRev, Flags = $Flags, Modified = $Modified, Synchronized = $Synchronized, SelectedUnitNum = $SelectedUnitNum, Status = $Status, SynchronizedTimeZone = $SynchronizedTimeZone WHERE CourseId = $CourseId");
                db.AddParam("CourseId", courseId, DbType.Int32);
                db.AddParam("TreeNumber", 0, DbType.Int16);
                db.AddParam("Today", 0, DbType.Int32);
                db.AddParam("TodayDone", 0, DbType.Int32);
                db.AddParam("LastPageNum", 0, DbType.Int32);
                db.AddParam("RequestedFI", 10, DbType.Single);
                db.AddParam("OptRec", OptimizationRecord.GetDefaultOptimizationRecord(), DbType.Binary);
                db.AddParam("OptRecRev", 0, DbType.Int64);
                db.AddParam("Flags", 0, DbType.Int32);
                db.AddParam("Modified", DateTime.MinValue, DbType.DateTime);
                db.AddParam("Synchronized", DateTime.MinValue, DbType.DateTime);
                db.AddParam("SelectedUnitNum", 0, DbType.Int32);
                db.AddParam("Status", COURSE_STATUS.INACTIVE, DbType.Int16);
                db.AddParam("SynchronizedTimeZone", TimeZoneInfo.Local.Id, DbType.String);
                db.ExecuteNonQuery();
                // The storage reset runs inside the try, so a failure there also rolls back the
                // row deletions.
                ctrl.Course.LearnedCourses.Storage.ResetArchive(courseId);
                db.CommitTransaction();
            } catch {
                db.RollbackTransaction();
                throw;
            } finally {
                db.Close();
            }
            course.Load(userId, courseId);
        }

        /// <summary>
        /// Deletes every row of the course, including its LearnedCourses and Courses rows, plus its
        /// archive, in one transaction. Returns early when the id is not in the learned collection.
        /// Afterwards the course catalogue and the learned collection are reloaded, the latter for
        /// the controller's own userId rather than the argument.
        /// </summary>
        public void RemoveLocalCourse(int userId, int courseId) {
            if(ctrl.Course.LearnedCourses.LcCollection.Get(courseId) == null) {
                return;
            }
            IDatabaseProvider db = Database.GetProvider();
            try {
                db.BeginTransaction();
                db.ExecuteNonQuery(string.Format("DELETE FROM Drills WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM Repetitions WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM LearnedPages WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM Pages WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM PagesContent WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM PagesInteractions WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM CoursesFiles WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM SynchronizationFiles WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM Trees WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM TreeNodes WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM LearnedCoursesStats WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM LearnedPagesConfiguration WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM LearnedCoursesConfiguration WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM Notes WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM LearnedCourses WHERE CourseId = {0}", courseId));
                db.ExecuteNonQuery(string.Format("DELETE FROM Courses WHERE Id = {0}", courseId));
                ctrl.Course.LearnedCourses.Storage.RemoveArchive(courseId);
                db.CommitTransaction();
            } catch {
                db.RollbackTransaction();
                throw;
            }
            ctrl.Course.EcCourses.Load();
            ctrl.Course.LearnedCourses.LcCollection.Load(this.userId);
        }

        /// <summary>
        /// Returns null when json or its guid is missing, when a course with that guid already
        /// exists, or when a non-BASE course has no default tree with a non-empty guid. An
        /// exception is rolled back and logged, not rethrown. The caller then gets null, unless the
        /// failure came from the in-memory Add calls after the course was built.
        /// </summary>
        private LearnedCourse subscribeEmptyCourse(JLearnedCourses json) {
            if(json == null || json.guid == null) {
                return null;
            }
            LearnedCourse course = ctrl.Course.LearnedCourses.LcCollection.Get(json.guid);
            if(course != null) {
                return null;
            }
            COURSE_TYPE type = EnumStringConverter.FromString<COURSE_TYPE>(json.type);
            bool isBase = type == COURSE_TYPE.BASE;
            // Null trees count as having no default tree, rather than throwing.
            bool hasDefaultTree = json.trees?.Find(t => t.defaultTree && !string.IsNullOrEmpty(t.guid)) != null;
            if(!isBase && !hasDefaultTree) {
                return null;
            }
            IDatabaseProvider db = Database.GetProvider();
            try {
                db.BeginTransaction();
                EntityCourse entityCourse = new EntityCourse();
                entityCourse.Guid = json.guid;
                entityCourse.Type = type;
                entityCourse.OwnerId = json.ownerId;
                entityCourse.Title = json.title ?? string.Empty;
                entityCourse.TitlePrefix = json.titlePrefix ?? string.Empty;
                entityCourse.TitleSubtitle = json.titleSubtitle ?? string.Empty;
                entityCourse.LangSource = DORDANOR.data.Language.FromString(json.languageSource);
                entityCourse.LangTaught = DORDANOR.data.Language.FromString(json.languageTaught);
                entityCourse.Author = json.author ?? string.Empty;
                entityCourse.RightsOwner = json.rightsOwner ?? string.Empty;
                entityCourse.DefaultExerciseConfiguration = json.pagesConfiguration ?? string.Empty;
                // BASE courses always get version 1.0.0. Other courses use json.version when it is
                // present, and Version.Parse throws on a malformed string, which ends in the
                // catch.
                entityCourse.Version = !isBase && !string.IsNullOrEmpty(json.version) ? Version.Parse(json.version) : new Version(1, 0, 0);
                // The archive path is UserCoursesPath, then the guid, then ARCH_NAME, so each
                // course guid has its own folder.
                entityCourse.Path = Path.Combine(Path.Combine(GlobalSettings.UserCoursesPath, entityCourse.Guid), LearnedCourseStorage.ARCH_NAME);
                entityCourse.CreateDate = !string.IsNullOrEmpty(json.createDate) ? DateTime.Parse(json.createDate) : DateTime.Now;
                entityCourse.SubscribeDate = DateTime.Now;
                entityCourse.Insert();
                // The new id is read back by guid. If no row is found, Id keeps the value Insert
                // gave it and the child rows use it.
                db.PrepareQuery("SELECT Id FROM Courses WHERE Guid = $Guid");
                db.AddParam("Guid", entityCourse.Guid, DbType.String);
                using(IDataReader reader = db.ExecuteReader()) {
                    if(reader.Read()) {
                        entityCourse.Id = reader.GetInt32(0);
                    }
                }
                // Non-BASE courses get one Trees row per json tree, each keyed by the id read back
                // above.
                if(!isBase) {
                    foreach(JLearnedCourseTree tree in json.trees) {
                        new EntityTree {
                            CourseId = entityCourse.Id,
                            Number = tree.number,
                            Name = tree.name,
                            Guid = tree.guid,
                            Type = EnumStringConverter.FromString<TOC_TYPE>(tree.typeName),
                            IsDefault = tree.defaultTree
                        }.Insert();
                    }
                }
                EntityLearnedCourse learnedCourse = new EntityLearnedCourse();
                learnedCourse.CourseId = entityCourse.Id;
                learnedCourse.UserId = userId;
                learnedCourse.OptRec = OptimizationRecord.GetDefaultOptimizationRecord();
                learnedCourse.RequestedFI = 10f;
                // Status comes from json, so the sync path stores INACTIVE and the knowledge base
                // stores ACTIVE.
                learnedCourse.Status = EnumStringConverter.FromString<COURSE_STATUS>(json.status);
                learnedCourse.TreeNumber = json.treeNumber;
                learnedCourse.Synchronized = DateTime.MinValue;
                learnedCourse.SynchronizedTimeZone = TimeZoneInfo.Local.Id;
                learnedCourse.Insert();
                // Per-course configuration starts at 30 pages a day and 0 repetitions a day, with
                // the course's default exercise configuration.
                new EntityLearnedCourseConfiguration {
                    UserId = learnedCourse.UserId,
                    CourseId = learnedCourse.CourseId,
                    PagesPerDay = 30,
                    RepetitionsPerDay = 0,
                    ExercisesConfiguration = entityCourse.DefaultExerciseConfiguration
                }.Insert();
                // The in-memory collections are updated only after commit, so a failed insert
                // never appears in EcCourses or LcCollection.
                db.CommitTransaction();
                course = new LearnedCourse(entityCourse, learnedCourse);
                ctrl.Course.EcCourses.Add(entityCourse);
                ctrl.Course.LearnedCourses.LcCollection.Add(course);
            } catch(Exception e) {
                db.RollbackTransaction();
                DORDANOR.data.Txt.logException(e);
            }
            return course;
        }
    }
}
