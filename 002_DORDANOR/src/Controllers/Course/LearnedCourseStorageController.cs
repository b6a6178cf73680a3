using System;
using System.Collections.Generic;
using System.IO;
using DORDANOR.Global;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Utils.Files;

namespace DORDANOR.Controllers.Course
{
	/// <summary>
	/// Storages of learned course files.
	/// <para>OS court storages.</para>
	/// </summary>
	public class LearnedCourseStorageController : Controller
	{
		// Storages cache.
		private LearnedCourseStorageCollection cache;
		// Downloaded storages controller.
		private StorageDownloadController downloadCtrl;

		#region Init

		/// <summary>
		/// Wires a fresh storage cache and download controller to the main controller; nothing is
		/// opened until a course id is first asked for.
		/// </summary>
		public LearnedCourseStorageController(MainController ctrl)
			: base(ctrl)
		{
			cache = new LearnedCourseStorageCollection();
			downloadCtrl = new StorageDownloadController(ctrl);
		}

		/// <summary>
		/// Clears every cached storage, so archives of the previous user are never served after a
		/// switch; each is reopened on next use.
		/// </summary>
		public override void SwitchUser(int userId)
		{
			this.userId = userId;
			cache.Clear();
			downloadCtrl.SwitchUser(userId);
		}

		/// <summary>
		/// Opens and caches the storage of every learned course of the current user up front,
		/// creating missing archives as a side effect.
		/// </summary>
		public void PreloadStorages()
		{
			foreach (LearnedCourse lc in ctrl.Course.LearnedCourses.LcCollection) {
				getStorage(lc.CourseId);
			}
		}
		#endregion

		#region Downloads

		/// <summary>
		/// Start async download archive file.
		/// </summary>
		/// <param name="userId"></param>
		/// <param name="courseId"></param>
		/// <returns></returns>
		public bool DownloadStorageAsync(int userId, int courseId)
		{
			return downloadCtrl.StartDownloadStorage(userId, courseId);
		}

		/// <summary>
		/// Get download storage progress
		/// </summary>
		/// <param name="userId"></param>
		/// <param name="courseId"></param>
		/// <returns>
		/// Download storage progress object
		/// in other case returned empty download storage progress object.
		/// </returns>
		public StorageDownloadProgress GetDownloadStorageProgress(int userId, int courseId)
		{
			return downloadCtrl.GetDownloadStorageProgress(userId, courseId);
		}

		/// <summary>
		/// Stop storage download.
		/// </summary>
		/// <param name="userId">User id.</param>
		/// <param name="courseId">Course id.</param>
		public void StopDownloadStorage(int userId, int courseId)
		{
			downloadCtrl.StopDownloadStorage(userId, courseId);
		}
		#endregion

		#region Archive operations

		/// <summary>
		/// Read file from archive.
		/// </summary>
		/// <param name="courseId">Course id.</param>
		/// <param name="fullPath">Full path to file.</param>
		/// <returns>File content as byte array.</returns>
		public Byte[] ReadFileBytes(int courseId, string fullPath)
		{
			// Every archive operation below resolves the storage the same way: a null storage
			// means a non-positive id, an unknown course or an archive whose header guid does not
			// match.
			LearnedCourseStorage s = getStorage(courseId);
			if (s == null) {
				throw new ArgumentNullException("Can not get opened course file: "
				                               + "Incorrect courseId or course is closed!");
			}
			return s.ReadFileBytes(fullPath);
		}

		/// <summary>
		/// Get files list satisfying by start string.
		/// </summary>
		/// <param name="courseId">Course id.</param>
		/// <param name="startWith">Files start with.</param>
		/// <returns></returns>
		public List<string> GetFileList(int courseId, string startWith)
		{
			LearnedCourseStorage s = getStorage(courseId);
			if (s == null) {
				throw new ArgumentNullException("Can not get opened course file: "
				                               + "Incorrect courseId or course is closed!");
			}
			return s.GetFileList(startWith);
		}

		/// <summary>
		/// Get files list satisfying by page number.
		/// </summary>
		/// <param name="courseId">Course id.</param>
		/// <param name="pageNumber">Page number.</param>
		/// <returns></returns>
		public List<string> GetFileList(int courseId, int pageNumber)
		{
			LearnedCourseStorage s = getStorage(courseId);
			if (s == null) {
				throw new ArgumentNullException("Can not get opened course file: "
				                               + "Incorrect courseId or course is closed!");
			}
			return s.GetFileList(pageNumber);
		}

