/*
 * Creates and migrates the local SQLite database, whose tables hold user sessions, courses, pages,
 * repetitions, statistics and synchronization data. Init makes sure the file exists and stores the
 * path and password on the static SQLite class. It then calls checkAndUpdateDatabase, which reads
 * the stored version as Major*1000+Minor and runs every step from that version up to
 * CURRENT_VERSION inside one transaction, falling through a switch. A file with no Version table
 * counts as version 0, and the switch then drops and recreates every table before running the
 * numbered updates. Each update step ends by writing its own version into the single Version row,
 * so the stored number tracks the last step applied.
 */
using System;
using System.IO;
using System.Data.SQLite;
using System.Windows.Forms;

using DORDANOR.data;
using DORDANOR.Controllers;
using DORDANOR.Global;
using DORDANOR.Global.Exceptions;

namespace DORDANOR.Model.Databases.SQLiteProvider
{
	internal static class SQLiteDbSchema
	{
		/// <summary>
		/// Encoded as Major*1000+Minor, so 1005 means the Version row (1, 5). Raising this needs a
		/// new switch case and an update step that calls SetDbVersion with the matching pair.
		/// Without them, a database stored at 1005 would reach the default case and throw.
		/// </summary>
		public const int CURRENT_VERSION = 1005;



		/// <summary>
		/// Returns whether the database file has content after migration. Exceptions from the
		/// migration propagate, so false comes only from a zero-length file or one that cannot be
		/// measured.
		/// </summary>
		public static bool Init(string path, string password)
		{
			if (!File.Exists(path)) {
				// System.Data.SQLite creates a zero-byte file here. Such a file has no Version
				// table, so the version read fails and the full structure is built.
				SQLiteConnection.CreateFile(path);
			}

			// Path and Password are stored before any query runs. exists() later reads Path back,
			// and every helper fetches its provider through SQLite.GetInstance only after this
			// point.
			SQLite.Path = path;
			SQLite.Password = password;
			
			checkAndUpdateDatabase();
			return exists();
		}

		private static void checkAndUpdateDatabase()
		{
			// Any failure reading the version, such as a new empty file with no Version table,
			// leaves 0 and triggers a full rebuild. A failure while the Version table exists is
			// rethrown, so an existing database is not rebuilt.
			var dbVersion = 0;
			try
			{
				dbVersion = getDbVersion();
			}
			catch
			{
				if (hasVersionTable()) {
					throw;
				}
			}

			// An up-to-date database returns here without opening a transaction.
			if (dbVersion == CURRENT_VERSION) {
				return;
			}
			
			// This provider owns the transaction and is closed at the end; each step fetches a
			// provider of its own through SQLite.GetInstance.
			IDatabaseProvider dp = SQLite.GetInstance();
			try {
				// All steps below run between BeginTransaction and CommitTransaction. If any
				// statement throws, the catch rolls back the partial migration, so the Version row
				// keeps its previous value.
				dp.BeginTransaction();

				// Each case jumps into the next with goto. A database at 1002 therefore runs
				// updateToVersion_1003, then 1004, then 1005, and ends at 1005. Version 0 runs
				// createStructure_1000 followed by all five updates. New steps must be appended to
				// this chain in version order.
				switch (dbVersion) {
					case 0:
						createStructure_1000();
						goto case 1000;
					case 1000:
						updateToVersion_1001();
						goto case 1001;
					case 1001:
						updateToVersion_1002();
						goto case 1002;
					case 1002:
						updateToVersion_1003();
						goto case 1003;
					case 1003:
						updateToVersion_1004();
						goto case 1004;
					case 1004:
						updateToVersion_1005();
						break;
					default:
						// Any stored version outside the chain ends here, for example 1006 written
						// by a newer build, or 2000. The exception is rolled back and rethrown by
						// the catch below.
						throw new DORDANORException(Txt.get("update.error.incorrect-database"));
				}
				
				// Commit happens only after the last step has written its version, so a completed
				// run leaves Version equal to CURRENT_VERSION.
				dp.CommitTransaction();
			} catch {
				dp.RollbackTransaction();
				throw;
			} finally {
				// Runs after both commit and rollback, so the provider is closed whether or not
				// the migration succeeded.
				dp.Close();
			}
		}
		
