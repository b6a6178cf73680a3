/*
 * Writes a learned course's synchronization XML from one user's data, applies it to another user,
 * and checks the stored result. It works on a fresh SQLite database created by
 * SQLiteDbSchema.Init. The Sync subclass exposes the protected GenerateXmlFile and
 * SynchronizeDatabase. SwitchUser picks whose data is written, while the LearnedCourse passed to
 * Apply picks whose row receives it. The optimization record is filled from a seeded Random, with
 * marker values that pin its encoded byte layout. A second test hand-assembles synchronization
 * tags and reads them back with XmlTagCourseParser to check enum, language and day conversions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using DORDANOR.Controllers;
using DORDANOR.Controllers.Course;
using DORDANOR.Controllers.Course.Synchronization;
using DORDANOR.data;
using DORDANOR.data.course;
using DORDANOR.data.course.items;
using DORDANOR.Model.Core;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Model.Databases.SQLiteProvider;
using DORDANOR.Utils.Converters;
using Xunit;
using XmlTagCourse = DORDANOR.Controllers.Course.Synchronization.XmlTagCourse;

namespace DORDANOR.Tests
{
	public class SynchronizationFormatTests
	{
		// Opens the protected upload/apply steps of a public course's synchronization.
		private class Sync : PublicCourseSynchronizationDataController
		{
			public Sync(MainController ctrl) : base(ctrl) { }
			/// <summary>
			/// Returns the path of the generated XML file, which the caller deletes.
			/// </summary>
			public string Write(LearnedCourse lc) => GenerateXmlFile(lc, DateTime.MinValue, TimeSpan.Zero);
			public void Apply(LearnedCourse lc, string xmlPath) => SynchronizeDatabase(lc, xmlPath, TimeSpan.Zero);
		}

		/// <summary>
		/// Flattens every array of the record, in a fixed order, into one list so two records
		/// compare element by element in a single Assert.Equal.
		/// </summary>
		private static IEnumerable<object> values(OptimizationRecord r)
		{
			var arrays = new Array[] { r.OFM, r.RFM, r.Cases, r.DFM, r.DFCases, r.Ret, r.RetCases, r.FirstGradeGraph, r.FirstGradeCases, r.FIGradeGraph, r.FIGradeGraphCases };
			return arrays.SelectMany(a => a.Cast<object>()).ToList();
		}

		// Sets every element of an array of any rank.
		private static void fill(Array a, Func<object> next)
		{
			// Turns the linear index n into one index per dimension, last dimension fastest. For a
			// 2×3 array, n = 4 gives idx[1] = 4 % 3 = 1 and rest = 1, then idx[0] = 1 % 2 = 1, so
			// element [1,1].
			var idx = new int[a.Rank];
			for (int n = 0; n < a.Length; n++)
			{
				int rest = n;
				for (int d = a.Rank - 1; d >= 0; d--)
				{
					idx[d] = rest % a.GetLength(d);
					rest /= a.GetLength(d);
				}
				a.SetValue(next(), idx);
			}
		}

		private static void insertLearnedCourse(int userId, OptimizationRecord rec, long rev, DateTime modified)
		{
			// Stores the record serialized with ToBytes together with its revision and
			// modification time.
			Assert.True(new EntityLearnedCourse { UserId = userId, CourseId = 1, TreeNumber = 1, OptRec = OptimizationRecord.ToBytes(rec), OptRecRev = rev, Modified = modified }.Insert());
		}

		[Fact]
		public void LearnedCourseRecordAndConfigurationsGoThroughSynchronizationXml()
		{
			// A new folder each run keeps rows from other tests out of this database.
			SQLiteDbSchema.Init(Path.Combine(TestDatabase.NewFolder(), "UserData.dat"), null);
			Assert.True(new EntityCourse { Guid = "course-a", Path = "/c/course.bin", Type = COURSE_TYPE.REGULAR }.Insert());

			// The fixed seed 7 gives the same filled values on every run.
			var rnd = new Random(7);
			var rec = new OptimizationRecord();
			// Each group is filled with values of its arrays' element type: ushort, byte, or
			// double spread over -100 to 100.
			foreach (var a in new Array[] { rec.OFM, rec.RFM, rec.Cases, rec.DFM, rec.DFCases, rec.FirstGradeCases, rec.FIGradeGraphCases })
				fill(a, () => (ushort)rnd.Next(65536));
			foreach (var a in new Array[] { rec.Ret, rec.RetCases })
				fill(a, () => (byte)rnd.Next(256));
			foreach (var a in new Array[] { rec.FirstGradeGraph, rec.FIGradeGraph })
				fill(a, () => rnd.NextDouble() * 200 - 100);
			// Known values at the first element of three arrays serve as markers for the byte
			// checks on the encoded record.
			rec.OFM[0, 0] = 0x1234;
			rec.Ret[0, 0, 0] = 0xAB;
			rec.FirstGradeGraph[0] = 1.5;

			// User 1 learned on this machine; user 2's row is older and carries an older record.
			insertLearnedCourse(1, rec, 3, new DateTime(2024, 5, 1, 10, 0, 0));
			// User 2's row is older and at revision 0, so user 1's revision 3 is the newer one.
			insertLearnedCourse(2, new OptimizationRecord(), 0, new DateTime(2024, 1, 1));
			// User 1 also set two pages' exercises and the repetitions of a day; user 3 keeps a setting of its own.
			foreach (int page in new[] { 1, 2 })
				Assert.True(new EntityLearnedPageConfiguration { UserId = 1, CourseId = 1, PageNumber = page, ExerciseConfiguration = "page " + page, Modified = new DateTime(2024, 5, 1) }.Insert());
			Assert.True(new EntityLearnedCourseConfiguration { UserId = 1, CourseId = 1, RepetitionsPerDay = 50, Modified = new DateTime(2024, 5, 1) }.Insert());
			// User 3's own setting must come through the apply unchanged.
			Assert.True(new EntityLearnedCourseConfiguration { UserId = 3, CourseId = 1, RepetitionsPerDay = 7, Modified = new DateTime(2024, 1, 1) }.Insert());

			using (var ctrl = new MainController())
			using (var sync = new Sync(ctrl))
			{
				// The XML is generated from user 1's data.
				sync.SwitchUser(1);
				var lc1 = new LearnedCourse();
				Assert.True(lc1.Load(1, 1));
				string xmlPath = sync.Write(lc1);
				try
				{
					// On the wire: Base64 of deflated big-endian values, 37560 bytes.
					string b64 = Regex.Match(File.ReadAllText(xmlPath), "<opt-rec>([^<]+)</opt-rec>").Groups[1].Value;
					byte[] raw;
					using (var ds = new DeflateStream(new MemoryStream(Convert.FromBase64String(b64)), CompressionMode.Decompress))
					using (var ms = new MemoryStream())
					{
						ds.CopyTo(ms);
						raw = ms.ToArray();
					}
					Assert.Equal(37560, raw.Length);
					// OFM[0,0] = 0x1234 opens the record as four big-endian bytes. Ret[0,0,0] =
					// 0xAB sits at offset 4960 as two bytes, and FirstGradeGraph[0] = 1.5 at
					// offset 36960 as eight bytes in reverse of BitConverter's little-endian
					// order.
					Assert.Equal(new byte[] { 0, 0, 0x12, 0x34 }, raw.Take(4));
					Assert.Equal(new byte[] { 0, 0xAB }, raw.Skip(4960).Take(2));
					Assert.Equal(BitConverter.GetBytes(1.5).Reverse(), raw.Skip(36960).Take(8));

					var lc2 = new LearnedCourse();
					Assert.True(lc2.Load(2, 1));
					// Applies user 1's file to user 2's learned course.
					sync.Apply(lc2, xmlPath);
				}
				finally
				{
					// Removes the XML file even when an assertion above fails.
					File.Delete(xmlPath);
				}
			}

			var stored = new EntityLearnedCourse();
			Assert.True(stored.Load(2, 1));
			// User 2 now holds revision 3 and exactly the values of user 1's record.
			Assert.Equal(3, stored.OptRecRev);
			Assert.Equal(values(rec), values(OptimizationRecord.FromBytes(stored.OptRec)));
			// User 1's two page settings reached user 2.
			foreach (int page in new[] { 1, 2 })
			{
				var pageConfiguration = new EntityLearnedPageConfiguration();
				Assert.True(pageConfiguration.Load(2, 1, page));
				Assert.Equal("page " + page, pageConfiguration.ExerciseConfiguration);
			}
			var configuration = new EntityLearnedCourseConfiguration();
			Assert.True(configuration.Load(2, 1));
			// User 2 takes the 50 repetitions a day, while user 3's own row still holds 7.
			Assert.Equal(50, configuration.RepetitionsPerDay);
			Assert.True(configuration.Load(3, 1));
			Assert.Equal(7, configuration.RepetitionsPerDay);
		}

		[Fact]
		public void EnumsLanguagesAndDaysRoundTripThroughSynchronizationTags()
		{
			var types = (ITEM_TYPE[])Enum.GetValues(typeof(ITEM_TYPE));
			var tags = (ITEM_TAG[])Enum.GetValues(typeof(ITEM_TAG));
			var levels = (ITEM_LEVEL[])Enum.GetValues(typeof(ITEM_LEVEL));
			var contents = (CONTENT_TYPE[])Enum.GetValues(typeof(CONTENT_TYPE));
			// One page per ITEM_TAG value; the other enums are indexed modulo their length so
			// shorter enums repeat instead of running past their end.
			var pages = Enumerable.Range(0, tags.Length).Select(i => new XmlTagPage { Number = i + 1, Type = types[i % types.Length], Tag = tags[i], Level = levels[i % levels.Length], ContentType = contents[i % contents.Length] }).ToList();
			// One tree per TOC_TYPE value and one file per COURSE_FILE_TYPE value.
			var trees = ((TOC_TYPE[])Enum.GetValues(typeof(TOC_TYPE))).Select((t, i) => new XmlTagTree { Number = (short)i, Guid = "t" + i, Type = t }).ToList();
			var files = ((COURSE_FILE_TYPE[])Enum.GetValues(typeof(COURSE_FILE_TYPE))).Select((t, i) => new XmlTagSynchronizationFile { Url = "/media/1/f" + i, Type = t }).ToList();
			// DE, given in upper case, must read back as de.
			var course = new XmlTagCourse { Type = COURSE_TYPE.PLACEMENT_TEST_YLE, LanguageSource = Language.FromString("en"), LanguageTaught = Language.FromString("DE"), Modified = new DateTime(2024, 5, 1, 10, 0, 0) };
			// A leap day and the day after it, in the next month, check day counts against written
			// dates across a month end.
			int leapDay = DateInDays.ToDays(new DateTime(2024, 2, 29));
			var day = new XmlTagCalendarDay { Date = leapDay, Disabled = true };
			var drill = new XmlTagDrill { PageNumber = 3, Date = leapDay + 1, Counter = 2 };

			// The wrapper's course-id must match the g passed to XmlTagCourseParser, or the parser
			// finds nothing.
			string xml = "<synchronization xmlns=\"http://learnsync.example/synchronization/1.0\"><course course-id=\"g\">" + course.ToXml()
				+ string.Concat(pages.Select(p => p.ToXml())) + string.Concat(trees.Select(t => t.ToXml())) + string.Concat(files.Select(f => f.ToXml()))
				+ day.ToXml() + drill.ToXml() + "</course></synchronization>";
			string path = Path.Combine(TestDatabase.NewFolder(), "sync.xml");
			File.WriteAllText(path, xml);
			var parser = new XmlTagCourseParser(path, "g");

			// Anonymous types compare by value, so the parsed pages must match the written ones
			// field by field and in order.
			Assert.Equal(pages.Select(p => new { p.Number, p.Type, p.Tag, p.Level, p.ContentType }), parser.GetEnumerator<XmlTagPage>().Select(p => new { p.Number, p.Type, p.Tag, p.Level, p.ContentType }));
			Assert.Equal(trees.Select(t => t.Type), parser.GetEnumerator<XmlTagTree>().Select(t => t.Type));
			Assert.Equal(files.Select(f => f.Type), parser.GetEnumerator<XmlTagSynchronizationFile>().Select(f => f.Type));
			var c = parser.GetFirst<XmlTagCourse>();
			Assert.Equal(new object[] { COURSE_TYPE.PLACEMENT_TEST_YLE, "en", "de", course.Modified }, new object[] { c.Type, Language.ToString(c.LanguageSource), Language.ToString(c.LanguageTaught), c.Modified });
			Assert.Equal(leapDay, parser.GetFirst<XmlTagCalendarDay>().Date);
			Assert.Equal(leapDay + 1, parser.GetFirst<XmlTagDrill>().Date);

			// The wire strings: lower case, '_' written '-', languages as ISO codes, days as dates.
			foreach (string s in new[] { "type=\"exercise-once\"", "tag=\"yle-grammar\"", "level=\"c2\"", "content-type=\"interactive-video\"", "type=\"placement-test-yle\"",
				"type=\"page-media\"", "type=\"regular\"", "language-source=\"en\"", "language-taught=\"de\"", "date=\"2024-02-29\"", "date=\"2024-03-01\"" })
				Assert.Contains(s, xml);
		}
	}
}
