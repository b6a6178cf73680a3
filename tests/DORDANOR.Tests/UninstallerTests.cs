/*
 * Builds a profile folder with a database listing two course archives, then runs the uninstaller
 * under mono with XDG_CONFIG_HOME set to that folder. It checks which files remain. With -PROCEED
 * the listed course files and the profile go away, but a file the database does not list survives;
 * with no argument, nothing is removed.
 */
using System;
using System.IO;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Model.Databases.SQLiteProvider;
using Xunit;

namespace DORDANOR.Tests
{
	public class UninstallerTests
	{
		// Builds a profile the way 002 leaves it: a database made by SQLiteDbSchema.Init listing two
		// course archives, each with its course.download, and the browser's GeckoFx folder.
		private static string makeProfile(string config, out string keptCourseDir, out string goneCourseDir)
		{
			string profile = Path.Combine(config, @"SyroTro World\SyroTro.com");
			Directory.CreateDirectory(Path.Combine(profile, "GeckoFx"));
			File.WriteAllText(Path.Combine(profile, "GeckoFx", "prefs.js"), "x");
			goneCourseDir = Path.Combine(config, "courses", "a");
			keptCourseDir = Path.Combine(config, "courses", "b");
			SQLiteDbSchema.Init(Path.Combine(profile, "UserData.dat"), null);
			foreach (var dir in new[] { goneCourseDir, keptCourseDir })
			{
				Directory.CreateDirectory(dir);
				File.WriteAllText(Path.Combine(dir, "course.bin"), "bin");
				File.WriteAllText(Path.Combine(dir, "course.download"), "dl");
				new EntityCourse { Guid = Guid.NewGuid().ToString(), Path = Path.Combine(dir, "course.bin") }.Insert();
			}
			// This file is not listed anywhere, so its folder must outlive the uninstall while the
			// other course folder disappears.
			File.WriteAllText(Path.Combine(keptCourseDir, "notes.txt"), "mine");
			return profile;
		}

		private static void runUninstaller(string config, params string[] args)
		{
			// No platform address is passed; the uninstaller only needs the config folder.
			using (var p = RunningProgram.Mono("WeldeVanUninstaller.exe", string.Join(" ", args), config))
			{
				// Fails if the uninstaller has not exited within 60 seconds.
				Assert.True(p.WaitForExit(60000));
			}
		}

		[Fact]
		public void ProceedRemovesCoursesAndProfile()
		{
			string config = TestDatabase.NewFolder();
			string profile = makeProfile(config, out string kept, out string gone);
			runUninstaller(config, "-PROCEED");
			Assert.False(Directory.Exists(gone));
			// Only the listed archive and its course.download are removed from the kept folder.
			Assert.False(File.Exists(Path.Combine(kept, "course.bin")));
			Assert.False(File.Exists(Path.Combine(kept, "course.download")));
			Assert.True(File.Exists(Path.Combine(kept, "notes.txt")));
			Assert.False(Directory.Exists(profile));
		}

		[Fact]
		public void WithoutArgumentNothingIsRemoved()
		{
			string config = TestDatabase.NewFolder();
			string profile = makeProfile(config, out string kept, out string gone);
			// Without -PROCEED the run must leave the archive, the database and the GeckoFx folder
			// in place.
			runUninstaller(config);
			Assert.True(File.Exists(Path.Combine(gone, "course.bin")));
			Assert.True(File.Exists(Path.Combine(profile, "UserData.dat")));
			Assert.True(Directory.Exists(Path.Combine(profile, "GeckoFx")));
		}
	}
}
