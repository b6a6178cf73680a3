/*
 * Describes one course on a user's course list as a JSON data contract. It holds metadata, the
 * language pair, tree selection, daily progress counters, sync state, the last page position and
 * the course trees. Identity rests on guid alone: Equals, GetHashCode and
 * JLearnedCoursesEqualityComparer all compare or hash only guid. So two entries with the same guid
 * but different ids count as one course in sets, dictionaries and Distinct.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;


namespace DORDANOR.Controllers
{
	[DataContract]
	[DebuggerDisplay("id={id}, guid={guid}, status={status}")]
	public class JLearnedCourses : IEquatable<JLearnedCourses>
	{
		[DataMember(Name = "id")]
		public int id;
		[DataMember(Name = "guid")]
		public string guid;
		[DataMember(Name = "title")]
		public string title;
		[DataMember(Name = "author")]
		public string author;
		[DataMember(Name = "titlePrefix")]
		public string titlePrefix;
		[DataMember(Name = "titleSubtitle")]
		public string titleSubtitle;
		[DataMember(Name = "path")]
		public string path;
		[DataMember(Name = "lastSync")]
		public string lastSync;
		[DataMember(Name = "languageSource")]
		public string languageSource;
		[DataMember(Name = "languageTaught")]
		public string languageTaught;
		[DataMember(Name = "selectedUnitNumber")]
		public int selectedUnitNumber;
		[DataMember(Name = "isMovieCourse")]
		public bool isMovieCourse;
		[DataMember(Name = "isPrivateCourse")]
		public bool isPrivateCourse;
		[DataMember(Name = "type")]
		public string type;
		[DataMember(Name = "version")]
		public string version;
		[DataMember(Name = "pagesPerDay")]
		public int pagesPerDay;
		[DataMember(Name = "status")]
		public string status;
		[DataMember(Name = "logoUrl")]
		public string logoUrl;
		[DataMember(Name = "ownerId")]
		public int ownerId;
		[DataMember(Name = "createDate")]
		public string createDate;
		[DataMember(Name = "rightsOwner")]
		public string rightsOwner;
		[DataMember(Name = "treeNumber")]
		public short treeNumber;
		[DataMember(Name = "defTreeNumber")]
		public short defTreeNumber;
		[DataMember(Name = "treeGuid")]
		public string treeGuid;
		[DataMember(Name = "defTreeGuid")]
		public string defTreeGuid;
		[DataMember(Name = "allPages")]
		public int allPages;
		[DataMember(Name = "introducedPages")]
		public int introducedPages;
		[DataMember(Name = "todayDonePages")]
		public int todayDonePages;
		[DataMember(Name = "scheduledRepetitions")]
		public int scheduledRepetitions;
		[DataMember(Name = "leftRepetitions")]
		public int leftRepetitions;
		[DataMember(Name = "pagesConfiguration")]
		public string pagesConfiguration;
		[DataMember(Name = "courseSize")]
		public long courseSize;
		[DataMember(Name = "performSynchronization")]
		public bool performSynchronization;
		[DataMember(Name = "modified")]
		public string modified;
		[DataMember(Name = "modifiedUTC")]
		public string modifiedUTC;
		[DataMember(Name = "lastPagePosition")]
		public JLearnedCourseLastPagePosition lastPagePosition; // Pozycja ostatniej strony
		[DataMember(Name = "trees")]
		public List<JLearnedCourseTree> trees;

		/// <summary>
		/// Every string starts empty and every nested object and list is created, so a constructed
		/// instance has no null fields. GetHashCode in particular relies on guid not being null.
		/// </summary>
		public JLearnedCourses()
		{
			id = 0;
			guid = string.Empty;
			isMovieCourse = false;
			isPrivateCourse = false;
			title = string.Empty;
			titlePrefix = string.Empty;
			titleSubtitle = string.Empty;
			languageSource = string.Empty;
			languageTaught = string.Empty;
			selectedUnitNumber = 0;
			path = string.Empty;
			lastSync = string.Empty;
			author = string.Empty;
			type = string.Empty;
			version = string.Empty;
			pagesPerDay = 0;
			status = string.Empty;
			logoUrl = string.Empty;
			ownerId = 0;
			createDate = string.Empty;
			rightsOwner = string.Empty;
			treeNumber = 0;
			defTreeNumber = 0;
			treeGuid = string.Empty;
			defTreeGuid = string.Empty;
			pagesConfiguration = string.Empty;
			performSynchronization = false;
			modified = string.Empty;
			modifiedUTC = string.Empty;
			courseSize = 0;
			introducedPages = 0;
			todayDonePages = 0;
			leftRepetitions = 0;
			scheduledRepetitions = 0;
			allPages = 0;
			lastPagePosition = new JLearnedCourseLastPagePosition();
			trees = new List<JLearnedCourseTree>();
		}

		/// <summary>
		/// Null is never equal, and the same reference is equal at once. Otherwise only guid is
		/// compared, with ordinal case-sensitive string equality, so guids "abc" and "ABC" make two
		/// distinct courses.
		/// </summary>
		public bool Equals(JLearnedCourses c)
		{
			if (c == null)
			{
				return false;
			}

			if (ReferenceEquals(this, c))
			{
				return true;
			}

			return guid == c.guid;
		}

		/// <summary>
		/// Goes through the typed overload. Anything that is not a JLearnedCourses becomes null
		/// after the as cast and compares unequal.
		/// </summary>
		public override bool Equals(object obj)
		{
			return Equals(obj as JLearnedCourses);
		}

		/// <summary>
		/// Must stay in step with Equals, which looks only at guid, so the hash is the guid
		/// string's own hash.
		/// </summary>
		public override int GetHashCode()
		{
			return guid.GetHashCode();
		}
	}

	/// <summary>
	/// Guid-based comparer to pass to collections or LINQ. A null on either side, including two
	/// nulls, compares unequal, and a null course or null guid hashes to 0.
	/// </summary>
	public class JLearnedCoursesEqualityComparer : IEqualityComparer<JLearnedCourses>
	{
		public bool Equals(JLearnedCourses a, JLearnedCourses b)
		{
			if (a == null || b == null)
			{
				return false;
			}

			return a.guid == b.guid;
		}

		public int GetHashCode(JLearnedCourses c)
		{
			if (c == null)
			{
				return 0;
			}

			return c.guid?.GetHashCode() ?? 0;
		}
	}
}
