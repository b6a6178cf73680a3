/*
 * Handles page edits, deletions and media files for private courses, accepting only learned
 * courses whose IsPrivate flag is set, and refuses page creation outright. Edits replace a page's
 * question and answer from JSON. Deletion disables the page and, in one transaction, records each
 * attached file as removed for sync before deleting its row. Media paths carry the page number
 * padded to five digits, and the same padded form is used to rebuild and parse paths on delete.
 * Searching goes to a dedicated search controller kept on the same user.
 */
using System;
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
	/// Page controller for private courses. Every write first checks that the learned course exists
	/// and is private.
	/// </summary>
	public class PrivateCoursePagesController : CoursePagesController
	{
		/// <summary>
		/// Search helper that SwitchUser keeps on the same user as this controller.
		/// </summary>
		private PrivateCoursePagesSearchController searchCtrl;

		public PrivateCoursePagesController(MainController ctrl) : base(ctrl)
		{
			searchCtrl = new PrivateCoursePagesSearchController(ctrl);
		}

		public override void SwitchUser(int userId)
		{
			base.SwitchUser(userId);
			searchCtrl.SwitchUser(userId);
		}

		public override JPagesSearch GetApiUsersCoursesPagesSearch(int userId, int courseId, string phrase, int limit, int offset, 
			string lang, bool matchcase, bool wholewords)
		{
			return searchCtrl.Search(userId, courseId, phrase, limit, offset, lang, matchcase, wholewords);
		}

		public override JPageNewContent PostApiUsersPages(int userId, string pageData, string contentType)
		{
			//we cannot create a course page in the private course
			return null;
		}

		/// <summary>
		/// Same flow as the knowledge base edit, except the course must be private. Returns null
		/// for empty input, a missing course or content, a non-JSON type, bad JSON or a failed
		/// update.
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
			    (!lc.IsPrivate))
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
		/// Returns false for non-positive ids, a non-private course or a missing page. Otherwise it
		/// disables the page rather than removing it. The sync records and file row deletions are
		/// committed together, and on error they are rolled back and the exception is rethrown.
		/// </summary>
		public override bool DeleteApiUsersCoursesPages(int userId, int courseId, int pageNum)
		{
			if (courseId <= 0 || pageNum <= 0)
			{
				return false;
			}

			var lc = ctrl.Course.LearnedCourses.LcCollection.Get(courseId);
		
			if ((lc == null) ||
			    (!lc.IsPrivate))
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

			try
			{
				provider.BeginTransaction();
				page.Disabled = true;
				page.Modified = DateTime.Now;
				page.Update();

				//tell the syncher to remore the attached page files
				foreach (var attachedFile in getPageFiles(courseId, pageNum))
				{
					// \d{5} takes the five-digit padded page prefix, e.g. "media/00007abc.png"
					// gives "abc".
					var match = Regex.Match(attachedFile.Path, @"^media/\d{5}(.+)\.");
					var mediaId = match.Success ? match.Groups[1].Value : string.Empty;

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
		/// Rejects empty inputs and media ids with characters invalid in file names. It then saves
		/// the file to storage and upserts an added sync record hashed from the bytes.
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
			    (!lc.IsPrivate))
			{
				return false;
			}

			//compose full path and add media subdir to all attached files
			//page number will the be used to find media deleted when page deleted
			var path = $"media/{pageNum:00000}{mediaId}{Path.GetExtension(fileName)}";

			// The format pads the page number to at least five digits: page 7, media id "abc" and
			// file "a.png" give "media/00007abc.png".
			if (!ctrl.Course.LearnedCourses.Storage.SaveFile(courseId, pageNum, bytes, path))
			{
				return false;
			}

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

		public override bool DeleteApiUsersCoursesPagesFiles(int userId, int courseId, int pageNum, string fileName)
		{
			if (courseId <= 0 || pageNum <= 0 || string.IsNullOrEmpty(fileName))
				return false;

			var lc = ctrl.Course.LearnedCourses.LcCollection.Get(courseId);

			if ((lc == null) ||
			    (!lc.IsPrivate))
			{
				return false;
			}

			//extact mediaId from fileName
			var match = Regex.Match(fileName, @"\d{5}(.+)\.");
			// For "00007abc.png" the capture is "abc". A name without five digits, then text, then
			// a dot gives an empty media id.
			var mediaId = match.Success ? match.Groups[1].Value : string.Empty;

			// The url is rebuilt in the padded form whatever page prefix fileName had, so only the
			// media id and extension are taken from fileName.
			var url = $"media/{pageNum:00000}{mediaId}{Path.GetExtension(fileName)}";

			var cf = new EntityCourseFile();

			// A missing file row or a failed storage removal returns false with no sync record
			// written.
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
	}
}
