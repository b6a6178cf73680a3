using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using DORDANOR.data;
using DORDANOR.Global;
using DORDANOR.Model.Databases;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Utils;
using DORDANOR.Utils.Files;

namespace DORDANOR.Controllers.Course
{
	/// <summary>
	/// Course opened file storage.
	/// </summary>
	public class LearnedCourseStorage : IEquatable<LearnedCourseStorage>
	{
		// Archive data header length
		public static readonly int ARCH_HEADER_SIZE = 40;
		// Archive name
		public static readonly string ARCH_NAME = "course.bin";
		// Archive temp name
		public static readonly string ARCH_TMP_NAME = "course.tmp";
		// Archive download temp name
		public static readonly string ARCH_DOWNLOAD_NAME = "course.download";

		// Opened course
		private LearnedCourse learnedCourse;
		// Storage initialization result
		private bool initialized;
		// Object synchronization lock for multithreading
		private readonly object locker = new object();

		#region Properties
		/// <summary>
		/// Get opened course.
		/// </summary>
		public LearnedCourse LearnedCourse
		{
			get { return this.learnedCourse; }
		}
		#endregion

		#region Init
		/// <summary>
		/// Create instance of copurse storage.
		/// </summary>
		/// <param name="lc">Learned course.</param>
		public LearnedCourseStorage(LearnedCourse lc)
		{
			// Nothing can be read or written until Initialize succeeds; a null course gets an
			// empty one so members never dereference null.
			this.initialized = false;
			this.learnedCourse = lc != null ? lc : new LearnedCourse();
		}

		/// <summary>
		/// Succeeds only for a course with a nonzero id and a path, and only when the archive
		/// header guid equals the course guid.
		/// </summary>
		public bool Initialize()
		{
			if (this.learnedCourse.CourseId == 0) {
				return false;
			}
			if (string.IsNullOrEmpty(this.learnedCourse.Path)) {
				return false;
			}
			string guid = this.readArchiveGuid();
			this.initialized = guid == this.learnedCourse.Guid;
			return this.initialized;
		}
		#endregion

		#region Archive operations