		/// <summary>
		/// Builds the version 1.0 schema from scratch. Each table is dropped before it is created,
		/// so leftovers from a partial file are replaced. Dropping a table also drops its indexes,
		/// which is why the plain CREATE INDEX statements do not collide. In SQLite, NOT NULL ON
		/// CONFLICT REPLACE swaps an inserted NULL for the column default, while ON CONFLICT
		/// ROLLBACK makes a NULL abort and roll back the whole transaction. Modified columns have
		/// no clause and reject NULL with the default abort.
		/// </summary>
		private static void createStructure_1000()
		{
			IDatabaseProvider dp = SQLite.GetInstance();
			dp.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS UserSessions"
			);
			dp.ExecuteNonQuery(
				@"CREATE TABLE UserSessions (
                        Id		        text PRIMARY KEY NOT NULL ON CONFLICT ROLLBACK,
                        UserId 		    integer NOT NULL ON CONFLICT ROLLBACK,
                        UserName	    text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        UserEmail	    text NOT NULL ON CONFLICT REPLACE DEFAULT '')"
			);
			dp.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS LearnedCoursesConfiguration"
			);
			// The composite key allows one configuration row per user and course; a second insert
			// with the same pair is a key conflict.
			dp.ExecuteNonQuery(
				@"CREATE TABLE LearnedCoursesConfiguration (
                        UserId                 integer NOT NULL ON CONFLICT ROLLBACK,
                        CourseId				integer NOT NULL ON CONFLICT ROLLBACK,
                        RepetitionsPerDay		integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        PagesPerDay	            integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Modified			    date NOT NULL,
                        PRIMARY KEY(UserId, CourseId))"
			);
			dp.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS CalendarDays"
			);
			dp.ExecuteNonQuery(
				@"CREATE TABLE CalendarDays (
                        UserId                 integer NOT NULL ON CONFLICT ROLLBACK,
                        Day				    integer NOT NULL ON CONFLICT ROLLBACK,
                        Disabled		    boolean NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Modified			    date NOT NULL,
                        PRIMARY KEY(UserId, Day))"
			);
			dp.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS OnlineServiceData"
			);
			dp.ExecuteNonQuery(
				@"CREATE TABLE OnlineServiceData (
                        UserId                 integer PRIMARY KEY NOT NULL ON CONFLICT ROLLBACK,
                        LearnedCoursesData     text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        CoursesAccessData      text NOT NULL ON CONFLICT REPLACE DEFAULT '')"
			);
			dp.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS Courses"
			);
			// Id uses AUTOINCREMENT, so SQLite never reuses an id after deletion. Guid is a second
			// key: it is UNIQUE, and a NULL there rolls back the transaction.
			dp.ExecuteNonQuery(
				@"CREATE TABLE Courses (
                        Id						integer PRIMARY KEY AUTOINCREMENT NOT NULL ON CONFLICT ROLLBACK,
                        OwnerId				    integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Guid					text NOT NULL ON CONFLICT ROLLBACK UNIQUE,
                        Type			        smallint NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Version    			text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        Path					text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        Title					text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        TitlePrefix	    	text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        TitleSubtitle	    	text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        LangSource				integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        LangTaught				integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        CreateDate			    date NOT NULL,
                        Author				    text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        Translator			    text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        RightsOwner			    text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        Description            text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        RequiredAppVersion     text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        SubscribeDate			date NOT NULL,
                        Flags				    integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Logo                   text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        Modified			    date NOT NULL)"
			);
			dp.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS LearnedCourses"
			);
			dp.ExecuteNonQuery(
				@"CREATE TABLE LearnedCourses (
                        UserId                 integer NOT NULL ON CONFLICT ROLLBACK,
                        CourseId               integer NOT NULL ON CONFLICT ROLLBACK,
                        TreeNumber             smallint NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Today					integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        TodayDone				integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        LastPageNum			integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        RequestedFI			float(10) NOT NULL ON CONFLICT REPLACE DEFAULT 10,
                        OptRec					blob,
                        OptRecRev              bigint NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Flags					integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Modified			    date NOT NULL,
                        Synchronized			date NOT NULL,
                        SelectedUnitNum        integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Status                 smallint NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        PRIMARY KEY(UserId, CourseId))"
			);
			dp.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS LearnedCoursesStats"
			);
			// Keyed by user, course and integer Date, so each course has at most one statistics
			// row per user and date value. Counters and times become 0 when NULL is inserted.
			dp.ExecuteNonQuery(
				@"CREATE TABLE LearnedCoursesStats (
                        UserId					integer NOT NULL ON CONFLICT ROLLBACK,
                        CourseId				integer NOT NULL ON CONFLICT ROLLBACK,
                        Date			        integer NOT NULL ON CONFLICT ROLLBACK,
                        ScheduledRepetitions   integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        DoneNewPages           integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        DoneNewExercises       integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        DoneNewRepetitions     integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        DoneOldRepetitions     integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        DoneLapses             integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        IntroducedPages        integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        IntroducedRepetitions  integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        LearnPagesCounter      integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        LearnPagesTime         bigint NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        RepetitionPagesCounter integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        RepetitionPagesTime    bigint NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Modified				date NOT NULL,
                        PRIMARY KEY(UserId, CourseId, Date))"
			);
			dp.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS Pages"
			);
			dp.ExecuteNonQuery(
				@"CREATE TABLE Pages (
                        CourseId				integer NOT NULL ON CONFLICT ROLLBACK,
                        Number 				integer NOT NULL ON CONFLICT ROLLBACK,
                        Type					smallint NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        ContentType		    smallint NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Name					text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        Tag		            smallint NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        LockedBy 				integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Level		            smallint NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Keywords				text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        Disabled				boolean NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Modified		        date NOT NULL,
                        PRIMARY KEY(CourseId, Number))"
			);
			// Lets queries that filter on course, page number and Disabled be answered from the
			// index without reading table rows.
			dp.ExecuteNonQuery(
				@"CREATE INDEX p1 ON Pages(CourseId, Number, Disabled)"
			);
			dp.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS LearnedPages"
			);
			dp.ExecuteNonQuery(
				@"CREATE TABLE LearnedPages (
                        UserId                 integer NOT NULL ON CONFLICT ROLLBACK,
                        CourseId				integer NOT NULL ON CONFLICT ROLLBACK,
                        PageNumber				integer NOT NULL ON CONFLICT ROLLBACK,
                        Date			        integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Modified			    date NOT NULL,
                        PRIMARY KEY(UserId, CourseId, PageNumber))"
			);
			dp.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS Repetitions"
			);
			dp.ExecuteNonQuery(
				@"CREATE TABLE Repetitions (
                        UserId				    integer NOT NULL ON CONFLICT ROLLBACK,
                        CourseId				integer NOT NULL ON CONFLICT ROLLBACK,
                        PageNumber				integer NOT NULL ON CONFLICT ROLLBACK,
                        LastRepetition			integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Interval			    integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        NextRepetition			integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        AFactor				float(10,2) NOT NULL ON CONFLICT REPLACE DEFAULT 3,
                        UFactor				float(10,2) NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        EstimatedFI			float(10) NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        ExpectedFI				float(10) NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        NormalizedGrade		float NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        FirstGrade				smallint NOT NULL ON CONFLICT REPLACE DEFAULT 6,
                        Grades					int NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Lapses					smallint NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Repetitions			smallint NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        RepetitionsCategory	smallint NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        IntervalHistory	    text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        Dismissed				boolean NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Modified			    date NOT NULL,
                        PRIMARY KEY(UserId, CourseId, PageNumber))"
			);
			dp.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS Drills"
			);
			dp.ExecuteNonQuery(
				@"CREATE TABLE Drills (
                        UserId                 integer NOT NULL ON CONFLICT ROLLBACK,
                        CourseId               integer NOT NULL ON CONFLICT ROLLBACK,
                        PageNumber             integer NOT NULL ON CONFLICT ROLLBACK,
                        Date                   integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Counter                integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Done					boolean NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Modified			    date NOT NULL,
                        PRIMARY KEY(UserId, CourseId, PageNumber))"
			);
			dp.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS CoursesFiles"
			);
			// Keyed by course and Path, so each path is stored once per course. The cf1 index
			// below adds lookup by course and page number.
			dp.ExecuteNonQuery(
				@"CREATE TABLE CoursesFiles (
                        CourseId				integer NOT NULL ON CONFLICT ROLLBACK,
                        Path      		    text NOT NULL ON CONFLICT ROLLBACK,
                        PageNumber				integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Offset			        bigint NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Length 			    bigint NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Hash					    text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        PRIMARY KEY(CourseId, Path))"
			);
			dp.ExecuteNonQuery(
				@"CREATE INDEX cf1 ON CoursesFiles (CourseId, PageNumber)"
			);
			dp.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS SynchronizationFiles"
			);
			// Keyed by course and Url; unlike most tables, Type also rolls back on NULL instead of
			// taking a default.
			dp.ExecuteNonQuery(
				@"CREATE TABLE SynchronizationFiles (
                        CourseId				integer NOT NULL ON CONFLICT ROLLBACK,
                        Url      		    text NOT NULL ON CONFLICT ROLLBACK,
                        Type			        smallint NOT NULL ON CONFLICT ROLLBACK,
                        PageNumber 			integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        MediaId                text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        Hash					    text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        Length 			    bigint NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Removed				boolean NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Added					boolean NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Modified			    date NOT NULL,
                        PRIMARY KEY(CourseId, Url))"
			);
			dp.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS PagesContent"
			);
			dp.ExecuteNonQuery(
				@"CREATE TABLE PagesContent (
                        CourseId				integer NOT NULL ON CONFLICT ROLLBACK,
                        PageNumber 			integer NOT NULL ON CONFLICT ROLLBACK,
                        LessonTitle			text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        ChapterTitle			text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        QuestionTitle			text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        QuestionTitleEn		text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        Question		        text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        QuestionEn		        text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        Answer	        		text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        AnswerEn       		text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        Modified			    date NOT NULL,
                        PRIMARY KEY(CourseId, PageNumber))"
			);
			dp.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS PagesInteractions"
			);
			dp.ExecuteNonQuery(
				@"CREATE TABLE PagesInteractions (
                        CourseId				integer NOT NULL ON CONFLICT ROLLBACK,
                        PageNumber 			integer NOT NULL ON CONFLICT ROLLBACK,
                        Content			    text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        Modified			    date NOT NULL,
                        PRIMARY KEY(CourseId, PageNumber))"
			);
			dp.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS Notes"
			);
			// Notes have their own AUTOINCREMENT Id instead of a composite key, so several notes
			// can exist for the same user, course and page.
			dp.ExecuteNonQuery(
				@"CREATE TABLE Notes (
                        Id						integer PRIMARY KEY AUTOINCREMENT NOT NULL ON CONFLICT ROLLBACK,
                        UserId					integer NOT NULL ON CONFLICT ROLLBACK,
                        CourseId				integer NOT NULL ON CONFLICT ROLLBACK,
                        PageNumber 			integer NOT NULL ON CONFLICT ROLLBACK,
                        Content			    text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        Removed				boolean NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Modified			    date NOT NULL)"
			);
			dp.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS Trees"
			);
			dp.ExecuteNonQuery(
				@"CREATE TABLE Trees (
                        CourseId			integer NOT NULL ON CONFLICT ROLLBACK,
                        Number			    smallint NOT NULL ON CONFLICT ROLLBACK,
                        Guid			    text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        Type			    smallint NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Name			    text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        IsDefault			boolean NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Modified			    date NOT NULL,
                        PRIMARY KEY(CourseId, Number))"
			);
			dp.ExecuteNonQuery(
				@"CREATE INDEX t1 ON Trees(CourseId, Number, IsDefault)"
			);
			dp.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS TreeNodes"
			);
			dp.ExecuteNonQuery(
				@"CREATE TABLE TreeNodes (
                        CourseId               integer NOT NULL ON CONFLICT ROLLBACK,
                        TreeNumber             smallint NOT NULL ON CONFLICT ROLLBACK,
                        PageNumber             integer NOT NULL ON CONFLICT ROLLBACK,
                        LT                     integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        RT                     integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Depth                  integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Modified               date NOT NULL,
                        PRIMARY KEY(CourseId, TreeNumber, PageNumber))"
			);
			dp.ExecuteNonQuery(
				@"CREATE INDEX tn1 ON TreeNodes (CourseId, TreeNumber, PageNumber, Depth);"
			);
			// Orders the nodes of one tree by LT and then RT, so conditions on LT within a course
			// and tree can use the index.
			dp.ExecuteNonQuery(
				@"CREATE INDEX tn2 ON TreeNodes (CourseId, TreeNumber, LT, RT)"
			);
			dp.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS Version"
			);
			dp.ExecuteNonQuery(
				@"CREATE TABLE Version (
                        Major                integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Minor                integer NOT NULL ON CONFLICT REPLACE DEFAULT 0)"
			);
			// The single Version row starts at (1, 0), which is 1000. The update steps that follow
			// in the switch raise it through SetDbVersion, which updates every row, so this must
			// stay the only row.
			dp.ExecuteNonQuery(
				@"INSERT INTO Version (Major, Minor) VALUES (1, 0)"
			);
			dp.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS Instance"
			);
			dp.ExecuteNonQuery(
				@"CREATE TABLE Instance (
                        Guid                 text PRIMARY KEY NOT NULL ON CONFLICT ROLLBACK)"
			);
			// Generated once when the structure is built: 'pc_' followed by a new GUID in its
			// default hyphenated form. A later rebuild from version 0 replaces it with a fresh
			// value.
			dp.ExecuteNonQuery(
				@"INSERT INTO Instance (Guid) VALUES ('pc_" + System.Guid.NewGuid().ToString() + "')"
			);
		}

		/// <summary>
		/// Adds columns with ALTER TABLE. SQLite accepts an added NOT NULL column only when it has
		/// a non-null default, and the '' default is what existing rows receive.
		/// </summary>
		private static void updateToVersion_1001()
		{
			IDatabaseProvider dbProvider = SQLite.GetInstance();
			
			dbProvider.ExecuteNonQuery(
				@"ALTER TABLE OnlineServiceData ADD COLUMN ApplicationBrandingData text NOT NULL ON CONFLICT REPLACE DEFAULT ''");

			dbProvider.ExecuteNonQuery(
				@"ALTER TABLE Courses ADD COLUMN DefaultExerciseConfiguration text NOT NULL ON CONFLICT REPLACE DEFAULT ''");
			
			dbProvider.ExecuteNonQuery(
				@"ALTER TABLE LearnedCoursesConfiguration ADD COLUMN ExercisesConfiguration text NOT NULL ON CONFLICT REPLACE DEFAULT ''");
			
			// Dropped first so that a leftover table cannot make the CREATE below fail.
			dbProvider.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS LearnedPagesConfiguration");

			dbProvider.ExecuteNonQuery(
				@"CREATE TABLE LearnedPagesConfiguration (
                        UserId			    	integer NOT NULL ON CONFLICT ROLLBACK,
                        CourseId				integer NOT NULL ON CONFLICT ROLLBACK,
                        PageNumber 			    integer NOT NULL ON CONFLICT ROLLBACK,
                        ExerciseConfiguration  text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        Removed				    boolean NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Modified			    date NOT NULL,
                        PRIMARY KEY(UserId, CourseId, PageNumber))"
			);
			
			SetDbVersion(1, 1);
		}
		
		/// <summary>
		/// Creates OnlineNotifications. updateToVersion_1003 alters this table, so this step must
		/// run first, as the switch's fall-through order ensures.
		/// </summary>
		private static void updateToVersion_1002()
		{
			IDatabaseProvider dbProvider = SQLite.GetInstance();
			
			dbProvider.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS OnlineNotifications"
			);
			
			dbProvider.ExecuteNonQuery(
				@"CREATE TABLE OnlineNotifications (
                        Id			    	    integer NOT NULL ON CONFLICT ROLLBACK,
                        ValidFrom				date NOT NULL ON CONFLICT ROLLBACK,
                        ValidTo 			    date NOT NULL ON CONFLICT ROLLBACK,
                        Type                   text NOT NULL ON CONFLICT ROLLBACK,
                        Content				text NOT NULL ON CONFLICT ROLLBACK,
                        Disabled			    boolean NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        PRIMARY KEY(Id))"
			);
			
			SetDbVersion(1, 2);
		}
		
		private static void updateToVersion_1003()
		{
			IDatabaseProvider dbProvider = SQLite.GetInstance();
			
			dbProvider.ExecuteNonQuery(
				@"ALTER TABLE LearnedCourses ADD COLUMN SynchronizedTimeZone text NOT NULL ON CONFLICT REPLACE DEFAULT ''");

			// Depends on the table created in updateToVersion_1002; existing notifications receive
			// Synchronized = 0.
			dbProvider.ExecuteNonQuery(
				@"ALTER TABLE OnlineNotifications ADD COLUMN Synchronized bool NOT NULL ON CONFLICT REPLACE DEFAULT 0");
			
			SetDbVersion(1, 3);
		}

		/// <summary>
		/// Creates a one-row Location table whose Zone depends on whether any user session is
		/// stored.
		/// </summary>
		private static void updateToVersion_1004()
		{
			IDatabaseProvider dbProvider = SQLite.GetInstance();
			
			dbProvider.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS Location");

			dbProvider.ExecuteNonQuery(
				@"CREATE TABLE Location (Zone smallint NOT NULL ON CONFLICT REPLACE DEFAULT 0)");

			// A database rebuilt from version 0 has just had UserSessions recreated empty, so it
			// gets UNDEFINED; a database with at least one session gets WORLD. The enum is cast to
			// short to match the smallint column.
			var zone = isFirstRun() ? URL_ZONE.UNDEFINED : URL_ZONE.WORLD;
			dbProvider.ExecuteNonQuery(string.Format("INSERT INTO Location (Zone) VALUES ({0})", (short)zone));

			SetDbVersion(1, 4);
		}

		private static void updateToVersion_1005()
		{
			IDatabaseProvider dbProvider = SQLite.GetInstance();

			dbProvider.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS UserDevice");

			// UserId is the primary key, so each user has at most one DeviceId row.
			dbProvider.ExecuteNonQuery(
				@"CREATE TABLE UserDevice (
                        UserId			   	integer PRIMARY KEY NOT NULL ON CONFLICT ROLLBACK,
                        DeviceId           text NOT NULL ON CONFLICT ROLLBACK)");

			dbProvider.ExecuteNonQuery(
				@"DROP TABLE IF EXISTS RepetitionsHistory");

			// Unlike Repetitions, which keeps one row per user, course and page, this table has
			// its own AUTOINCREMENT Id, so several rows can exist for the same page.
			dbProvider.ExecuteNonQuery(
				@"CREATE TABLE RepetitionsHistory (
                        Id                   integer PRIMARY KEY AUTOINCREMENT NOT NULL ON CONFLICT ROLLBACK,
                        UserId               integer NOT NULL ON CONFLICT ROLLBACK,
                        CourseId             integer NOT NULL ON CONFLICT ROLLBACK,
                        PageNumber           integer NOT NULL ON CONFLICT ROLLBACK,
                        RepetitionDate       text NOT NULL ON CONFLICT REPLACE DEFAULT '',
                        RepetitionDay        integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        LastInterval         integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        UsedInterval         integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        NextInterval         integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Grade                smallint NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        TimeToCheck          integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        TimeToGrade          integer NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        FirstLearn           boolean NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        AlgorithmVersion     smallint NOT NULL ON CONFLICT REPLACE DEFAULT 0,
                        Modified             date NOT NULL)"
			);

			SetDbVersion(1, 5);
		}

		/// <summary>
		/// EXISTS yields 1 when UserSessions has at least one row and 0 when it is empty, so true
		/// means no session row is present.
		/// </summary>
		private static bool isFirstRun()
		{
			return ((IDatabaseProvider)SQLite.GetInstance()).ExecuteInt("SELECT EXISTS(SELECT 1 FROM UserSessions LIMIT 1)") == 0;
		}

		/// <summary>
		/// Reads sqlite_master, so it works even when reading Version itself fails.
		/// checkAndUpdateDatabase uses it to tell a new file from an existing database whose
		/// version read failed.
		/// </summary>
		private static bool hasVersionTable()
		{
			return ((IDatabaseProvider)SQLite.GetInstance()).ExecuteInt("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'Version'") > 0;
		}
		/// <summary>
		/// Combines the first Version row as Major*1000+Minor; for example, (1, 3) gives 1003. An
		/// empty table returns 0, which sends the database through the full rebuild. The encoding
		/// stays unambiguous only while Minor is below 1000.
		/// </summary>
		private static int getDbVersion()
		{
			var dbVersion = 0;
            using(var result = ((IDatabaseProvider)SQLite.GetInstance()).ExecuteReader("SELECT Major, Minor FROM Version")) {
                if (result.Read()) {
                    dbVersion = result.GetInt32(0) * 1000 + result.GetInt32(1);
                }
            }
			return dbVersion;
		}
		/// <summary>
		/// Updates every row of Version because there is no WHERE clause; createStructure_1000
		/// inserts the one row it relies on.
		/// </summary>
		private static void SetDbVersion(short major, short minor)
		{
			((IDatabaseProvider)SQLite.GetInstance()).ExecuteNonQuery(
                String.Format("UPDATE Version SET Major = {0}, Minor = {1};", major, minor)
            );
		}

		/// <summary>
		/// Reports whether the file at SQLite.Path has any content. FileInfo.Length throws when the
		/// file is missing, and that exception, like any other here, is swallowed and turned into
		/// false.
		/// </summary>
		private static bool exists()
		{
			try {
				var fi = new FileInfo(SQLite.Path);
				if (fi != null) {
					return fi.Length > 0;
				}
			} catch{}
			return false;
		}
	}
}