		/// <summary>
		/// Get file list satisfying by page number and start chars.
		/// </summary>
		/// <param name="courseId">Course id.</param>
		/// <param name="pageNumber">Page number.</param>
		/// <param name="startWith">With start.</param>
		/// <returns></returns>
		public List<string> GetFileList(int courseId, int pageNumber, string startWith)
		{
			LearnedCourseStorage s = getStorage(courseId);
			if (s == null) {
				throw new ArgumentNullException("Can not get opened course file: "
				                               + "Incorrect courseId or course is closed!");
			}
			return s.GetFileList(pageNumber, startWith);
		}

		/// <summary>
		/// Copy file from archive and paste it to output stream.
		/// </summary>
		/// <param name="courseId">Course id.</param>
		/// <param name="fullPath">File path inside archive.</param>
		/// <param name="offset">File offset from beginning.</param>
		/// <param name="dest">Output stream.</param>
		/// <returns></returns>
		public bool CopyFile(int courseId, string fullPath, long offset, Stream dest)
		{
			LearnedCourseStorage s = getStorage(courseId);
			if (s == null) {
				throw new ArgumentNullException("Can not get opened course file: "
				                               + "Incorrect courseId or course is closed!");
			}
			return s.CopyFile(fullPath, offset, dest);
		}

		/// <summary>
		/// Copy file from archive to os full path.
		/// </summary>
		/// <param name="courseId">Course id.</param>
		/// <param name="fullPath">Archive path.</param>
		/// <param name="destFilePath">Destination os full path.</param>
		/// <returns>Boolean result.</returns>
		public bool CopyFile(int courseId, string fullPath, string destFilePath)
		{
			LearnedCourseStorage s = getStorage(courseId);
			if (s == null) {
				throw new ArgumentNullException("Can not get opened course file: "
				                               + "Incorrect courseId or course is closed!");
			}
			return s.CopyFile(fullPath, destFilePath);
		}

		/// <summary>
		/// Remove file from archive.
		/// </summary>
		/// <param name="courseId">Course id.</param>
		/// <param name="fullPath">Full path in archive.</param>
		/// <returns>Boolean result.</returns>
		public bool RemoveFile(int courseId, string fullPath)
		{
			LearnedCourseStorage s = getStorage(courseId);
			if (s == null) {
				throw new ArgumentNullException("Can not get opened course file: "
				                               + "Incorrect courseId or course is closed!");
			}
			return s.RemoveFile(fullPath);
		}

		/// <summary>
		/// Save file to archive.
		/// </summary>
		/// <param name="courseId">Course id.</param>
		/// <param name="pageNumber">Page number.</param>
		/// <param name="srcPath">Source os full path.</param>
		/// <param name="destPath">Destination archive path.</param>
		/// <returns>Boolean result.</returns>
		public bool SaveFile(int courseId, int pageNumber, string srcPath, string destPath)
		{
			LearnedCourseStorage s = getStorage(courseId);
			if (s == null) {
				throw new ArgumentNullException("Can not get opened course file: "
				                               + "Incorrect courseId or course is closed!");
			}
			return s.SaveFile(pageNumber, srcPath, destPath);
		}

		/// <summary>
		/// Save file to archive.
		/// </summary>
		/// <param name="courseId">Course id.</param>
		/// <param name="pageNumber">Page number.</param>
		/// <param name="fileBytes">File bytes content.</param>
		/// <param name="destPath">Destination archive path.</param>
		/// <returns>Boolean result.</returns>
		public bool SaveFile(int courseId, int pageNumber, byte[] fileBytes, string destPath)
		{
			LearnedCourseStorage s = getStorage(courseId);
			if (s == null) {
				throw new ArgumentNullException("Can not get opened course file: "
				                               + "Incorrect courseId or course is closed!");
			}
			return s.SaveFile(pageNumber, fileBytes, destPath);
		}

		/// <summary>
		/// Get file md5.
		/// </summary>
		/// <param name="courseId">Course id.</param>
		/// <param name="fullPath">Full path to file.</param>
		/// <returns></returns>
		public string GetFileMD5(int courseId, string fullPath)
		{
			LearnedCourseStorage s = getStorage(courseId);
			if (s == null) {
				throw new ArgumentNullException("Can not get opened course file: "
				                               + "Incorrect courseId or course is closed!");
			}
			return s.GetFileMD5(fullPath);
		}

		/// <summary>
		/// Check file existing.
		/// </summary>
		/// <param name="courseId">Course id.</param>
		/// <param name="fullPath">Full path to file.</param>
		/// <returns></returns>
		public bool FileExists(int courseId, string fullPath)
		{
			LearnedCourseStorage s = getStorage(courseId);
			if (s == null) {
				throw new ArgumentNullException("Can not get opened course file: "
				                               + "Incorrect courseId or course is closed!");
			}
			return s.FileExists(fullPath);
		}