		/// <summary>
		/// Copy file from archive and paste it to output stream.
		/// </summary>
		/// <param name="fullPath">File path inside archive.</param>
		/// <param name="offset">File offset from beginning.</param>
		/// <param name="dest">Output stream.</param>
		/// <returns></returns>
		public bool CopyFile(string fullPath, long offset, Stream dest)
		{
			// Throws FileNotFoundException when the path is not indexed or when its recorded range
			// runs past the end of the archive, but returns false for invalid arguments.
			if (!this.initialized) {
				return false;
			}
			if (string.IsNullOrEmpty(fullPath)) {
				return false;
			}
			if (dest == null || !dest.CanWrite) {
				return false;
			}
			lock (this.locker) {
				EntityCourseFile f = new EntityCourseFile();
				if (!f.Load(this.learnedCourse.CourseId, fullPath)) {
					throw new System.IO.FileNotFoundException(fullPath);
				}
				using (Stream archStream = new FileStream(this.learnedCourse.Path,
				                           FileMode.Open,
				                           FileAccess.Read)) {
					long pos = f.Offset + offset;
					if (f.Offset + f.Length > archStream.Length) {
						throw new System.IO.FileNotFoundException(fullPath);
					}
					archStream.Position = pos;
					int read = 0;
					int bufferLen = 128 * 1024;
					byte[] buffer = new byte[bufferLen];
					// Copies from offset to the end of the file; an offset past the end gives a
					// length of zero, so nothing is written. Example: Length 1000, offset 300, so
					// 700 bytes are copied.
					int length = (int)Math.Max(0, f.Length - offset);
					while (length > 0) {
						read = archStream.Read(buffer, 0,
						                       Math.Min(length, buffer.Length));
						if (read > 0) {
							dest.Write(buffer, 0, read);
						}
						// A read of zero ends the loop early, so a truncated archive cannot cause
						// an endless loop.
						length = read > 0 ? length - read : 0;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Copy file from archive to os full path.
		/// </summary>
		/// <param name="fullPath">Archive path.</param>
		/// <param name="destFilePath">Destination os full path.</param>
		/// <returns>Boolean result.</returns>
		public bool CopyFile(string fullPath, string destFilePath)
		{
			if (!this.initialized) {
				return false;
			}
			if (string.IsNullOrEmpty(fullPath) || string.IsNullOrEmpty(destFilePath)) {
				return false;
			}
			lock (this.locker) {
				// Creates or truncates the destination file before the lookup, so a missing
				// archive entry still leaves an empty file behind.
				using (Stream destStream = new FileStream(destFilePath,
				                                                  FileMode.Create,
				                                                  FileAccess.Write)) {
					// The nested lock is the same monitor and re-entry by this thread is allowed.
					return this.CopyFile(fullPath, 0, destStream);
				}
			}
		}

		/// <summary>
		/// Save file to archive.
		/// </summary>
		/// <param name="pageNumber">Page number of file.</param>
		/// <param name="srcFilePath">Source path of os.</param>
		/// <param name="destFilePath">Destination path in archive.</param>
		/// <returns>Boolean result.</returns>
		public bool SaveFile(int pageNumber, string srcFilePath, string destFilePath)
		{
			if (!this.initialized) {
				return false;
			}
			if (string.IsNullOrEmpty(destFilePath)) {
				return false;
			}
			if (string.IsNullOrEmpty(srcFilePath) || !File.Exists(srcFilePath)) {
				return false;
			}
			lock (this.locker) {
				using (Stream srcFileStream = new FileStream(srcFilePath, FileMode.Open, FileAccess.Read)) {
					using (Stream archiveStream = new FileStream(this.learnedCourse.Path,
					                                   FileMode.Open,
					                                   FileAccess.Write)) {
						// The first gap large enough between existing entries is used, so earlier
						// free space is reused before the archive grows.
						long writePosition = this.getFileInsertPosition(srcFileStream.Length);
						// A position below the header would overwrite the guid;
						// getFileInsertPosition returns 0 for empty input.
						if (writePosition < LearnedCourseStorage.ARCH_HEADER_SIZE) {
							return false;
						}
						archiveStream.Position = writePosition;
						srcFileStream.CopyTo(archiveStream);
						// Rewinds the source so the MD5 hash below covers the whole file.
						srcFileStream.Position = 0;
						// The index row is written only when every byte was written; otherwise the
						// method returns false without touching the database.
						if (archiveStream.Position == writePosition + srcFileStream.Length) {
							EntityCourseFile archFile = new EntityCourseFile();
							// An existing row for the same path is updated to the new offset, so
							// its old range becomes free space.
							bool need2Update = archFile.Load(this.learnedCourse.CourseId, destFilePath);
							archFile.CourseId = this.learnedCourse.CourseId;
							archFile.Path = destFilePath;
							// Negative page numbers are stored as 0.
							archFile.PageNumber = Math.Max(0, pageNumber);
							archFile.Offset = writePosition;
							archFile.Length = srcFileStream.Length;
							archFile.Hash = MD5Helper.ComputeMD5HashString(srcFileStream);
							if (need2Update) {
								return archFile.Update();
							} else {
								return archFile.Insert();
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Save file to archive.
		/// </summary>
		/// <param name="pageNumber">Page number of file.</param>
		/// <param name="fileBytes">File content saved as bytes.</param>
		/// <param name="destFilePath">Destination path in archive.</param>
		/// <returns>Boolean result.</returns>
		public bool SaveFile(int pageNumber, byte[] fileBytes, string destFilePath)
		{
			if (!this.initialized) {
				return false;
			}
			if (string.IsNullOrEmpty(destFilePath)) {
				return false;
			}
			// Empty content is refused because an empty file has no insert position.
			if (fileBytes == null || fileBytes.Length == 0) {
				return false;
			}
			lock (this.locker) {
				using (Stream archiveStream = new FileStream(this.learnedCourse.Path,
				                                             FileMode.Open,
				                                             FileAccess.Write)) {
					long writePosition = this.getFileInsertPosition(fileBytes.Length);
					if (writePosition < LearnedCourseStorage.ARCH_HEADER_SIZE) {
						return false;
					}
					archiveStream.Position = writePosition;
					archiveStream.Write(fileBytes, 0, fileBytes.Length);
					if (archiveStream.Position == writePosition + fileBytes.Length) {
						EntityCourseFile archFile = new EntityCourseFile();
						bool need2Update = archFile.Load(this.learnedCourse.CourseId, destFilePath);
						archFile.CourseId = this.learnedCourse.CourseId;
						archFile.Path = destFilePath;
						archFile.PageNumber = Math.Max(0, pageNumber);
						archFile.Offset = writePosition;
						archFile.Length = fileBytes.Length;
						archFile.Hash = MD5Helper.ComputeMD5HashString(fileBytes);
						if (need2Update) {
							return archFile.Update();
						} else {
							return archFile.Insert();
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Remove file from archive.
		/// </summary>
		/// <param name="fullPath">Full path of file in archive.</param>
		/// <returns>Boolean result.</returns>
		public bool RemoveFile(string fullPath)
		{
			// Only the index row is deleted; its bytes stay in the archive and become free space
			// for later inserts. A path that is not indexed counts as removed.
			if (!this.initialized) {
				return false;
			}
			lock (this.locker) {
				EntityCourseFile f = new EntityCourseFile();
				if (f.Load(this.learnedCourse.CourseId, fullPath)) {
					return f.Delete();
				}
				return true;
			}
		}

		/// <summary>
		/// Read file from archive.
		/// </summary>
		/// <param name="fullPath">Full path in archive.</param>
		/// <returns>Request file.</returns>
		public Byte[] ReadFileBytes(string fullPath)
		{
			if (!this.initialized) {
				return null;
			}
			if (string.IsNullOrEmpty(fullPath)) {
				return null;
			}
			lock (this.locker) {
				EntityCourseFile arcFile = new EntityCourseFile();
				if (!arcFile.Load(this.learnedCourse.CourseId, fullPath)) {
					return null;
				}
				using (Stream stream = new FileStream(this.learnedCourse.Path,
				                                      FileMode.Open,
				                                      FileAccess.Read)) {
					// Allocates the whole file in memory and issues a single Read; on a short
					// archive the tail of the array stays zero.
					byte[] bytes = new byte[arcFile.Length];
					stream.Position = arcFile.Offset;
					stream.Read(bytes, 0, bytes.Length);
					return bytes;
				}
			}
		}

		/// <summary>
		/// File existing in archive.
		/// </summary>
		/// <param name="fullPath">Full path in archive.</param>
		/// <returns>Does file exist result.</returns>
		public bool FileExists(string fullPath)
		{
			lock (this.locker) {
				EntityCourseFile f = new EntityCourseFile();
				return f.Load(this.learnedCourse.CourseId, fullPath);				
			}
		}

		/// <summary>
		/// Get files list satisfying by start string.
		/// </summary>
		/// <param name="startWith">Start string condition.</param>
		/// <returns>Files list with inclusive start string.</returns>
		public List<string> GetFileList(string startWith)
		{
			// An empty prefix returns nothing rather than every file.
			if (string.IsNullOrEmpty(startWith)) {
				return new List<string>();
			}
			lock (this.locker) {
				IDatabaseProvider db = Database.GetProvider();
				db.PrepareQuery(
					"SELECT Path FROM CoursesFiles WHERE CourseId = $CourseId "
					+ "  AND Path LIKE $Path");
				db.AddParam("CourseId", this.learnedCourse.CourseId, DbType.Int32);
				// The prefix goes into a LIKE pattern, so "%" and "_" inside it act as wildcards.
				db.AddParam("Path", startWith + "%", DbType.String);
				List<string> files = new List<string>();
				using (IDataReader r = db.ExecuteReader()) {
					while (r.Read()) {
						files.Add(r.GetString(0));
					}
				}
				return files;
			}
		}

		/// <summary>
		/// Get files list satisfying by page number.
		/// </summary>
		/// <param name="pageNumber">Page number of file.</param>
		/// <returns>Files list with inclusive start string.</returns>
		public List<string> GetFileList(int pageNumber)
		{
			// Page numbers of zero or below yield an empty list, so files saved with page 0, such
			// as the logo, are never listed by page.
			if (pageNumber <= 0) {
				return new List<string>();
			}
			lock (this.locker) {
				IDatabaseProvider db = Database.GetProvider();
				db.PrepareQuery(
					"SELECT Path FROM CoursesFiles WHERE CourseId = $CourseId "
					+ "  AND PageNumber = $PageNumber");
				db.AddParam("CourseId", this.learnedCourse.CourseId, DbType.Int32);
				db.AddParam("PageNumber", pageNumber, DbType.Int32);
				List<string> files = new List<string>();
				using (IDataReader r = db.ExecuteReader()) {
					while (r.Read()) {
						files.Add(r.GetString(0));
					}
				}
				return files;
			}
		}

		/// <summary>
		/// Get files list satisfying by page number and start string.
		/// </summary>
		/// <param name="pageNumber">Page number of file.</param>
		/// <param name="startWith">Start string condition.</param>
		/// <returns>Files list with inclusive page number and start string.</returns>
		public List<string> GetFileList(int pageNumber, string startWith)
		{
			if (pageNumber <= 0 || string.IsNullOrEmpty(startWith)) {
				return new List<string>();
			}
			lock (this.locker) {
				IDatabaseProvider db = Database.GetProvider();
				db.PrepareQuery(
					"SELECT Path FROM CoursesFiles WHERE CourseId = $CourseId "
					+ "  AND PageNumber = $PageNumber "
					+ "  AND Path LIKE $Path");
				db.AddParam("CourseId", this.learnedCourse.CourseId, DbType.Int32);
				db.AddParam("PageNumber", pageNumber, DbType.Int32);
				db.AddParam("Path", startWith + "%", DbType.String);
				List<string> files = new List<string>();
				using (IDataReader r = db.ExecuteReader()) {
					while (r.Read()) {
						files.Add(r.GetString(0));
					}
				}
				return files;
			}
		}

		/// <summary>
		/// Get file md5.
		/// </summary>
		/// <param name="fullPath">Full path to file.</param>
		/// <returns>Md5 hash of course file.</returns>
		public string GetFileMD5(string fullPath)
		{
			if (string.IsNullOrEmpty(fullPath)) {
				return string.Empty;
			}
			lock (this.locker) {
				EntityCourseFile f = new EntityCourseFile();
				if (f.Load(this.learnedCourse.CourseId, fullPath)) {
					return f.Hash;
				}
				return string.Empty;		
			}
		}

		/// <summary>
		/// Get file length.
		/// </summary>
		/// <param name="fullPath">Full path to file in archive.</param>
		/// <returns>File length</returns>
		public long GetFileLength(string fullPath)
		{
			lock (this.locker) {
				EntityCourseFile f = new EntityCourseFile();
				if (f.Load(this.learnedCourse.CourseId, fullPath)) {
					return f.Length;
				}
				return 0;
			}
		}

		/// <summary>
		/// Get total files length.
		/// </summary>
		/// <returns>Total files length.</returns>
		public long GetTotalFilesLength()
		{
			lock (this.locker) {
				IDatabaseProvider db = Database.GetProvider();
				// IFNULL makes an empty course report 0 instead of NULL.
				db.PrepareQuery("SELECT IFNULL(SUM(Length), 0) "
				                + "FROM CoursesFiles "
				                + "WHERE CourseId = $CourseId");
				db.AddParam("CourseId", this.learnedCourse.CourseId, DbType.Int32);
				using (IDataReader r = db.ExecuteReader()) {
					if (r.Read()) {
						return r.GetInt64(0);
					}
				}
				return 0;
			}
		}

		/// <summary>
		/// Get archive length.
		/// </summary>
		/// <returns></returns>
		public long GetArchiveLength()
		{
			lock (this.locker) {
				return StorageHelper.GetArchiveFileLength(this.learnedCourse.Path);
			}
		}

		/// <summary>
		/// Reset archive. Remove all content without header.
		/// </summary>
		public void ResetStorage()
		{
			lock (this.locker) {
				if (!this.initialized) {
					return;
				}
				if (!File.Exists(this.learnedCourse.Path)) {
					return;
				}
				// The logo is saved to a temporary file, truncated away with the rest, then
				// written back right after the header.
				string logoPath = FileHelper.GetTempFilePath();
				if (this.learnedCourse.Logo != string.Empty) {
					try {
						this.CopyFile(this.learnedCourse.Logo, logoPath);
					} catch(FileNotFoundException) { }
					this.RemoveFile(this.learnedCourse.Logo);
				}
				using (Stream stream = new FileStream(this.learnedCourse.Path,
				                                      FileMode.Open,
				                                      FileAccess.Write)) {
					// Keeps only the header, so the guid check still passes after the reset.
					stream.SetLength(ARCH_HEADER_SIZE);
				}
				if (File.Exists(logoPath)) {
					this.SaveFile(0, logoPath, this.learnedCourse.Logo);
					File.Delete(logoPath);
				}
				// A partial download file beside the archive is removed too, so a later download
				// does not resume from stale data.
				string downloadName = Regex.Replace(this.learnedCourse.Path,
				                                    LearnedCourseStorage.ARCH_NAME + "$",
				                                    LearnedCourseStorage.ARCH_DOWNLOAD_NAME);
				if (File.Exists(downloadName)) {
					File.Delete(downloadName);
				}
			}
		}

		/// <summary>
		/// Move archive to another directory.
		/// </summary>
		/// <param name="destDir">Destination directory.</param>
		/// <returns></returns>
		public bool MoveStorage(string destDir)
		{
			lock(this.locker) {
				if (string.IsNullOrEmpty(destDir) || !Directory.Exists(destDir)) {
					return false;
				}
				if (!this.initialized || !File.Exists(this.learnedCourse.Path)) {
					return false;
				}
				string destCourseDir = Path.Combine(destDir, this.learnedCourse.Guid);
				string srcCourseDir = Path.GetDirectoryName(this.learnedCourse.Path);
				// Refuses to move into the current course directory or its parent, which would
				// delete the source afterwards.
				if (destDir == srcCourseDir || destCourseDir == srcCourseDir) {
					return false;
				}
				string destPath = Path.Combine(destCourseDir, LearnedCourseStorage.ARCH_NAME);
				if (File.Exists(destPath)) {
					// Exists
					return false;
				} else {
					if (!Directory.Exists(destCourseDir)) {
						Directory.CreateDirectory(destCourseDir);
					}
					// The archive is copied, the course path updated, and only then is the old
					// directory deleted; a failed delete leaves both copies and returns false.
					File.Copy(this.learnedCourse.Path, destPath);
					if (File.Exists(destPath)) {
						this.learnedCourse.Path = destPath;
						this.learnedCourse.Update();
						try {
							Directory.Delete(srcCourseDir, true);
							return true;
						} catch(Exception e){ Txt.logException(e); }
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Remove archive file.
		/// </summary>
		/// <returns></returns>
		public bool RemoveStorageFile()
		{
			lock(this.locker) {
				try {
					if (File.Exists(this.learnedCourse.Path)) {
						File.Delete(this.learnedCourse.Path);
						string archDownName = Regex.Replace(this.learnedCourse.Path,
						                              LearnedCourseStorage.ARCH_NAME + "$",
						                              LearnedCourseStorage.ARCH_DOWNLOAD_NAME);
						if (File.Exists(archDownName)) {
							File.Delete(archDownName);
						}
						// Directory.Delete without recursion throws when the directory still holds
						// other files; the exception is logged and false returned.
						Directory.Delete(Path.GetDirectoryName(this.learnedCourse.Path));
						return true;
					}
				} catch(Exception e) { Txt.logException(e); }
				return false;
			}
		}

		/// <summary>
		/// Switch storage file to another.
		/// </summary>
		/// <param name="newStoragePath">New storage path.</param>
		/// <param name="newStorageFiles">New storage files.</param>
		/// <returns>True if switched successfully, false otherwise.</returns>
		public bool SwitchStorage(string newStoragePath, List<EntityCourseFile> newStorageFiles)
		{
			if (newStorageFiles == null) {
				return false;
			}
			// The new archive must belong to the same course, judged by its header guid.
			if (StorageHelper.GetArchiveFileGuid(newStoragePath) != this.learnedCourse.Guid) {
				return false;
			}
			lock (this.locker) {
				string oldStoragePath = this.learnedCourse.Path;
				string tempStoragePath = Regex.Replace(this.learnedCourse.Path,
				                                       LearnedCourseStorage.ARCH_NAME + "$",
				                                       LearnedCourseStorage.ARCH_TMP_NAME);
				IDatabaseProvider db = Database.GetProvider();
				try {
					db.BeginTransaction();
					// Index rows are replaced inside a transaction, so a failure in the file moves
					// below rolls them back along with the files.
					db.ExecuteNonQuery(string.Format("DELETE FROM CoursesFiles WHERE CourseId = {0}",
					                                 this.learnedCourse.CourseId));
					foreach (EntityCourseFile cf in newStorageFiles) {
						cf.Insert();
					}
					// Swap order: the old archive is moved to the temp name, the new one takes its
					// place, and only then is the temp copy deleted.
					if (File.Exists(tempStoragePath)) {
						File.Delete(tempStoragePath);
					}
					if (File.Exists(oldStoragePath)) {
						File.Move(oldStoragePath, tempStoragePath);
					}
					if (File.Exists(tempStoragePath)) {
						File.Move(newStoragePath, oldStoragePath);
					}
					if (File.Exists(oldStoragePath)) {
						File.Delete(tempStoragePath);
					}
					db.CommitTransaction();
					return true;
				} catch(Exception e) {
					// On failure the old archive is restored from the temp file whenever it
					// exists.
					if (File.Exists(tempStoragePath)) {
						if (File.Exists(oldStoragePath)) {
							File.Delete(oldStoragePath);
						}
						File.Move(tempStoragePath, oldStoragePath);
					}
					db.RollbackTransaction();
					Txt.logException(e);
				} finally {
					db.Close();
				}
			}
			return false;
		}

		#region Utils

		/// <summary>
		/// Create empty archive file with header in guiding directory.
		/// </summary>
		/// <param name="guid">Course guide.</param>
		public string CreateEmpty(string guid)
		{
			// The default folder is made on first use; nothing else creates it.
			Directory.CreateDirectory(GlobalSettings.UserCoursesPath);
			return this.CreateEmpty(guid, GlobalSettings.UserCoursesPath);
		}

		/// <summary>
		/// Create empty archive file with header in destination directory.
		/// </summary>
		/// <param name="guid">Course guide.</param>
		/// <param name="destDir">Copy file directory.</param>
		public string CreateEmpty(string guid, string destDir)
		{
			if (string.IsNullOrEmpty(guid)) {
				return string.Empty;
			}
			if (string.IsNullOrEmpty(destDir) || !Directory.Exists(destDir)) {
				return string.Empty;
			}
			lock (this.locker) {
				// The archive always lives at <destDir>/<guid>/course.bin; an existing archive
				// there is overwritten.
				string courseDir = Path.Combine(destDir, guid);
				if (!Directory.Exists(courseDir)) {
					Directory.CreateDirectory(courseDir);
				}
				string path = Path.Combine(courseDir, LearnedCourseStorage.ARCH_NAME);
				using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write)) {
					// A guid longer than the header is written in full and would run into file
					// data.
					byte[] hBuffer = System.Text.Encoding.ASCII.GetBytes(guid.PadRight(ARCH_HEADER_SIZE, ' '));
					stream.Write(hBuffer, 0, hBuffer.Length);
				}
				return path;
			}
		}

		/// <summary>
		/// Get archive header guid value.
		/// </summary>
		/// <returns>Archive guid or empty if error occured.</returns>
		private string readArchiveGuid()
		{
			lock (this.locker) {
				return StorageHelper.GetArchiveFileGuid(this.learnedCourse.Path);
			}
		}

		/// <summary>
		/// Get file insert position (offset) from beginning of archive.
		/// </summary>
		/// <param name="fileLength">Length of file to insert.</param>
		/// <returns>Free space start position.</returns>
		private long getFileInsertPosition(long fileLength)
		{
			// Gap search over files ordered by offset, starting at the header end. Example: header
			// 40, files at 40 to 140 and 300 to 400; a 100-byte file fits at 140 because 300 - 140
			// >= 100, while a 200-byte file goes to 400.
			if (fileLength <= 0) {
				return 0;
			}
			lock (this.locker) {
				IDatabaseProvider db = Database.GetProvider();
				db.PrepareQuery("SELECT Offset, Length "
				                + "FROM CoursesFiles "
				                + "WHERE CourseId = $CourseId "
				                + "  AND Offset > $Offset "
				                + "ORDER BY Offset");
				db.AddParam("CourseId", this.learnedCourse.CourseId, DbType.Int32);
				// Offset > 0 includes every real entry, since all of them start at or after the
				// header.
				db.AddParam("Offset", 0, DbType.Int64);
				using (IDataReader r = db.ExecuteReader()) {
					long lastOffset = LearnedCourseStorage.ARCH_HEADER_SIZE;
					while (r.Read()) {
						long offset = r.GetInt64(0);
						long length = r.GetInt64(1);
						if (offset - lastOffset >= fileLength) {
							return lastOffset;
						} else {
							lastOffset = offset + length;
						}
					}
					return lastOffset;
				}
			}
		}

		/// <summary>
		/// Get archive file last ending position in bytes.
		/// </summary>
		/// <returns>Last header position.</returns>
		private long getFileAppendPosition()
		{
			lock (this.locker) {
				IDatabaseProvider db = Database.GetProvider();
				db.PrepareQuery("SELECT IFNULL(MAX(Offset + Length), 0) "
				                + "FROM CoursesFiles "
				                + "WHERE CourseId = $CourseId");
				db.AddParam("CourseId", this.learnedCourse.CourseId, DbType.Int32);
				using (IDataReader r = db.ExecuteReader()) {
					if (r.Read()) {
						// Never below the header end, so an empty archive appends right after the
						// header.
						return Math.Max(ARCH_HEADER_SIZE, r.GetInt64(0));
					}
					return ARCH_HEADER_SIZE;
				}
			}
		}
		#endregion

		#region IEquatable
		public bool Equals(LearnedCourseStorage s)
		{
			if (s == null) { return false; }
			if (this == s) { return true; }
			// Equality comes from the learned courses, while the hash uses the guid; courses that
			// are equal must share a guid to keep the hash consistent.
			return this.learnedCourse.Equals(s.learnedCourse);
		}

		public override bool Equals(object obj) { return this.Equals(obj as LearnedCourseStorage); }
		public override int GetHashCode() { return this.learnedCourse.Guid.GetHashCode(); }
		#endregion
		#endregion
	}
}
