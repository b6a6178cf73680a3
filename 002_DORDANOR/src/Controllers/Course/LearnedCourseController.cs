/*
 * Serves the learned-course API for one user. It keeps the user's learned courses in a collection
 * and sends most course-specific calls to one of three controllers: public, private or knowledge
 * base. The controller is chosen from each course's IsPrivate flag and Type. SwitchUser loads the
 * collection and passes the user id to every sub-controller, and every courseId or guid lookup
 * depends on that loaded collection. The progress-polling methods also move a course's status
 * forward: a finished prefetch turns INACTIVE into PREFETCHED, and a finished content or file
 * synchronization turns INACTIVE or PREFETCHED into ACTIVE. The two GetApiUsersLearnedCourses
 * overloads build JSON summaries from entity fields and from a chain of SQL counts, where each
 * count is capped by the one before it.
 */
using DORDANOR.data.course;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Utils.Converters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DORDANOR.Controllers.Course
{
	/// <summary>
	/// Ucitelj: kontroler za javne i privatne kurseve.
	/// </summary>
	public sealed class LearnedCourseController : Controller, IDisposable,
        ICourseCalendarController, ICourseUnitsController, ICoursePagesController, Synchronization.ICourseSynchronizationController
	{
		/// <summary>
		/// Every lookup by courseId or guid in this class goes through this collection. A course
		/// missing from it makes the routed calls return null, return false or do nothing,
		/// depending on whether the method guards the lookup.
		/// </summary>
		private LearnedCourseCollection lcCollection; //!< Kolekcija naučenih kurseva.

		private Learn.LearnedCourseLearnController learnCtrl; //!< Komponenta za učenje.
		private LearnedCourseSubscribeController subscribeCtrl; //!< Komponenta za prijavu i preuzimanje kurseva sa interneta.
		private LearnedCourseConfigurationController configurationCtrl; //!< Komponenta za raspolaganje kursevima.
		private LearnedCourseStorageController storageCtrl; //!< Komponenta za lokalno skladištenje kursa.
		/// <summary>
		/// These three controllers are the only routing targets of getLearnedCourseController, and
		/// they are the only sub-controllers that Dispose releases.
		/// </summary>
		private PublicCourseController publicCourseCtrl; //!< Komponenta za javne kurseve.
		private PrivateCourseController privateCourseCtrl; //!< Komponenta za zatvorene kurseve.
		private KnowledgeBaseCourseController knowledgeBaseCourseCtrl; //!< Komponenta za baze znanja.

		public LearnedCourseCollection LcCollection { get { return lcCollection; } }
		public Learn.LearnedCourseLearnController Learn { get { return learnCtrl; } }
		public LearnedCourseSubscribeController Subscribe { get { return subscribeCtrl; } }
		public LearnedCourseConfigurationController Configuration { get { return configurationCtrl; } }
		public LearnedCourseStorageController Storage { get { return storageCtrl; } }

		/// <summary>
		/// All sub-controllers get the same MainController. No user-specific state is set here;
		/// that happens only in SwitchUser.
		/// </summary>
		public LearnedCourseController(MainController ctrl)
			: base(ctrl)
		{
			lcCollection = new LearnedCourseCollection(ctrl);
			storageCtrl = new LearnedCourseStorageController(ctrl);
			publicCourseCtrl = new PublicCourseController(ctrl);
			privateCourseCtrl = new PrivateCourseController(ctrl);
			knowledgeBaseCourseCtrl = new KnowledgeBaseCourseController(ctrl);
			learnCtrl = new Learn.LearnedCourseLearnController(ctrl);
			subscribeCtrl = new LearnedCourseSubscribeController(ctrl);
			configurationCtrl = new LearnedCourseConfigurationController(ctrl);
		}

		/// <summary>
		/// Stores the id in the inherited userId field and reloads the learned-course collection
		/// for that user. It then passes the same id to each of the eight sub-controllers. After
		/// this call, the routing helper resolves courses against the new user's collection.
		/// </summary>
		public override void SwitchUser(int userId)
		{
			this.userId = userId;
			this.lcCollection.Load(userId);
			this.storageCtrl.SwitchUser(userId);
			this.publicCourseCtrl.SwitchUser(userId);
			this.privateCourseCtrl.SwitchUser(userId);
			this.knowledgeBaseCourseCtrl.SwitchUser(userId);
			this.learnCtrl.SwitchUser(userId);
			this.subscribeCtrl.SwitchUser(userId);
			this.configurationCtrl.SwitchUser(userId);
		}

		/// <summary>
		/// Calendar operations that take no course id always go to the public-course controller's
		/// calendar, whatever kind of courses the user has. The same holds for
		/// PutApiUsersLearnedCoursesCalendarDay, both calendar-plan and month-calendar getters, and
		/// DeleteOldCalendarDays.
		/// </summary>
		public void DeleteApiUsersLearnedCoursesCalendarDay(int year, int month, int day)
		{
			publicCourseCtrl.Calendar.DeleteApiUsersLearnedCoursesCalendarDay(year, month, day);
		}

		public void PutApiUsersLearnedCoursesCalendarDay(int year, int month, int day)
		{
			publicCourseCtrl.Calendar.PutApiUsersLearnedCoursesCalendarDay(year, month, day);
		}

		public List<JCalendarDay> GetApiUsersCoursesCalendar(int year, int month)
		{
			return publicCourseCtrl.Calendar.GetApiUsersCoursesCalendar(year, month);
		}

		public List<JCalendarPlanDay> GetApiUsersLearnedCoursesCalendarPlan(int year, int month)
		{
			return publicCourseCtrl.Calendar.GetApiUsersLearnedCoursesCalendarPlan(year, month);
		}

		/// <summary>
		/// This overload routes by course kind. The course must be in lcCollection, because the
		/// routed controller is dereferenced without the null-conditional operator that the
		/// synchronization methods use.
		/// </summary>
		public List<JCalendarDay> GetApiUsersCoursesCalendar(int courseId, int year, int month)
		{
			return getLearnedCourseController(courseId).Calendar.GetApiUsersCoursesCalendar(courseId, year, month);
		}

		/// <summary>
		/// Returns the calendar tags for one day of one course, taken from the routed controller's
		/// calendar.
		/// </summary>
		public List<JCalendarTag> GetApiUsersCoursesCalendarTags(int courseId, int year, int month, int day)
		{
			return getLearnedCourseController(courseId).Calendar.GetApiUsersCoursesCalendarTags(courseId, year, month, day);
		}

		public void DeleteOldCalendarDays()
		{
			publicCourseCtrl.Calendar.DeleteOldCalendarDays();
		}

		/// <summary>
		/// The userId argument goes straight to the routed unit controller; the field set by
		/// SwitchUser is not used here.
		/// </summary>
		public List<JCourseUnit> GetApiUsersCoursesUnits(int userId, int courseId)
		{
			return getLearnedCourseController(courseId).Units.GetApiUsersCoursesUnits(userId, courseId);
		}

		public JInteractiveVideo GetApiUsersCoursesUnitsUnit(int userId, int courseId, int unitId)
		{
			return getLearnedCourseController(courseId).Units.GetApiUsersCoursesUnitsUnit(userId, courseId, unitId);
		}

		/// <summary>
		/// Looks up a movie by courseId and movieId only; no user id takes part in the lookup.
		/// </summary>
		public JInteractiveVideo GetApiUsersCoursesMoviesMovie(int courseId, int movieId)
		{
			return getLearnedCourseController(courseId).Units.GetApiUsersCoursesMoviesMovie(courseId, movieId);
		}

		/// <summary>
		/// Forwards lt and rt unchanged to the routed page controller, which uses them to select
		/// the range of pages.
		/// </summary>
		public List<JCoursePage> GetApiUsersLearnedCoursesPages(int userId, int courseId, int lt, int rt)
		{
			return getLearnedCourseController(courseId).Pages.GetApiUsersLearnedCoursesPages(userId, courseId, lt, rt);
		}

		/// <summary>
		/// Forwards the mode string unchanged; this class does not check it.
		/// </summary>
		public JPageXml GetApiUsersCoursesPagesPage(int userId, int courseId, int pageId, string mode)
		{
			return getLearnedCourseController(courseId).Pages.GetApiUsersCoursesPagesPage(userId, courseId, pageId, mode);
		}

		/// <summary>
		/// Forwards fromLT so the routed page controller can find the page that follows that
		/// position.
		/// </summary>
		public JPageXml GetApiUsersCoursesPagesNext(int userId, int courseId, int fromLT)
		{
			return getLearnedCourseController(courseId).Pages.GetApiUsersCoursesPagesNext(userId, courseId, fromLT);
		}

		/// <summary>
		/// Takes no course id, so it cannot be routed by course kind; it always goes to the
		/// knowledge-base controller.
		/// </summary>
		public JPageNewContent PostApiUsersPages(int userId, string pageData, string contentType)
		{
			return knowledgeBaseCourseCtrl.Pages.PostApiUsersPages(userId, pageData, contentType);
		}

		public JPageNote GetApiUsersCoursesPagesNote(int userId, int courseId, int pageNum)
		{
			return getLearnedCourseController(courseId).Pages.GetApiUsersCoursesPagesNote(userId, courseId, pageNum);
		}

		/// <summary>
		/// Forwards the newMedia flag unchanged; its meaning is decided by the routed page
		/// controller.
		/// </summary>
		public JPageNewNoteRes PostApiUsersCoursesPagesNote(int userId, int courseId, int pageNum, JPageNewNoteReq noteReq, bool newMedia)
		{
			return getLearnedCourseController(courseId).Pages.PostApiUsersCoursesPagesNote(userId, courseId, pageNum, noteReq, newMedia);
		}

		public bool DeleteApiUsersCoursesPagesNote(int userId, int courseId, int pageNum)
		{
			return getLearnedCourseController(courseId).Pages.DeleteApiUsersCoursesPagesNote(userId, courseId, pageNum);
		}

		public bool DeleteApiUsersCoursesPagesNoteMedia(int userId, int courseId, int pageNum, int mediaNumber)
		{
			return getLearnedCourseController(courseId).Pages.DeleteApiUsersCoursesPagesNoteMedia(userId, courseId, pageNum, mediaNumber);
		}

		public JPageNewNoteRes PutApiUsersCoursesPagesNote(int userId, int courseId, int pageNum, JPageNewNoteReq noteReq, bool newMedia)
		{
			return getLearnedCourseController(courseId).Pages.PutApiUsersCoursesPagesNote(userId, courseId, pageNum, noteReq, newMedia);
		}

		/// <summary>
		/// Passes the raw file bytes and the media number through unchanged; storage is handled by
		/// the routed page controller.
		/// </summary>
		public bool PutApiUsersCoursesPagesNoteMedia(int userId, int courseId, int pageNum, int number, string fileName, byte[] bytes)
		{
			return getLearnedCourseController(courseId).Pages.PutApiUsersCoursesPagesNoteMedia(userId, courseId, pageNum, number, fileName, bytes);
		}

		/// <summary>
		/// Forwards contentType and pageData unchanged to replace the content of one page.
		/// </summary>
		public JPageNewContent PutApiUsersCoursesPages(int userId, int courseId, int pageNum, string contentType, string pageData)
		{
			return getLearnedCourseController(courseId).Pages.PutApiUsersCoursesPages(userId, courseId, pageNum, contentType, pageData);
		}

		public bool DeleteApiUsersCoursesPages(int userId, int courseId, int pageNum)
		{
			return getLearnedCourseController(courseId).Pages.DeleteApiUsersCoursesPages(userId, courseId, pageNum);
		}

		public bool PutApiUsersCoursesPagesFiles(int userId, int courseId, int pageNum, string mediaId, string fileName, byte[] bytes)
		{
			return getLearnedCourseController(courseId).Pages.PutApiUsersCoursesPagesFiles(userId, courseId, pageNum, mediaId, fileName, bytes);
		}

		public bool DeleteApiUsersCoursesPagesFiles(int userId, int courseId, int pageNum, string fileName)
		{
			return getLearnedCourseController(courseId).Pages.DeleteApiUsersCoursesPagesFiles(userId, courseId, pageNum, fileName);
		}

		/// <summary>
		/// All search options, including limit and offset for paging, pass through unchanged; this
		/// class does not validate them.
		/// </summary>
		public JPagesSearch GetApiUsersCoursesPagesSearch(int userId, int courseId, string phrase, int limit, int offset, string lang, bool matchcase, bool wholewords)
		{
			return getLearnedCourseController(courseId).Pages.GetApiUsersCoursesPagesSearch(userId, courseId, phrase, limit, offset, lang, matchcase, wholewords);
		}

		/// <summary>
		/// Marks a page for the user through the routed page controller. The matching Delete method
		/// below reverses it through the same controller.
		/// </summary>
		public bool PutApiUsersLearnedCoursesPage(int userId, int courseId, int pageNumber)
		{
			return getLearnedCourseController(courseId).Pages.PutApiUsersLearnedCoursesPage(userId, courseId, pageNumber);
		}

		public bool DeleteApiUsersLearnedCoursesPage(int userId, int courseId, int pageNumber)
		{
			return getLearnedCourseController(courseId).Pages.DeleteApiUsersLearnedCoursesPage(userId, courseId, pageNumber);
		}

		/// <summary>
		/// The course is identified by guid rather than by id. An unknown guid returns silently. A
		/// known one is routed by its CourseId, which is also what the page controller receives.
		/// </summary>
		public void PutApiUsersLearnedCoursesPagesConfiguration(int userId, string guid, int pageNum, bool allExercises, bool nonSetExercises, string config)
		{
			LearnedCourse lc = lcCollection.Get(guid);
			if (lc == null) return;
			getLearnedCourseController(lc.CourseId).Pages.PutApiUsersLearnedCoursesPagesConfiguration(userId, lc.CourseId, pageNum, allExercises, nonSetExercises, config);
		}

		/// <summary>
		/// Returns null for a course not in the collection, thanks to the null-conditional call.
		/// The userId argument is not forwarded.
		/// </summary>
		public Synchronization.SynchronizationProgress Synchronize(int userId, int courseId, Synchronization.SYNC_MODE mode)
		{
			return getLearnedCourseController(courseId)?.Synchronization.Synchronize(courseId, mode);
		}

		/// <summary>
		/// Starts synchronization without waiting for it; an unknown course does nothing.
		/// </summary>
		public void SynchronizeAsync(int userId, int courseId, Synchronization.SYNC_MODE mode)
		{
			getLearnedCourseController(courseId)?.Synchronization.SynchronizeAsync(courseId, mode);
		}

		/// <summary>
		/// Reads content-synchronization progress and may activate the course. When progress is
		/// COMPLETED and the course is INACTIVE or PREFETCHED, it becomes ACTIVE only if no file
		/// synchronization is still required. Example: a PREFETCHED course whose files are still
		/// needed stays PREFETCHED. It becomes ACTIVE later through
		/// GetSynchronizationFilesProgress.
		/// </summary>
		public Synchronization.SynchronizationProgress GetSynchronizationContentProgress(int courseId)
		{
			var ctrl = getLearnedCourseController(courseId);
			var progress = ctrl?.Synchronization.GetSynchronizationProgress(courseId);

			// This comparison is false when progress is null. An unknown course therefore returns
			// null without any status change.
			if (progress?.Status == Synchronization.SYNCHRONIZATION_STATUS.COMPLETED)
			{
				var lc = lcCollection.Get(courseId);
				if (
					lc.Status == COURSE_STATUS.INACTIVE ||
					lc.Status == COURSE_STATUS.PREFETCHED)
				{
					if (!ctrl.Synchronization.IsSynchronizationFilesRequired(courseId))
					{
						lc.Status = COURSE_STATUS.ACTIVE;
						// Saves the new status. Later reads of Status return ACTIVE, so this
						// branch is skipped on the next poll.
						lc.Update();
					}
				}
			}

			return progress;
		}

		/// <summary>
		/// The date is an empty string when the course is unknown or when Synchronized still holds
		/// DateTime.MinValue. Otherwise it is DateTime.ToString in the current culture.
		/// </summary>
		public JCourseSynchronizeDate GetApiUsersCoursesSynchronizeDate(int courseId)
		{
			var lc = lcCollection.Get(courseId);
			return new JCourseSynchronizeDate() { date = (lc != null && lc.Synchronized > DateTime.MinValue) ? lc.Synchronized.ToString() : string.Empty };
		}

		/// <summary>
		/// Returns false for an unknown course instead of throwing. GetApiUsersLearnedCourses calls
		/// it for each course.
		/// </summary>
		public bool IsSynchronizationRequired(int userId, int courseId)
		{
			var ctrl = getLearnedCourseController(courseId);
			if (ctrl == null) return false;
			return ctrl.Synchronization.IsSynchronizationRequired(courseId);
		}

		/// <summary>
		/// Despite the Get name, this answers whether files still need to be downloaded. It returns
		/// false for an unknown course.
		/// </summary>
		public bool GetApiUsersCoursesDownload(int userId, int courseId)
		{
			var ctrl = getLearnedCourseController(courseId);
			if (ctrl == null) return false;
			return ctrl.Synchronization.IsSynchronizationFilesRequired(courseId);
		}

		/// <summary>
		/// Runs the file download through the routed controller and returns its progress, or null
		/// for an unknown course.
		/// </summary>
		public Synchronization.SynchronizationFilesProgress PostApiUsersCoursesDownload(int courseId)
		{
			return getLearnedCourseController(courseId)?.Synchronization.SynchronizeFiles(courseId);
		}

		/// <summary>
		/// Starts the file download without waiting; an unknown course does nothing.
		/// </summary>
		public void PostApiUsersCoursesDownloadAsync(int courseId)
		{
			getLearnedCourseController(courseId)?.Synchronization.SynchronizeFilesAsync(courseId);
		}

		/// <summary>
		/// The PATCH variant stops an ongoing file download for the course.
		/// </summary>
		public void PatchApiUsersCoursesDownload(int userId, int courseId)
		{
			getLearnedCourseController(courseId)?.Synchronization.StopSynchronizingFiles(courseId);
		}

		/// <summary>
		/// When the file download reports COMPLETED, an INACTIVE or PREFETCHED course is promoted
		/// to ACTIVE with no further check. The content-progress method also asks
		/// IsSynchronizationFilesRequired first.
		/// </summary>
		public Synchronization.SynchronizationFilesProgress GetSynchronizationFilesProgress(int userId, int courseId)
		{
			var ctrl = getLearnedCourseController(courseId);
			var progress = ctrl?.Synchronization.GetSynchronizationFilesProgress(courseId);

			if (progress?.Status == Synchronization.SYNC_FILE_STATUS.COMPLETED)
			{
				var lc = lcCollection.Get(courseId);
				// The unbraced if below is the whole body of this null check, so the status test
				// runs only for a known course.
				if (lc != null)
				if (
					lc.Status == COURSE_STATUS.INACTIVE ||
					lc.Status == COURSE_STATUS.PREFETCHED)
				{
					lc.Status = COURSE_STATUS.ACTIVE;
					lc.Update();
				}
			}

			return progress;
		}

		/// <summary>
		/// Prefetch goes straight to the storage controller with the given ids and is not routed by
		/// course kind. The storage controller's return value is passed back.
		/// </summary>
		public bool PostApiUsersCoursesPrefetch(int userId, int courseId)
		{
			return storageCtrl.DownloadStorageAsync(userId, courseId);
		}

		/// <summary>
		/// Stops a prefetch started by PostApiUsersCoursesPrefetch for the same user and course.
		/// </summary>
		public void PatchApiUsersCoursesPrefetch(int userId, int courseId)
		{
			storageCtrl.StopDownloadStorage(userId, courseId);
		}

		/// <summary>
		/// A completed prefetch moves only INACTIVE to PREFETCHED. A course that is already
		/// PREFETCHED or ACTIVE keeps its status, so repeated polling never moves it back. Together
		/// with the synchronization pollers, this gives the order INACTIVE, then PREFETCHED, then
		/// ACTIVE.
		/// </summary>
		public StorageDownloadProgress GetApiUsersCoursesPrefetchProgress(int userId, int courseId)
		{
			var progress = storageCtrl.GetDownloadStorageProgress(userId, courseId);
			if (progress?.Status == STORAGE_DOWNLOAD_STATUS.COMPLETED)
			{
				var lc = lcCollection.Get(courseId);
				if (lc != null && lc.Status == COURSE_STATUS.INACTIVE)
				{
					lc.Status = COURSE_STATUS.PREFETCHED;
					lc.Update();
				}
			}

			return progress;
		}

		/// <summary>
		/// Builds one summary per learned course, keyed by course id in a dictionary so that later
		/// query rows can be merged in. Courses come from the collection reached through
		/// ctrl.Course.LearnedCourses; userId is used only as a SQL parameter. Rows for ids not in
		/// the dictionary are ignored. A course with no row in a query keeps the field value it had
		/// before that query.
		/// </summary>
		public List<JLearnedCourses> GetApiUsersLearnedCourses(int userId)
		{
			var lcList = new Dictionary<int, JLearnedCourses>();

			//ostali podaci
			foreach (LearnedCourse lc in ctrl.Course.LearnedCourses.lcCollection)
			{
				var c = new JLearnedCourses();

				c.id = lc.CourseId;
				c.guid = lc.Guid;
				c.type = EnumStringConverter.ToString(lc.Type);
				c.ownerId = lc.OwnerId;
				c.title = lc.Title;
				c.titlePrefix = lc.TitlePrefix;
				c.titleSubtitle = lc.TitleSubtitle;
				c.path = lc.Path;
				c.author = lc.Author;
				c.rightsOwner = lc.RightsOwner;
				c.treeNumber = lc.TreeNumber;
				c.version = lc.Version.ToString();
				c.createDate = lc.CreateDate.ToString();
				// The LearnedCoursesConfiguration query further down replaces this default
				// whenever it returns a row for the course.
				c.pagesPerDay = 30; // definise se u santi CourseConfigurationControlleru
				c.selectedUnitNumber = lc.SelectedUnitNum;
				c.isPrivateCourse = lc.IsPrivate;
				c.isMovieCourse = (lc.Type == COURSE_TYPE.MOVIE);
				c.status = EnumStringConverter.ToString(lc.Status);
				c.languageSource = DORDANOR.data.Language.ToString(lc.LangSource);
				c.languageTaught = DORDANOR.data.Language.ToString(lc.LangTaught);
				c.pagesConfiguration = lc.CourseDefaultExerciseConfiguration;
				c.logoUrl = getCourseLogoMediaUrl(lc);
				// DateTime.MinValue is treated as "never synchronized" and becomes an empty
				// string.
				c.lastSync = (lc.Synchronized != DateTime.MinValue) ? lc.Synchronized.ToString() : string.Empty;
				c.courseSize = ctrl.Course.LearnedCourses.storageCtrl.GetArchiveLength(lc.CourseId);
                // Calls the routed synchronization controller once per course, so the cost of
                // building the list grows with the number of courses.
                c.performSynchronization = IsSynchronizationRequired(lc.UserId, lc.CourseId);

                // The last-page position is filled only when a tree node loads for the course's
                // current tree and last page number. Otherwise lastPagePosition keeps its initial
                // values.
                var lastPagePos = new EntityTreeNode();
				if (lastPagePos.Load(lc.CourseId, lc.TreeNumber, lc.LastPageNum))
				{
					c.lastPagePosition.courseId = lastPagePos.CourseId;
					c.lastPagePosition.treeNumber = lastPagePos.TreeNumber;
					c.lastPagePosition.pageNumber = lastPagePos.PageNumber;
					c.lastPagePosition.lt = lastPagePos.LT;
					c.lastPagePosition.rt = lastPagePos.RT;
					c.lastPagePosition.depth = lastPagePos.Depth;
				}

				// Dictionary.Add throws ArgumentException on a duplicate key, so the collection
				// must not hold two entries with the same CourseId.
				lcList.Add(c.id, c);
			}

			// One provider serves every query below in turn. It is closed only after the last
			// query, just before returning.
			var db = Database.GetProvider();

			// tekstualne celine
			{
                // Reads every row of Trees without a filter and keeps only the rows for courses in
                // the dictionary. Column indexes follow the SELECT order: Number and Type are read
                // as Int16, and Type is also cast to TOC_TYPE to get its name.
                using (var reader = db.ExecuteReader(
@"
    SELECT CourseId, Number, Guid, Type, Name, IsDefault
		FROM Trees
	"))
				{
					while (reader.Read())
					{
						if (lcList.ContainsKey(reader.GetInt32(0)))
						{
							JLearnedCourseTree tree = new JLearnedCourseTree();
							tree.courseId = reader.GetInt32(0);
							tree.number = reader.GetInt16(1);
							tree.guid = reader.GetString(2);
							tree.type = reader.GetInt16(3);
							tree.typeName = EnumStringConverter.ToString((TOC_TYPE)reader.GetInt16(3));
							tree.name = reader.GetString(4);
							tree.defaultTree = reader.GetBoolean(5);

							lcList[reader.GetInt32(0)].trees.Add(tree);
						}
					}
				}
			}

			{
				// AllPages, counted per course. For BASE courses it counts all enabled pages. For
				// any other type, COUNT(TN.CourseId) skips the NULLs from the left join, so it
				// counts only enabled pages that sit at depth 2 or more in the user's selected
				// tree. Example: 10 enabled pages, 7 of them at depth 2 or more in that tree: BASE
				// gives 10, other types give 7.
				db.PrepareQuery(@"
                                        SELECT C.Id,
                                               CASE WHEN C.Type = $Type
                                                    THEN COUNT(P.CourseId)
                                                    ELSE COUNT(TN.CourseId)
                                               END AS 'AllPages'
										
                                            FROM Courses C, LearnedCourses LC, Pages P
											  LEFT JOIN TreeNodes TN
											         ON TN.CourseId = LC.CourseId
															AND TN.TreeNumber = LC.TreeNumber
															AND TN.PageNumber = P.Number
															AND TN.Depth >= 2
                                            WHERE LC.CourseId = C.Id
                                                AND LC.UserId = $UserId
                                                AND P.CourseId = LC.CourseId
                                                AND NOT P.Disabled
                                            GROUP BY LC.CourseId
                                    ");
				// Parameters are bound by name after PrepareQuery. COURSE_TYPE.BASE is sent as
				// Int16 so that it compares against C.Type.
				db.AddParam("UserId", userId, DbType.Int32);
				db.AddParam("Type", COURSE_TYPE.BASE, DbType.Int16);

                using (var reader = db.ExecuteReader())
				{

					while (reader.Read())
					{
						if (lcList.ContainsKey(reader.GetInt32(0)))
						{
							lcList[reader.GetInt32(0)].allPages = reader.GetInt32(1);
						}
					}
				}
			}

			{
				// IntroducedPages uses the same split by type, but counts only enabled pages that
				// have a LearnedPages row for this user.
				db.PrepareQuery(@"
                                    SELECT C.Id,
                                           CASE WHEN C.Type = $Type
                                                THEN COUNT(LP.CourseId)
                                                ELSE COUNT(TN.CourseId)
                                           END AS 'IntroducedPages'
                                        FROM Courses C, LearnedCourses LC, Pages P, LearnedPages LP
											  LEFT JOIN TreeNodes TN
											         ON TN.CourseId = C.Id
															AND TN.TreeNumber = LC.TreeNumber
															AND TN.PageNumber = LP.PageNumber
															AND TN.Depth >= 2
                                        WHERE LC.CourseId = C.Id
                                            AND LC.UserId = $UserId
                                            AND P.CourseId = LC.CourseId
                                            AND NOT P.Disabled
                                            AND LP.UserId = LC.UserId
                                            AND LP.CourseId = LC.CourseId
                                            AND LP.PageNumber = P.Number
                                        GROUP BY LP.CourseId
                                    ");
				db.AddParam("UserId", userId, DbType.Int32);
				db.AddParam("Type", COURSE_TYPE.BASE, DbType.Int16);


                using (var reader = db.ExecuteReader())
				{
					while (reader.Read())
					{
						if (lcList.ContainsKey(reader.GetInt32(0)))
						{
							// Capped at allPages, so this query must run after the AllPages query.
							// Example: 12 introduced against 10 in the tree gives 10.
							lcList[reader.GetInt32(0)].introducedPages = Math.Min(reader.GetInt32(1), lcList[reader.GetInt32(0)].allPages);
						}
					}
				}
			}

			{
				// TodayDonePages counts pages whose LearnedPages.Date equals today's day number
				// and whose repetition row is either missing (NULL from the left join) or not
				// dismissed. It uses the same BASE and tree-node split as above.
				db.PrepareQuery(@"
				SELECT C.Id,
                       CASE WHEN C.Type = $Type
                            THEN COUNT(P.CourseId)
                            ELSE COUNT(TN.CourseId)
                       END AS 'TodayDonePages'
					FROM Courses C, LearnedCourses LC, Pages P, LearnedPages LP 
					    LEFT JOIN Repetitions R 
					           ON R.UserId = LC.UserId
					          AND R.CourseId = LC.CourseId
					          AND R.PageNumber = LP.PageNumber
					    LEFT JOIN TreeNodes TN
					           ON TN.CourseId = C.Id
					          AND TN.TreeNumber = LC.TreeNumber
					          AND TN.PageNumber = P.Number
					          AND TN.Depth >= 2
					WHERE C.Id = LC.CourseId 
					    AND LC.UserId = $UserId 
					    AND P.CourseId = LC.CourseId 
					    AND P.Number = LP.PageNumber
					    AND NOT P.Disabled
					    AND LP.UserId = LC.UserId
					    AND LP.CourseId = LC.CourseId
					    AND LP.Date = $Today
					    AND (R.Dismissed IS NULL OR NOT R.Dismissed)
					GROUP BY LC.CourseId
				");
				db.AddParam("UserId", userId, DbType.Int32);
				db.AddParam("Type", COURSE_TYPE.BASE, DbType.Int16);
				// DateInDays.Today is bound as Int32, matching the integer day values that the
				// queries compare against LP.Date and the repetition columns.
				db.AddParam("Today", DateInDays.Today, DbType.Int32);


                using (var reader = db.ExecuteReader())
				{
					while (reader.Read())
					{
						if (lcList.ContainsKey(reader.GetInt32(0)))
						{
							// Capped at introducedPages, which in turn was capped by allPages, so
							// the three counts never exceed one another.
							lcList[reader.GetInt32(0)].todayDonePages = Math.Min(reader.GetInt32(1), lcList[reader.GetInt32(0)].introducedPages);
						}
					}
				}
			}

			{
				// Reads LearnedCoursesConfiguration with no user filter; rows are matched to
				// summaries by CourseId alone.
				db.PrepareQuery(@"
                                    SELECT CourseId, PagesPerDay
                                    FROM LearnedCoursesConfiguration
                                ");


                using (var reader = db.ExecuteReader())
				{
					while (reader.Read())
					{
						if (lcList.ContainsKey(reader.GetInt32(0)))
						{
							lcList[reader.GetInt32(0)].pagesPerDay = reader.GetInt32(1);
						}
					}
				}
			}

			// A calendar day for today that loads and is Disabled counts as vacation. Both
			// repetition queries are then skipped, and scheduledRepetitions and leftRepetitions
			// keep their initial values.
			var vacCache = new EntityCalendarDay();
			bool isVacation = (vacCache.Load(userId, DateInDays.Today) && vacCache.Disabled);
			if (!isVacation)
			{
				// ScheduledRepetitions counts, for ACTIVE courses only, the repetitions that are
				// not dismissed and are either due by today or were already done today. Pages
				// first learned today are left out by LP.Date < $Today. So a page introduced today
				// adds to todayDonePages but not to this count.
				db.PrepareQuery(
   @"
	 SELECT R.CourseId, Count(R.CourseId) AS 'ScheduledRepetitions'
		FROM LearnedCourses LC, Pages AS P, Repetitions R, LearnedPages LP
		WHERE LC.UserId = $UserId
		    AND LC.Status = $Status
		    AND P.CourseId = LC.CourseId
		    AND NOT P.Disabled
		    AND R.UserId = LC.UserId
		    AND R.CourseId = LC.CourseId
		    AND R.PageNumber = P.Number
		    AND (R.NextRepetition <= $Today OR R.LastRepetition = $Today)
		    AND NOT R.Dismissed
		    AND LP.UserId = LC.UserId
		    AND LP.CourseId = LC.CourseId
		    AND LP.PageNumber = R.PageNumber
		    AND LP.Date < $Today
		GROUP BY R.CourseId
		ORDER BY R.CourseId"
				);
				db.AddParam("UserId", userId, DbType.Int32);
				db.AddParam("Status", COURSE_STATUS.ACTIVE, DbType.Int16);
				db.AddParam("Today", DateInDays.Today, DbType.Int32);


                using (var reader = db.ExecuteReader())
				{
					while (reader.Read())
					{
						if (lcList.ContainsKey(reader.GetInt32(0)))
						{
							lcList[reader.GetInt32(0)].scheduledRepetitions = reader.GetInt32(1);
						}
					}
				}
			}

			if (!isVacation)
			{
				// LeftRepetitions counts repetitions due by today, plus those already repeated
				// today that still have an unfinished drill dated today on a page introduced
				// before today. Drills joins by page, so pages without a drill row match only
				// through the NextRepetition branch.
				db.PrepareQuery(
   @"
	SELECT R.CourseId, Count(R.CourseId) AS 'LeftRepetitions'
		FROM LearnedCourses LC, Pages AS P, Repetitions R, LearnedPages LP
			LEFT JOIN Drills D On D.UserId = LC.UserId AND D.CourseId = LC.CourseId AND D.PageNumber = P.Number
		WHERE LC.UserId = $UserId
		    AND LC.Status = $Status
		    AND P.CourseId = LC.CourseId
		    AND NOT P.Disabled
		    AND R.UserId = LC.UserId
		    AND R.CourseId = LC.CourseId
		    AND R.PageNumber = P.Number
		    AND (R.NextRepetition <= $Today OR (R.LastRepetition = $Today AND LP.Date < $Today AND D.Date = $Today AND NOT D.Done))
		    AND NOT R.Dismissed
		    AND LP.UserId = R.UserId
		    AND LP.CourseId = LC.CourseId
		    AND LP.PageNumber = R.PageNumber
	    GROUP BY R.CourseId
	    ORDER BY R.CourseId"
				);
				db.AddParam("UserId", userId, DbType.Int32);
				db.AddParam("Status", COURSE_STATUS.ACTIVE, DbType.Int16);
				db.AddParam("Today", DateInDays.Today, DbType.Int32);


                using (var reader = db.ExecuteReader())
				{
					while (reader.Read())
					{
						if (lcList.ContainsKey(reader.GetInt32(0)))
						{
							// Capped at scheduledRepetitions. Example: 6 left against 4 scheduled
							// gives 4.
							lcList[reader.GetInt32(0)].leftRepetitions = Math.Min(reader.GetInt32(1), lcList[reader.GetInt32(0)].scheduledRepetitions);
						}
					}
				}
			}

			// Closes the provider shared by all the queries above.
			db.Close();

			// The list follows the dictionary's enumeration order; no sorting is applied.
			return lcList.Values.ToList();
		}

		/// <summary>
		/// Single-course summary built from this.lcCollection; it returns null when the course is
		/// unknown. The fields match the list overload, with these differences: trees are loaded
		/// through EntityTreeCollection instead of SQL, every query is filtered by CourseId and
		/// read with a single Read, and performSynchronization is not computed.
		/// </summary>
		public JLearnedCourses GetApiUsersLearnedCourses(int userId, int courseId)
		{
			var lCourse = lcCollection.Get(courseId);
			if (lCourse == null) return null;

			var lcJson = new JLearnedCourses();

			lcJson.id = lCourse.CourseId;
			lcJson.guid = lCourse.Guid;
			lcJson.type = EnumStringConverter.ToString(lCourse.Type);
			lcJson.ownerId = lCourse.OwnerId;
			lcJson.title = lCourse.Title;
			lcJson.titlePrefix = lCourse.TitlePrefix;
			lcJson.titleSubtitle = lCourse.TitleSubtitle;
			lcJson.path = lCourse.Path;
			lcJson.author = lCourse.Author;
			lcJson.rightsOwner = lCourse.RightsOwner;
			lcJson.treeNumber = lCourse.TreeNumber;
			lcJson.version = lCourse.Version.ToString();
			lcJson.createDate = lCourse.CreateDate.ToString();
			lcJson.pagesPerDay = 30; // definise se u santi CourseConfigurationControlleru
			lcJson.selectedUnitNumber = lCourse.SelectedUnitNum;
			lcJson.isPrivateCourse = lCourse.IsPrivate;
			lcJson.isMovieCourse = (lCourse.Type == COURSE_TYPE.MOVIE);
			lcJson.status = EnumStringConverter.ToString(lCourse.Status);
			lcJson.languageSource = DORDANOR.data.Language.ToString(lCourse.LangSource);
			lcJson.languageTaught = DORDANOR.data.Language.ToString(lCourse.LangTaught);
			lcJson.pagesConfiguration = lCourse.CourseDefaultExerciseConfiguration;
			lcJson.logoUrl = getCourseLogoMediaUrl(lCourse);
			lcJson.lastSync = (lCourse.Synchronized != DateTime.MinValue) ? lCourse.Synchronized.ToString() : string.Empty;
			lcJson.courseSize = ctrl.Course.LearnedCourses.storageCtrl.GetArchiveLength(lCourse.CourseId);
            // Set to true without asking the synchronization controller, unlike the list overload.
            lcJson.performSynchronization = true;

            // Loads the course's trees through the entity layer and copies each one; tr.Type is
            // cast to short for the numeric field and converted to a string for its name.
            var trLocal = new EntityTreeCollection(lCourse.CourseId);
			trLocal.Load();
			foreach (var tr in trLocal)
			{
				var tree = new JLearnedCourseTree();

				tree.courseId = tr.CourseId;
				tree.number = tr.Number;
				tree.guid = tr.Guid;
				tree.type = (short)tr.Type;
				tree.typeName = EnumStringConverter.ToString(tr.Type);
				tree.name = tr.Name;
				tree.defaultTree = tr.IsDefault;

				lcJson.trees.Add(tree);
			}   

			var lastPagePos = new EntityTreeNode();
			if (lastPagePos.Load(lCourse.CourseId, lCourse.TreeNumber, lCourse.LastPageNum))
			{
				lcJson.lastPagePosition.courseId = lastPagePos.CourseId;
				lcJson.lastPagePosition.treeNumber = lastPagePos.TreeNumber;
				lcJson.lastPagePosition.pageNumber = lastPagePos.PageNumber;
				lcJson.lastPagePosition.lt = lastPagePos.LT;
				lcJson.lastPagePosition.rt = lastPagePos.RT;
				lcJson.lastPagePosition.depth = lastPagePos.Depth;
			}

			{
				// A provider local to this block. Every query below reuses it, and it is closed at
				// the end of the block.
				var db = Database.GetProvider(); 

				db.PrepareQuery(@"
                                        SELECT CASE WHEN C.Type = $Type
                                                    THEN COUNT(P.CourseId)
                                                    ELSE COUNT(TN.CourseId)
                                               END AS 'AllPages'
                                            FROM Courses C, LearnedCourses LC, Pages P
												  LEFT JOIN TreeNodes TN
												         ON TN.CourseId = LC.CourseId
																AND TN.TreeNumber = LC.TreeNumber
																AND TN.PageNumber = P.Number
																AND TN.Depth >= 2
                                            WHERE LC.CourseId = C.Id
                                                AND LC.UserId = $UserId
                                                AND LC.CourseId = $CourseId
                                                AND P.CourseId = LC.CourseId
                                                AND NOT P.Disabled
                                ");
				db.AddParam("UserId", userId, DbType.Int32);
				db.AddParam("CourseId", lCourse.CourseId, DbType.Int32);
				db.AddParam("Type", COURSE_TYPE.BASE, DbType.Int16);


                using (var reader = db.ExecuteReader())
				{
					// An aggregate query without GROUP BY returns one row even when no page
					// matches. allPages is therefore always set, to 0 when nothing matches.
					if (reader.Read())
					{
						lcJson.allPages = reader.GetInt32(0);
					}
				}

				db.PrepareQuery(@"
                                        SELECT CASE WHEN C.Type = $Type
                                                    THEN COUNT(LP.CourseId)
                                                    ELSE COUNT(TN.CourseId)
                                               END AS 'IntroducedPages'
                                            FROM Courses C, LearnedCourses LC, Pages P, LearnedPages LP
												  LEFT JOIN TreeNodes TN
												         ON TN.CourseId = C.Id
																AND TN.TreeNumber = LC.TreeNumber
																AND TN.PageNumber = LP.PageNumber
																AND TN.Depth >= 2
                                            WHERE C.Id = $CourseId
                                                AND LC.CourseId = C.Id
                                                AND LC.UserId = $UserId
                                                AND P.CourseId = C.Id
                                                AND NOT P.Disabled
                                                AND LP.UserId = LC.UserId
                                                AND LP.CourseId = LC.CourseId
                                                AND LP.PageNumber = P.Number
                                    ");
				db.AddParam("UserId", userId, DbType.Int32);
				db.AddParam("CourseId", lCourse.CourseId, DbType.Int32);
				db.AddParam("Type", COURSE_TYPE.BASE, DbType.Int16);


                using (var reader = db.ExecuteReader())
				{
					if (reader.Read())
					{
						// Capped at allPages from the query just above, so the order of these
						// queries matters here too.
						lcJson.introducedPages = Math.Min(reader.GetInt32(0), lcJson.allPages);
					}
				}

				// This query has GROUP BY LC.CourseId, so no page learned today means no row.
				// todayDonePages then keeps its initial value.
				db.PrepareQuery(@"
					SELECT CASE WHEN C.Type = $Type
                                THEN COUNT(P.CourseId)
                                ELSE COUNT(TN.CourseId)
                           END AS 'TodayDonePages'
						FROM Courses C, LearnedCourses LC, Pages P, LearnedPages LP 
						    LEFT JOIN Repetitions R 
						           ON R.UserId = LC.UserId
						          AND R.CourseId = LC.CourseId
						          AND R.PageNumber = LP.PageNumber
						    LEFT JOIN TreeNodes TN
						           ON TN.CourseId = C.Id
						          AND TN.TreeNumber = LC.TreeNumber
						          AND TN.PageNumber = P.Number
						          AND TN.Depth >= 2
						WHERE C.Id = $CourseId
						    AND LC.CourseId = C.Id 
						    AND LC.UserId = $UserId 
						    AND P.CourseId = LC.CourseId 
						    AND P.Number = LP.PageNumber
						    AND NOT P.Disabled
						    AND LP.UserId = LC.UserId
						    AND LP.CourseId = LC.CourseId
						    AND LP.Date = $Today
						    AND (R.Dismissed IS NULL OR NOT R.Dismissed)
						GROUP BY LC.CourseId
					");
				db.AddParam("UserId", userId, DbType.Int32);
				db.AddParam("CourseId", lCourse.CourseId, DbType.Int32);
				db.AddParam("Today", DateInDays.Today, DbType.Int32);
				db.AddParam("Type", COURSE_TYPE.BASE, DbType.Int16);


                using (var reader = db.ExecuteReader())
				{
					if (reader.Read())
					{
						// Capped at introducedPages, keeping todayDonePages no greater than
						// introducedPages and allPages.
						lcJson.todayDonePages = Math.Min(reader.GetInt32(0), lcJson.introducedPages);
					}
				}

				db.PrepareQuery(@"
                                        SELECT PagesPerDay
                                        FROM LearnedCoursesConfiguration
                                        WHERE CourseId = $CourseId 
                                ");
				db.AddParam("CourseId", lCourse.CourseId, DbType.Int32);

                using (var reader = db.ExecuteReader())
				{
					// Without a configuration row for the course, pagesPerDay keeps the value 30
					// set above.
					if (reader.Read())
					{
						lcJson.pagesPerDay = reader.GetInt32(0);
					}
				}

                // Same vacation test as the list overload. A disabled calendar day for today skips
                // both repetition counts.
                var vacCache = new EntityCalendarDay();
				bool isVacation = (vacCache.Load(userId, DateInDays.Today) && vacCache.Disabled);
                if (!isVacation)
				{
				   // Same ScheduledRepetitions rule as the list query, narrowed to one course. It
				   // has no GROUP BY, so it returns one row even when the count is 0.
				   db.PrepareQuery(
   @"
		SELECT COUNT(R.CourseId) AS 'ScheduledRepetitions'
			FROM LearnedCourses LC, Pages AS P, Repetitions R, LearnedPages LP
			WHERE LC.CourseId = $CourseId
			    AND LC.UserId = $UserId
			    AND LC.Status = $Status
			    AND P.CourseId = LC.CourseId
			    AND NOT P.Disabled
			    AND R.UserId = LC.UserId
			    AND R.CourseId = LC.CourseId
			    AND R.PageNumber = P.Number
			    AND (R.NextRepetition <= $Today OR R.LastRepetition = $Today)
			    AND NOT R.Dismissed
			    AND LP.UserId = LC.UserId
			    AND LP.CourseId = LC.CourseId
			    AND LP.PageNumber = R.PageNumber
			    AND LP.Date < $Today"
					);
					db.AddParam("UserId", userId, DbType.Int32);
					db.AddParam("CourseId", lCourse.CourseId, DbType.Int32);
					db.AddParam("Status", COURSE_STATUS.ACTIVE, DbType.Int16);
					db.AddParam("Today", DateInDays.Today, DbType.Int32);


                    using (var reader = db.ExecuteReader())
					{
						if (reader.Read())
						{
							lcJson.scheduledRepetitions = reader.GetInt32(0);
						}
					}
				}

                if (!isVacation)
				{
					// Same LeftRepetitions rule as the list query, narrowed to one course and read
					// from its single aggregate row.
					db.PrepareQuery(
   @"
		SELECT COUNT(R.CourseId) AS 'LeftRepetitions'
			FROM LearnedCourses LC, Pages AS P, Repetitions R, LearnedPages LP
				LEFT JOIN Drills D ON D.UserId = LC.UserId AND D.CourseId = LC.CourseId AND D.PageNumber = P.Number
			WHERE LC.UserId = $UserId
			    AND LC.CourseId = $CourseId
			    AND LC.Status = $Status
			    AND P.CourseId = LC.CourseId
			    AND NOT P.Disabled
			    AND R.UserId = LC.UserId
			    AND R.CourseId = LC.CourseId
			    AND R.PageNumber = P.Number
			    AND (R.NextRepetition <= $Today OR (R.LastRepetition = $Today AND LP.Date < $Today AND D.Date = $Today AND NOT D.Done))
			    AND NOT R.Dismissed
			    AND LP.UserId = R.UserId
			    AND LP.CourseId = LC.CourseId
			    AND LP.PageNumber = R.PageNumber"
					);
					db.AddParam("UserId", userId, DbType.Int32);
					db.AddParam("CourseId", lCourse.CourseId, DbType.Int32);
					db.AddParam("Status", COURSE_STATUS.ACTIVE, DbType.Int16);
					db.AddParam("Today", DateInDays.Today, DbType.Int32);


                    using (var reader = db.ExecuteReader())
					{
						if (reader.Read())
						{
							// Capped at scheduledRepetitions. On a vacation day both counts keep
							// their initial values, because neither query runs.
							lcJson.leftRepetitions = Math.Min(reader.GetInt32(0), lcJson.scheduledRepetitions);
						}
					}
                }
                
				db.Close();
			}

			return lcJson;
		}

		/// <summary>
		/// Returns false for an unknown course without touching storage. After a successful archive
		/// move, the entity is reloaded with the given userId and courseId so that its in-memory
		/// fields come from storage again.
		/// </summary>
		public bool PostApiUsersCoursesRelocate(int userId, int courseId, string destDir)
		{
			LearnedCourse lCourse = lcCollection.Get(courseId);
			if (lCourse == null) return false;

			bool success = storageCtrl.MoveArchive(courseId, destDir);

			if (success)
			{
				lCourse.Load(userId, courseId);
			}

			return success;
		}

		/// <summary>
		/// Deletion is passed to the subscribe controller's local reset for the user and guid.
		/// </summary>
		public void DeleteApiLearnedCourses(int userId, string guid)
		{
			subscribeCtrl.ResetLocalCourse(userId, guid);
		}

		/// <summary>
		/// An unknown guid returns null. Otherwise the reset is sent through SyroTroProxy with the
		/// stored course's UserId and Guid and the current user's session id, and a fresh summary
		/// from the single-course overload is returned. The userId parameter is not used.
		/// </summary>
		public JLearnedCourses PostApiUsersLearnedCoursesReset(int userId, string guid)
		{
			var lCourse = lcCollection.Get(guid);
			if (lCourse == null) return null;

			SyroTroProxy.PostApiUsersLearnedCoursesReset(lCourse.UserId, lCourse.Guid, this.ctrl.User.Current.SessionId);

			return GetApiUsersLearnedCourses(lCourse.UserId, lCourse.CourseId);
		}

		public void PutApiUsersLearnedCourses(int userId, int courseId, int selectedUnitNumber)
		{
			// Unit numbers of zero or less are ignored. A change is saved only when the number
			// differs from the stored one, and LearnedCourseModified is then stamped with local
			// time.
			if (selectedUnitNumber <= 0) return;

			var lc = lcCollection.Get(courseId);
			if (lc != null && lc.SelectedUnitNum != selectedUnitNumber)
			{
				lc.SelectedUnitNum = selectedUnitNumber;
				lc.LearnedCourseModified = DateTime.Now;
				lc.Update();
			}
		}

		/// <summary>
		/// Menja TOC na naucenom kursu sa kojeg se uci.
		/// </summary>
		/// <param name="userId">ID korisnika</param>
		/// <param name="guid">GUID kursa</param>
		/// <param name="treeNumber">Broj (id) TOC-a koji se postavlja.</param>
		public void PutApiUsersLearnedCoursesTrees(int userId, string guid, short treeNumber)
		{
			// Non-positive user ids or tree numbers are ignored before any lookup takes place.
			if (userId <= 0 || treeNumber <= 0) return;

			var lc = lcCollection.Get(guid);
			if (lc == null) return;
			if (lc.TreeNumber == treeNumber) return; // trenutni TOC == postojeci

            // The tree is switched only if a tree with that number loads for this course. An
            // unknown number leaves the course as it was.
            EntityTree toc = new EntityTree();
			if (toc.Load(lc.CourseId, treeNumber))
			{
				lc.TreeNumber = treeNumber;
				lc.LearnedCourseModified = DateTime.Now;
				lc.Update();
			}
		}

		#region HELPERS
		/// <summary>
		/// Routing rule: a course not in the collection gives null; a private BASE course goes to
		/// the knowledge-base controller; any other private course goes to the private controller;
		/// every non-private course goes to the public controller, whatever its type. Example:
		/// IsPrivate = false with Type = BASE still goes to publicCourseCtrl.
		/// </summary>
		private ILearnedCourseController getLearnedCourseController(int courseId)
		{
			var lc = lcCollection.Get(courseId);
			if (lc == null) return null;

			if (lc.IsPrivate)
			{
				if (lc.Type == COURSE_TYPE.BASE)
					return knowledgeBaseCourseCtrl;
				return privateCourseCtrl;
			}

			return publicCourseCtrl;
		}

		/// <summary>
		/// Builds the logo URL and may write to the course. BASE courses and a null course give an
		/// empty string. When Logo is empty and storage holds "logo.jpg" for the course, that name
		/// is saved to the entity before the path is built. Otherwise the stored Logo value, empty
		/// or not, goes to GetMediaPath unchanged.
		/// </summary>
		private string getCourseLogoMediaUrl(LearnedCourse lc)
		{
			if (lc == null) return string.Empty;
			if (lc.Type == COURSE_TYPE.BASE) return string.Empty;

			if (lc.Logo == string.Empty)
			{
				if (storageCtrl.FileExists(lc.CourseId, "logo.jpg"))
				{
					lc.Logo = "logo.jpg";
					lc.Update();
				}
			}

			return CourseFilesPathHelper.GetMediaPath(lc.CourseId, lc.Logo);
		}
		#endregion

		/// <summary>
		/// Disposes only the three routed controllers, each after a null check; the other
		/// sub-controllers and the collection are left untouched.
		/// </summary>
		public void Dispose()
		{
			if (publicCourseCtrl != null) this.publicCourseCtrl.Dispose();
			if (privateCourseCtrl != null) this.privateCourseCtrl.Dispose();
			if (knowledgeBaseCourseCtrl != null) this.knowledgeBaseCourseCtrl.Dispose();
		}
	}
}
