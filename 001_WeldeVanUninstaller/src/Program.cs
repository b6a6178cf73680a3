/*
 * Deletes the application's downloaded courses and per-user profile data, but only when run with a
 * "proceed" argument. Main first reads course file paths from the SQLite database, then deletes
 * each course file, its matching download file and its folder if left empty. It then deletes the
 * database, the GeckoFx folder and the profile root if empty. The database must still exist while
 * course paths are read, so courses go first. Errors are swallowed at each step so one failure
 * does not stop later deletions.
 */
namespace WeldeVan.Uninstaller {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Data.SQLite;

    class Program {
        static readonly string USER_PROFILE_DIR = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"SyroTro World\SyroTro.com");
        static readonly string GECKOFX_PROFILE_DIR = Path.Combine(USER_PROFILE_DIR, "GeckoFx");
        static readonly string DATABASE_FILE = Path.Combine(USER_PROFILE_DIR, "UserData.dat");

        static void Main(string[] args) {
            // Accepts "proceed", "/proceed", "-PROCEED" and similar; no argument or any other
            // first argument exits without deleting anything.
            if(args.Length == 0 || args[0].TrimStart('/','\\', '-').ToLower() != "proceed") {
                return;
            }
            try {
                removeCourses();
                removeProfile();
            }
            catch {}
        }

        static void removeCourses() {
            foreach(string coursePath in getCoursePathes()) {
                try {
                    if(File.Exists(coursePath)) {
                        File.Delete(coursePath);
                    }
                    // Example: "C:\x\course.bin" becomes "C:\x\course.download"; the $ anchors the
                    // match to the end, so other paths stay unchanged.
                    string downloadPath = Regex.Replace(coursePath, "course.bin$", "course.download");
                    if(File.Exists(downloadPath)) {
                        File.Delete(downloadPath);                                                
                    }
                    string courseDir = Path.GetDirectoryName(coursePath);
                    // Non-recursive delete throws if subfolders remain, and the catch below skips
                    // it.
                    if(Directory.Exists(courseDir) && Directory.GetFiles(courseDir).Length == 0) {
                        Directory.Delete(courseDir);
                    }
                }
                catch {}
            }
        }

        /// <summary>
        /// Returns an empty list when the database is missing or cannot be read.
        /// </summary>
        static List<string> getCoursePathes() {
            var coursePathes = new List<string>();
            try {
                if(!File.Exists(DATABASE_FILE)) {
                    return coursePathes;
                }
                var builder = new SQLiteConnectionStringBuilder {};
                builder.DataSource = DATABASE_FILE;
			    using (var connection = new SQLiteConnection(builder.ToString())) {
				    connection.Open();
				    using (var command = new SQLiteCommand(
					    "SELECT Path FROM Courses",
					    connection)) {
					    using (var reader = command.ExecuteReader()) {
						    while (reader.Read()) {
                                coursePathes.Add(reader.GetString(0));
						    }
					    }
				    }
				    connection.Close();
			    }
            }
            catch {}
            return coursePathes;
        }

        static void removeProfile() {
            try {
                if(File.Exists(DATABASE_FILE)) {
                    File.Delete(DATABASE_FILE);
                }
            }
            catch {}
            try {
                if(Directory.Exists(GECKOFX_PROFILE_DIR)) {
                    foreach(var file in Directory.GetFiles(GECKOFX_PROFILE_DIR)) {
                        File.Delete(file);
                    }
                    Directory.Delete(GECKOFX_PROFILE_DIR, true);
                }
            }
            catch {}
            try {
                // The root is removed only when no files remain directly in it; leftover
                // subfolders make the delete throw, which is caught.
                if(Directory.Exists(USER_PROFILE_DIR) && Directory.GetFiles(USER_PROFILE_DIR).Length == 0) {
                    Directory.Delete(USER_PROFILE_DIR);
                }
            }
            catch {}
        }
    }
}
