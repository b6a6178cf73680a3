/*
 * Serves page reads, listings, edits, deletions and media uploads for knowledge base courses,
 * which are learned courses whose type is BASE. It works on the Pages, PagesContent, LearnedPages,
 * Drills and Repetitions tables through the shared database provider. Reads first check that the
 * course is among the user's learned courses, then map query rows to JSON objects. The next-page
 * lookup tries a chain of queries and hands the first page number found to the single-page read.
 * Writes change entity rows and, for each media file added or removed, upsert a synchronization
 * file record marking it added or removed. Searching goes to a dedicated search controller kept on
 * the same user.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using DORDANOR.Controllers.Course.Learn;
using DORDANOR.Controllers.Course.Search;
using DORDANOR.data.course;
using DORDANOR.data.course.items;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Utils;
using DORDANOR.Utils.Converters;

namespace DORDANOR.Controllers.Course
{
	/// <summary>
	/// Page controller for knowledge base courses. New pages can be created here, and edits and
	/// deletes accept only courses whose type is BASE.
	/// </summary>
	public class KnowledgeBaseCoursePagesController : CoursePagesController
	{
		/// <summary>
		/// Search helper built from the same main controller. SwitchUser keeps its user in step
		/// with this controller's user.
		/// </summary>
		private KnowledgeBasePagesSearchController searchCtrl;

		public KnowledgeBaseCoursePagesController(MainController ctrl) : base(ctrl)
		{
			searchCtrl = new KnowledgeBasePagesSearchController(ctrl);
		}

		/// <summary>
		/// Switches both the base controller and the search helper, so searches run for the same
		/// user as page operations.
		/// </summary>
		public override void SwitchUser(int userId)
		{
			base.SwitchUser(userId);
			searchCtrl.SwitchUser(userId);
		}

		/// <summary>
		/// Returns null when the course is not among the user's learned courses. Otherwise it
		/// builds the page from one joined Pages/PagesContent row plus the course's stored file
		/// list. If no row matches, only course id, number, background and files are filled in.
		/// </summary>
		public override JPageXml GetApiUsersCoursesPagesPage(int userId, int courseId, int pageNum, string mode)
		{
			if (ctrl.Course.LearnedCourses.LcCollection.Get(courseId) == null)
				return null;

			JPageXml result = new JPageXml();
			result.courseId = courseId;
			result.number = pageNum;
			result.background = string.Empty;

			var provider = Database.GetProvider();

			provider.PrepareQuery(
				"SELECT P.Modified, P.Name, P.Type, P.Tag, P.Keywords, P.Disabled, P.ContentType, " +
				"PC.LessonTitle, PC.ChapterTitle, PC.QuestionTitle, PC.Question, PC.Answer " +
				"FROM Pages P, PagesContent PC " +
				"WHERE P.CourseId = $CourseId " +
				"  AND P.Number = $Number " +
				"  AND PC.CourseId = P.CourseId " +
				"  AND PC.PageNumber = P.Number");
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("Number", pageNum, DbType.Int32);

			using (IDataReader reader = provider.ExecuteReader())
			{
				if (reader.Read())
				{
					// The position is built from the page's modified time in whole seconds and
					// that value plus one, at depth 3. For example, modified 1000 gives 1001 and
					// 1000.
					var unixModified = (int) reader.GetDateTime(0).ToUnixTimeStamp();
					var unixIntroduction = unixModified + 1;
					result.position = new JPosition(unixIntroduction, unixModified, 3);
					result.name = reader.GetString(1);
					// Stored small integers are cast to the item enums and then turned into their
					// string forms.
					result.type = ItemType.ToString((ITEM_TYPE) reader.GetInt16(2));
					result.tags = ItemTag.ToString((ITEM_TAG) reader.GetInt16(3));
					result.keywords = reader.GetString(4);
					result.disabled = reader.GetBoolean(5);
					result.contentType = ItemContentType.ToString((CONTENT_TYPE) reader.GetInt16(6));

					result.data.lessonTitle = reader.GetString(7);
					result.data.chapterTitle = reader.GetString(8);
					result.data.questionTitle = reader.GetString(9);
					result.data.question = reader.GetString(10);
					result.data.answer = reader.GetString(11);
				}
			}

			// Each stored file path for the page is turned into a media path and added, whether or
			// not a page row was found.
			foreach (string path in this.ctrl.Course.LearnedCourses.Storage.GetFileList(courseId, pageNum))
			{
				result.files.Add(CourseFilesPathHelper.GetMediaPath(courseId, path));
			}

			return result;
		}

		/// <summary>
		/// Lists enabled pages modified strictly between the lt and rt timestamps. Each page is
		/// flagged for this user's pending drill today, due repetition, dismissed repetition and
		/// introduction date.
		/// </summary>
		public override List<JCoursePage> GetApiUsersLearnedCoursesPages(int userId, int courseId, int lt, int rt)
		{
			if (ctrl.Course.LearnedCourses.LcCollection.Get(courseId) == null)
				return null;

			var result = new List<JCoursePage>();
			var today = DateInDays.Today;
			var dtFrom = lt.ToDateTime();
			var dtTo = rt.ToDateTime();
			var provider = Database.GetProvider();

			// LEFT JOINs keep pages that have no learning rows, and IFNULL turns their missing
			// flags and date into 0. Rows with IsDrill 0 sort before drill rows; drill rows sort
			// by counter, then by modified time.
			provider.PrepareQuery(
				"SELECT " +
				"  P.Number, P.Modified, " +

				"  IFNULL(D.PageNumber > 0, 0) AS IsDrill, " +
				"  IFNULL(R.PageNumber > 0, 0) AS IsRepetition, " +
				"  IFNULL(R2.Dismissed, 0) AS IsDismissed, " +

				"  IFNULL(LP.Date, 0) AS IntroducedDate " +

				"FROM Pages P " +

				"  LEFT JOIN LearnedPages LP ON (LP.CourseId = P.CourseId" +
				"  AND LP.PageNumber = P.Number AND LP.UserId = $UserId) " +

				"  LEFT JOIN Drills D ON (D.UserId = $UserId AND D.CourseId = P.CourseId " +
				"AND D.PageNumber = P.Number AND NOT D.Done AND D.Date = $Today) " +

				"  LEFT JOIN Repetitions R ON (R.UserId = $UserId AND R.CourseId = P.CourseId " +
				"AND R.PageNumber = P.Number AND R.NextRepetition <= $Today AND NOT R.Dismissed) " +

				"  LEFT JOIN Repetitions R2 ON (R2.UserId = $UserId AND R2.CourseId = P.CourseId " +
				"AND R2.PageNumber = P.Number AND R2.Dismissed) " +

				"WHERE P.CourseId = $CourseId " +
				"  AND P.Modified > $DateFrom " +
				"  AND P.Modified < $DateTo " +
				"  AND NOT P.Disabled " +

				"ORDER BY IsDrill, D.Counter, P.Modified");

			provider.AddParam("UserId", userId, DbType.Int32);
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("DateFrom", dtFrom, DbType.DateTime);
			provider.AddParam("DateTo", dtTo, DbType.DateTime);
			provider.AddParam("Today", today, DbType.Int32);

			using (IDataReader reader = provider.ExecuteReader())
			{
				while (reader.Read())
				{
					var page = new JCoursePage();
					page.courseId = courseId;
					page.number = reader.GetInt32(0);

					// Seconds since DateInDays.ZeroDate give lt, with rt one more and depth 3, so
					// each page spans one second.
					var unix = new TimeSpan((reader.GetDateTime(1)).Ticks - DateInDays.ZeroDate.Ticks).TotalSeconds;
					page.lt = (int)unix;
					page.rt = page.lt + 1;
					page.depth = 3;

					page.drill = reader.GetBoolean(2);
					page.repetition = reader.GetBoolean(3);
					page.dismissed = reader.GetBoolean(4);

					// IntroducedDate is the LearnedPages day value, or 0 when the page was never
					// introduced. Equality with today marks a page introduced today.
					int introDate = reader.GetInt32(5);

					page.introduced = introDate > 0;
					page.introducedToday = introDate == today;

					// Mode choice: a page not yet introduced gives NEW_MATERIAL. Introduced pages
					// take REPETITONS before DRILLS, then NONE. For example, introduced with drill
					// true and repetition false gives DRILLS.
					if (page.introduced)
					{
						if (page.repetition)
						{
							page.mode = LearnMode.ToString(LEARN_MODE.REPETITONS);
						}
						else if (page.drill)
						{
							page.mode = LearnMode.ToString(LEARN_MODE.DRILLS);
						}
						else
						{
							page.mode = LearnMode.ToString(LEARN_MODE.NONE);
						}
					}
					else
					{
						page.mode = LearnMode.ToString(LEARN_MODE.NEW_MATERIAL);
					}

					result.Add(page);
				}
			}

			provider.Close();

			return result;
		}

		/// <summary>
		/// Finds the next page to show by trying up to four queries in turn. Each query runs only
		/// while the page number is still 0, and the first nonzero number is loaded through
		/// GetApiUsersCoursesPagesPage.
		/// </summary>
		public override JPageXml GetApiUsersCoursesPagesNext(int userId, int courseId, int fromLT)
		{
			if (ctrl.Course.LearnedCourses.LcCollection.Get(courseId) == null)
				return null;

			int nextPageNumber = 0;
			var provider = Database.GetProvider();

			// A positive fromLT selects the earliest enabled, not yet learned page modified after
			// that time.
			if (fromLT > 0)
			{
				//next element after LT computedPageId, because we know the last poll time
				var modifiedFrom = fromLT.ToDateTime();

				provider.PrepareQuery(
					"SELECT P.Number " +
					"FROM LearnedCourses LC, Pages P " +
					"  LEFT JOIN LearnedPages LP ON LP.UserId = LC.UserId AND LP.CourseId = LC.CourseId AND LP.PageNumber = P.Number " +
					"WHERE LC.UserId = $UserId " +
					"  AND LC.CourseId = $CourseId " +
					"  AND P.CourseId = LC.CourseId " +
					"  AND NOT P.Disabled " +
					"  AND LP.UserId IS NULL " +
					"  AND P.Modified > $From " +
					"ORDER BY P.Modified " +
					"LIMIT 1");
				provider.AddParam("UserId", userId, DbType.Int32);
				provider.AddParam("CourseId", courseId, DbType.Int32);
				provider.AddParam("From", modifiedFrom, DbType.DateTime);

				nextPageNumber = provider.ExecuteInt();
			}

			if (nextPageNumber == 0)
			{
				//next element after LastPageNum, because it has been already introduced, but we don't know the last poll time
				provider.PrepareQuery(
					"SELECT P.Number " +
					"FROM LearnedCourses LC, Pages P " +
					"  LEFT JOIN LearnedPages LP ON LP.UserId = LC.UserId AND LP.CourseId = LC.CourseId AND LP.PageNumber = P.Number " +
					"  LEFT JOIN Pages LAST ON LAST.CourseId = LC.CourseId AND LAST.Number = LC.LastPageNum " +
					"WHERE LC.UserId = $UserId " +
					"  AND LC.CourseId = $CourseId " +
					"  AND P.CourseId = LC.CourseId " +
					"  AND NOT P.Disabled " +
					"  AND LP.UserId IS NULL " +
					"  AND P.Modified > LAST.Modified " +
					"ORDER BY P.Modified " +
					"LIMIT 1");
				provider.AddParam("UserId", userId, DbType.Int32);
				provider.AddParam("CourseId", courseId, DbType.Int32);

				nextPageNumber = provider.ExecuteInt();
			}
		
			if (nextPageNumber == 0)
			{
				//any not learned yet, useful when when courses were (re)created in recent learning session. the course is latest by introduction date
				provider.PrepareQuery(
					"SELECT P.Number " +
					"FROM LearnedCourses LC, Pages P " +
					"  LEFT JOIN LearnedPages LP ON LP.UserId = LC.UserId AND LP.CourseId = LC.CourseId AND LP.PageNumber = P.Number " +
					"WHERE LC.UserId = $UserId " +
					"  AND LC.CourseId = $CourseId " +
					"  AND P.CourseId = LC.CourseId " +
					"  AND NOT P.Disabled " +
					"  AND LP.UserId IS NULL " +
					"ORDER BY P.Modified " +
					"LIMIT 1");
				provider.AddParam("UserId", userId, DbType.Int32);
				provider.AddParam("CourseId", courseId, DbType.Int32);

				nextPageNumber = provider.ExecuteInt();
			}

			//drill the last intrduced today
			if (nextPageNumber == 0)
			{
				//next drill element after today
				provider.PrepareQuery(
					"SELECT D.PageNumber " +
					"FROM Drills D, Pages P " +
					"  LEFT JOIN LearnedPages LP ON LP.UserId = D.UserId AND LP.CourseId = D.CourseId AND LP.PageNumber = D.PageNumber " +
  					"  WHERE D.CourseId = P.CourseId " +
  					"  AND D.PageNumber = P.Number " +
  					"  AND NOT P.Disabled " +
  					"  AND D.UserId = $UserId " +
  					"  AND D.CourseId = $CourseId " +
  					"  AND NOT D.Done " +
  					"  AND D.Date = $Today " +
  					"  AND LP.Date = D.Date " +  //introduced today
					" ORDER BY D.Counter, P.Modified " + // drill less introduced first, then first introduced
					"LIMIT 1");
				
				provider.AddParam("UserId", userId, DbType.Int32);
				provider.AddParam("CourseId", courseId, DbType.Int32);
				provider.AddParam("Today", DateInDays.Today, DbType.Int32);

				nextPageNumber = provider.ExecuteInt();
			}
	
			// A number of 0 or below after all queries means nothing is left to learn or drill, so
			// null is returned.
			if (nextPageNumber <= 0)
			{
				return null;
			}

			return GetApiUsersCoursesPagesPage(userId, courseId, nextPageNumber, String.Empty);
		}

		public override JPagesSearch GetApiUsersCoursesPagesSearch(int userId, int courseId, string phrase, int limit, int offset, 
			string lang, bool matchcase, bool wholewords)
		{
			return searchCtrl.Search(userId, courseId, phrase, limit, offset, lang, matchcase, wholewords);
		}

		/// <summary>
		/// Creates a page in the user's knowledge base course, subscribing an empty one when none
		/// exists. Empty data or content type returns null, and only the JSON content type inserts
		/// anything; other types return null.
		/// </summary>
		public override JPageNewContent PostApiUsersPages(int userId, string pageData, string contentType)
		{
			if ((string.IsNullOrEmpty(pageData)) || string.IsNullOrEmpty(contentType))
			{
				return null;
			}

			//page create only possible in the current knowledge base
			var kbc = ctrl.Course.LearnedCourses.LcCollection.GetKnowledgeBaseCourse() ?? 
			          ctrl.Course.LearnedCourses.Subscribe.SubscribeEmptyKnowledgeBaseCourse();
		
			if (kbc == null)
				return null;

			JPageNewContent result = null;

			if (ItemContentType.FromString(contentType) == CONTENT_TYPE.JSON)
			{
				var page = Json.FromString<JPageNew>(pageData);
				result = insertJsonPage(userId, kbc.CourseId, page);
			}

			//activate the course once a page has been added
			if ((result != null) && (kbc.Status == COURSE_STATUS.INACTIVE))
			{
				kbc.Status = COURSE_STATUS.ACTIVE;
				kbc.LearnedCourseModified = DateTime.Now;
				kbc.Update();
			}

			return result;
		}

		/// <summary>
		/// Replaces the question and answer of an existing page in a BASE-type learned course.
		/// Returns null for empty input, a missing course or page content, a non-JSON content type,
		/// unparsable JSON or a failed update. On success it returns the course id and page number.
		/// </summary>
		public override JPageNewContent PutApiUsersCoursesPages(int userId, int courseId, int pageNum, 
			string contentType, string pageData)
		{
			if ((string.IsNullOrEmpty(contentType)) ||
			    string.IsNullOrEmpty(pageData))
			{
				return null;
			}

			var lc = ctrl.Course.LearnedCourses.LcCollection.Get(courseId);

			if ((lc == null) ||
			    (lc.Type != COURSE_TYPE.BASE))
			{
				return null;
			}

			var page = new EntityPageContent();

			if (!page.Load(courseId, pageNum))
			{
				return null;
			}

			if (ItemContentType.FromString(contentType) == CONTENT_TYPE.JSON)
			{
				var jp = Json.TryFromString<JPageNew>(pageData);

				if (jp == null)
				{
					return null;
				}

				page.Question = jp.question;
				page.Answer = jp.answer;
				page.Modified = DateTime.Now;
				if (page.Update())
				{
					return new JPageNewContent
					{
						courseId = courseId,
						pageNumber = pageNum
					};
				}
			}

			return null;
		}

		/// <summary>
		/// Soft-deletes a page of a BASE-type course: the page row is kept but marked disabled,
		/// which drops it from the listing and next-page queries that filter on NOT P.Disabled.
		/// Returns false for non-positive ids, a wrong course or a missing page.
		/// </summary>
		public override bool DeleteApiUsersCoursesPages(int userId, int courseId, int pageNum)
		{
			if (courseId <= 0 || pageNum <= 0)
				return false;

			var lc = ctrl.Course.LearnedCourses.LcCollection.Get(courseId);
		
			if ((lc == null) ||
			    (lc.Type != COURSE_TYPE.BASE))
			{
				return false;
			}

			var page = new EntityPage();

			if (!page.Load(courseId, pageNum))
			{
				return false;
			}

			//tell the syncher to remove the note
			notesCtrl.DeleteApiUsersCoursesPagesNote(userId, courseId, pageNum);

			var provider = Database.GetProvider();

			// The page update, sync records and file row deletions commit together. Any exception
			// rolls them back and is rethrown, and the provider is closed either way.
			try
			{
				provider.BeginTransaction();
				page.Disabled = true;
				page.Modified = DateTime.Now;
				page.Update();

				//tell the syncher to remore the attached page files
				foreach (var attachedFile in getPageFiles(courseId, pageNum))
				{
					// Paths look like "media/<page><mediaId>.<ext>".
					var match = Regex.Match(attachedFile.Path, @"^media/" + pageNum + @"(.+)\.");
					// The greedy capture runs to the last dot: for page 7, "media/7abc.png" gives
					// "abc". A path that does not match gives an empty media id.
					var mediaId = match.Success ? match.Groups[1].Value : string.Empty;

					// Upserts the sync record keyed by course and path, flagged removed and not
					// added: an existing record is updated, otherwise a new one is inserted.
					var syncRecord = new EntitySynchronizationFile();
					var syncRecordExists = syncRecord.Load(courseId, attachedFile.Path);
					syncRecord.CourseId = courseId;
					syncRecord.Url = attachedFile.Path;
					syncRecord.Type = COURSE_FILE_TYPE.PAGE_MEDIA;
					syncRecord.PageNumber = pageNum;
					syncRecord.Hash = attachedFile.Hash;
					syncRecord.Length = attachedFile.Length;
					syncRecord.MediaId = mediaId;
					syncRecord.Removed = true;
					syncRecord.Added = false;
					syncRecord.Modified = DateTime.Now;
					if (syncRecordExists)
					{
						syncRecord.Update();
					}
					else
					{
						syncRecord.Insert();
					}

					// The course file row is deleted only after its removal has been recorded for
					// sync.
					attachedFile.Delete();
				}

				provider.CommitTransaction();
				return true;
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
		/// Saves uploaded media for a page of a BASE-type course and records it for sync. An empty
		/// name, media id or byte array, or a media id with characters invalid in file names,
		/// returns false.
		/// </summary>
		public override bool PutApiUsersCoursesPagesFiles(int userId, int courseId, int pageNum, string mediaId,
			string fileName, byte[] bytes)
		{
			if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(mediaId) || bytes == null || bytes.Length == 0)
			{
				return false;
			}

			//media id becomes part of a single file name inside the media subdir
			if (mediaId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
			{
				return false;
			}

			var lc = ctrl.Course.LearnedCourses.LcCollection.Get(courseId);

			if ((lc == null) ||
			    (lc.Type != COURSE_TYPE.BASE))
			{
				return false;
			}

			//compose full path and add media subdir to all attached files
			//page number will the be used to find media deleted when page deleted
			var path = string.Format("media/{0}{1}{2}", pageNum, mediaId, Path.GetExtension(fileName));

			// Path example: page 7, media id "abc" and file "photo.png" give "media/7abc.png", and
			// a file name without an extension adds nothing after the id. A storage failure
			// returns false before any sync record is written.
			if (!ctrl.Course.LearnedCourses.Storage.SaveFile(courseId, pageNum, bytes, path))
			{
				return false;
			}

			// Hash and length come from the uploaded bytes. The record is upserted as added and
			// not removed, and the method returns the update or insert result.
			var syncRecord = new EntitySynchronizationFile();
			var syncRecordExists = syncRecord.Load(courseId, path);
			syncRecord.CourseId = courseId;
			syncRecord.Url = path;
			syncRecord.Type = COURSE_FILE_TYPE.PAGE_MEDIA;
			syncRecord.PageNumber = pageNum;
			syncRecord.Hash = MD5Helper.ComputeMD5HashString(bytes);
			syncRecord.Length = bytes.Length;
			syncRecord.MediaId = mediaId;
			syncRecord.Removed = false;
			syncRecord.Added = true;
			syncRecord.Modified = DateTime.Now;
			if (syncRecordExists)
			{
				return syncRecord.Update();
			}

			return syncRecord.Insert();
		}

		/// <summary>
		/// Removes one media file of a BASE-type page. It rebuilds the stored path from the page
		/// number and the media id taken from fileName, loads the file row and removes it from
		/// storage. It then upserts a removed sync record carrying the row's hash and length.
		/// </summary>
		public override bool DeleteApiUsersCoursesPagesFiles(int userId, int courseId, int pageNum, string fileName)
		{
			if (courseId <= 0 || pageNum <= 0 || string.IsNullOrEmpty(fileName))
				return false;

			var lc = ctrl.Course.LearnedCourses.LcCollection.Get(courseId);

			if ((lc == null) ||
			    (lc.Type != COURSE_TYPE.BASE))
			{
				return false;
			}

			//extact mediaId from fileName
			var match = Regex.Match(fileName, @"(?<!\d)" + pageNum + @"(.+)\.");
			// The lookbehind stops the page number from matching right after another digit. For
			// page 7, "7abc.png" gives "abc", while "17abc.png" gives no match, an empty media id
			// and the url "media/7.png".
			var mediaId = match.Success ? match.Groups[1].Value : string.Empty;

			var url = string.Format("media/{0}{1}{2}", pageNum, mediaId, Path.GetExtension(fileName));

			var cf = new EntityCourseFile();

			// A missing file row returns false before storage or sync records are touched.
			if (!cf.Load(courseId, url))
			{
				return false;
			}

			if (!ctrl.Course.LearnedCourses.Storage.RemoveFile(courseId, cf.Path))
			{
				return false;
			}

			var syncRecord = new EntitySynchronizationFile();
			var syncRecordExists = syncRecord.Load(courseId, url);
			syncRecord.CourseId = courseId;
			syncRecord.Url = url;
			syncRecord.Type = COURSE_FILE_TYPE.PAGE_MEDIA;
			syncRecord.PageNumber = pageNum;
			syncRecord.MediaId = mediaId;
			syncRecord.Hash = cf.Hash;
			syncRecord.Length = cf.Length;
			syncRecord.Added = false;
			syncRecord.Removed = true;
			syncRecord.Modified = DateTime.Now;
			if (syncRecordExists)
			{
				return syncRecord.Update();
			}

			return syncRecord.Insert();
		}

		/// <summary>
		/// Inserts a page and its content under a random unused page number in one transaction,
		/// then returns the course id and that number. Non-positive ids or a null page give null.
		/// </summary>
		private JPageNewContent insertJsonPage(int userId, int courseId, JPageNew page)
		{
			if (userId <= 0 || courseId <= 0 || page == null)
				return null;

			//find for a unique page number, feel safe
			var rand = new Random();
			// Random.Next excludes its upper bound, so numbers fall in 1 to int.MaxValue - 1.
			// Drawing repeats while a page with that number already loads for the course.
			var pageNumber = rand.Next(1, int.MaxValue);

			var entPage = new EntityPage();
			while (entPage.Load(courseId, pageNumber))
			{
				pageNumber = rand.Next(1, int.MaxValue);
			}

			entPage.CourseId = courseId;
			entPage.Number = pageNumber;
			// For example, number 42 gives the name "Page 42". New pages are JSON repeatable
			// exercises with no keywords.
			entPage.Name = $"Page {pageNumber}";
			entPage.ContentType = CONTENT_TYPE.JSON;
			entPage.Type = ITEM_TYPE.EXERCISE_REPEATIBLE;
			entPage.Keywords = string.Empty;
			entPage.Modified = DateTime.Now;

			var entPageContent = new EntityPageContent();
			entPageContent.CourseId = entPage.CourseId;
			entPageContent.PageNumber = entPage.Number;
			entPageContent.Question = page.question;
			entPageContent.Answer = page.answer;
			// The content row takes the page's Modified value, so both rows carry the same time.
			entPageContent.Modified = entPage.Modified;

			var provider = Database.GetProvider();

			// Both inserts commit together. An exception rolls back and is rethrown, and the
			// provider is closed in every case.
			try
			{
				provider.BeginTransaction();

				entPage.Insert();
				entPageContent.Insert();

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

			return new JPageNewContent
			{
				courseId = courseId,
				pageNumber = pageNumber
			};
		}
	}
}