		/// <summary>
		/// Get file length.
		/// </summary>
		/// <param name="courseId">Course id.</param>
		/// <param name="fullPath">Full path to file.</param>
		/// <returns></returns>
		public long GetFileLength(int courseId, string fullPath)
		{
			LearnedCourseStorage s = getStorage(courseId);
			if (s == null) {
				throw new ArgumentNullException("Can not get opened course file: "
				                               + "Incorrect courseId or course is closed!");
			}
			return s.GetFileLength(fullPath);
		}

		/// <summary>
		/// Get total files length.
		/// </summary>
		/// <param name="courseId">Course id.</param>
		/// <returns></returns>
		public long GetTotalFilesLength(int courseId)
		{
			LearnedCourseStorage s = getStorage(courseId);
			if (s == null) {
				throw new ArgumentNullException("Can not get opened course file: "
				                               + "Incorrect courseId or course is closed!");
			}
			return s.GetTotalFilesLength();
		}

		/// <summary>
		/// Get archive length.
		/// </summary>
		/// <param name="courseId">Course id.</param>
		/// <returns></returns>
		public long GetArchiveLength(int courseId)
		{
			LearnedCourseStorage s = getStorage(courseId);
			if (s == null) {
				throw new ArgumentNullException("Can not get opened course file: "
				                               + "Incorrect courseId or course is closed!");
			}
			return s.GetArchiveLength();
		}

		/// <summary>
		/// Reset archive. Remove all content without header.
		/// </summary>
		/// <param name="courseId">Course id.</param>
		public void ResetArchive(int courseId)
		{
			LearnedCourseStorage s = getStorage(courseId);
			if (s == null) {
				throw new ArgumentNullException("Can not get opened course file: "
				                               + "Incorrect courseId or course is closed!");
			}
			s.ResetStorage();
		}

		/// <summary>
		/// Move archive to another directory.
		/// </summary>
		/// <param name="courseId">Course id.</param>
		/// <param name="destDir">Destination directory.</param>
		/// <returns></returns>
		public bool MoveArchive(int courseId, string destDir)
		{
			LearnedCourseStorage s = getStorage(courseId);
			if (s == null) {
				throw new ArgumentNullException("Can not get opened course file: "
				                               + "Incorrect courseId or course is closed!");
			}
			return s.MoveStorage(destDir);
		}

		/// <summary>
		/// Remove archive file.
		/// </summary>
		/// <param name="courseId">Course id.</param>
		public void RemoveArchive(int courseId)
		{
			// Unlike the other operations, an unknown course is silently ignored here.
			LearnedCourseStorage s = getStorage(courseId);
			if (s != null) {
				// Drops the storage from the cache before deleting its file, so later calls do not
				// reuse a storage whose archive is gone.
				cache.Remove(s);
				s.RemoveStorageFile();
			}
		}

		/// <summary>
		/// Switch using archive file.
		/// </summary>
		/// <param name="courseId">Course id.</param>
		/// <param name="newStoragePath">New storage path.</param>
		/// <param name="newStorageFiles">New storage files.</param>
		/// <returns>True if switched successfully, false otherwise.</returns>
		public bool SwitchArchive(int courseId, string newStoragePath, List<EntityCourseFile> newStorageFiles)
		{
			// Returns false instead of throwing when the storage cannot be opened, so callers can
			// treat it as an ordinary failed switch.
			LearnedCourseStorage s = getStorage(courseId);
			if (s == null) {
				return false;
			}
			return s.SwitchStorage(newStoragePath, newStorageFiles);
		}
		#endregion

		#region Utils

		/// <summary>
		/// Get archive storage by course id.
		/// </summary>
		/// <param name="courseId">Course id.</param>
		/// <returns>Open archive storage.</returns>
		private LearnedCourseStorage getStorage(int courseId)
		{
			// Ids of zero or below never reach the cache or the database.
			if (courseId <= 0) {
				return null;
			}
			LearnedCourseStorage storage = cache.Get(courseId);
			if (storage != null) {
				return storage;
			}
			LearnedCourse lc = ctrl.Course.LearnedCourses.LcCollection.Get(courseId);
			if (lc == null) {
				return null;
			}
			// A learned course whose archive file is missing gets a new empty archive, and is
			// marked inactive so it counts as not yet downloaded.
			storage = new LearnedCourseStorage(lc);
			if (File.Exists(lc.Path) == false) {
				// The path is replaced by the created one; if creation fails it becomes empty and
				// Initialize below rejects it.
				lc.Path = storage.CreateEmpty(lc.Guid);
				lc.Status = COURSE_STATUS.INACTIVE;
				lc.Update();
			}
			// Only storages whose header guid matches the course guid are cached; a mismatch
			// yields null and is retried on the next call.
			if (storage.Initialize()) {
				cache.Add(storage);
				return storage;
			}
			return null;
		}
		#endregion
	}
}
