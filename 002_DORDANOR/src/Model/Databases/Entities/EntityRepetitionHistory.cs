using System;
using System.Data;

namespace DORDANOR.Model.Databases.Entities
{
	/// <summary>
	/// Repetition database entity.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("Id={Id}, UserId={UserId}, CourseId={CourseId}, PageNumber={PageNumber}")]
	public class EntityRepetitionHistory : Entity, IEquatable<EntityRepetitionHistory>
	{
		private int id, userId, courseId, pageNumber, repetitionDay, lastInterval, usedInterval, nextInterval;
		private short grade, algorithmVersion;
		private long timeToCheck, timeToGrade;
		private bool firstLearn;
		private string repetitionDate;
		private DateTime modified;

		/// <summary>
		/// Gets or sets the id.
		/// </summary>
		/// <value>The id.</value>
		public int Id { get { return id; } set { var val = value > 0 ? value : 0; if (val != id) { id = val; changed = true; } } }

		/// <summary>
		/// Gets or sets the user id.
		/// </summary>
		/// <value>The user id.</value>
		public int UserId { get { return userId; } set { var val = value > 0 ? value : 0; if (val != userId) { userId = val; changed = true; } } }

		/// <summary>
		/// Gets or sets the course id.
		/// </summary>
		/// <value>The course id.</value>
		public int CourseId { get { return courseId; } set { var val = value > 0 ? value : 0; if (val != courseId) { courseId = val; changed = true; } } }

		/// <summary>
		/// Gets or sets the page number.
		/// </summary>
		/// <value>The page number.</value>
		public int PageNumber { get { return pageNumber; } set { var val = value > 0 ? value : 0; if (val != pageNumber) { pageNumber = val; changed = true; } } }

		/// <summary>
		/// Gets or sets the repetition date.
		/// </summary>
		/// <value>The repetition date.</value>
		public string RepetitionDate { get { return repetitionDate; } set { var val = value != null ? value.Trim() : string.Empty; if (val != repetitionDate) { repetitionDate = val; changed = true; } } }

		/// <summary>
		/// Gets or sets the day of the repetition.
		/// </summary>
		/// <value>The day of the repetition.</value>
		public int RepetitionDay { get { return repetitionDay; } set { var val = value > 0 ? value : 0; if (val != repetitionDay) { repetitionDay = val; changed = true; } } }

		/// <summary>
		/// Gets or sets the last interval.
		/// </summary>
		/// <value>The last interval.</value>
		public int LastInterval { get { return lastInterval; } set { var val = value > 0 ? value : 0; if (val != lastInterval) { lastInterval = val; changed = true; } } }

		/// <summary>
		/// Gets or sets the used interval.
		/// </summary>
		/// <value>The used interval.</value>
		public int UsedInterval { get { return usedInterval; } set { var val = value > 0 ? value : 0; if (val != usedInterval) { usedInterval = val; changed = true; } } }

		/// <summary>
		/// Gets or sets the next interval.
		/// </summary>
		/// <value>The next interval.</value>
		public int NextInterval { get { return nextInterval; } set { var val = value > 0 ? value : 0; if (val != nextInterval) { nextInterval = val; changed = true; } } }

		/// <summary>
		/// Gets or sets the grade.
		/// </summary>
		/// <value>The grade.</value>
		public short Grade { get { return grade; } set { var val = value < 0 ? (short)0 : value; if (val != grade) { grade = val; changed = true; } } }

		/// <summary>
		/// Gets or sets the time to check.
		/// </summary>
		/// <value>The time to check.</value>
		public long TimeToCheck { get { return timeToCheck; } set { var val = value < 0 ? 0 : value; if (val != timeToCheck) { timeToCheck = val; changed = true; } } }

		/// <summary>
		/// Gets or sets the grade time.
		/// </summary>
		/// <value>The grade time.</value>
		public long TimeToGrade { get { return timeToGrade; } set { var val = value < 0 ? 0 : value; if (val != timeToGrade) { timeToGrade = val; changed = true; } } }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is first learn.
		/// </summary>
		/// <value><c>true</c> if this instance is first learn; otherwise, <c>false</c>.</value>
		public bool FirstLearn { get { return firstLearn; } set { if (value != firstLearn) { firstLearn = value; changed = true; } } }

		/// <summary>
		/// Gets or sets the algorithm version.
		/// </summary>
		/// <value>The algorithm version.</value>
		public short AlgorithmVersion { get { return algorithmVersion; } set { var val = value < 0 ? (short)0 : value; if (val != algorithmVersion) { algorithmVersion = val; changed = true; } } }

		/// <summary>
		/// Gets or sets the modified date/time.
		/// </summary>
		/// <value>The modified date/time.</value>
		public DateTime Modified { get { return modified; } set { if (value != modified) { modified = value; changed = true; } } }

		/// <summary>
		/// Initializes a new instance of the <see cref="EntityRepetitionHistory"/> class.
		/// </summary>
		public EntityRepetitionHistory()
		{
			// A new entity starts with every field at its default and the changed flag cleared.
			Clear();
		}

		/// <summary>
		/// Load by id.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <returns><c>true</c> on success, <c>false</c> otherwise.</returns>
		public bool Load(int id)
		{
			// Clearing first means a failed or rejected load leaves the entity reset to defaults
			// rather than holding the previous record's values.
			Clear();

			// Ids that are zero or negative are never looked up and behave like a missing row.
			if (id <= 0)
				return false;

			var query = string.Format("SELECT UserId, CourseId, PageNumber, RepetitionDate, RepetitionDay, LastInterval, UsedInterval, NextInterval, Grade, TimeToCheck, TimeToGrade, FirstLearn, AlgorithmVersion, Modified FROM RepetitionsHistory WHERE Id = {0}", id);

			using (var result = Database.GetProvider().ExecuteReader(query))
			{
				if (result.Read())
				{
					this.id = id;
					// Fields are assigned directly rather than through the setters, so stored
					// values skip the negative-to-zero clamping and date trimming and do not set
					// the changed flag. The ordinals below must follow the column order of the
					// SELECT.
					this.userId = result.GetInt32(0);
					this.courseId = result.GetInt32(1);
					this.pageNumber = result.GetInt32(2);
					this.repetitionDate = result.GetString(3);
					this.repetitionDay = result.GetInt32(4);
					this.lastInterval = result.GetInt32(5);
					this.usedInterval = result.GetInt32(6);
					this.nextInterval = result.GetInt32(7);
					this.grade = result.GetInt16(8);
					this.timeToCheck = result.GetInt64(9);
					this.timeToGrade = result.GetInt64(10);
					this.firstLearn = result.GetBoolean(11);
					this.algorithmVersion = result.GetInt16(12);
					this.modified = result.GetDateTime(13);

					// A freshly loaded record matches the database, so Update and Insert do
					// nothing until a property setter changes a value.
					changed = false;

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Update the database from the entity.
		/// </summary>
		/// <returns><c>true</c> on success, <c>false</c> otherwise.</returns>
		public override bool Update()
		{
			// Updating needs both an unsaved change and an existing id. A new record must go
			// through Insert first.
			if (!changed || !IsValid())
				return false;

			var provider = Database.GetProvider();

			provider.PrepareQuery("UPDATE RepetitionsHistory SET "
				+ " UserId = $UserId, "
				+ " CourseId = $CourseId, "
				+ " PageNumber = $PageNumber, "
				+ " RepetitionDate = $RepetitionDate,"
				+ " RepetitionDay = $RepetitionDay,"
				+ " LastInterval = $LastInterval,"
				+ " UsedInterval = $UsedInterval,"
				+ " NextInterval = $NextInterval,"
				+ " Grade = $Grade,"
				+ " TimeToCheck = $TimeToCheck,"
				+ " TimeToGrade = $TimeToGrade,"
				+ " FirstLearn = $FirstLearn,"
				+ " AlgorithmVersion = $AlgorithmVersion, "
				+ " Modified = $Modified"
				+ " WHERE Id = $Id");

			provider.AddParam("Id", this.id, DbType.Int32);
			provider.AddParam("UserId", this.userId, DbType.Int32);
			provider.AddParam("CourseId", this.courseId, DbType.Int32);
			provider.AddParam("PageNumber", this.pageNumber, DbType.Int32);
			provider.AddParam("RepetitionDate", this.repetitionDate, DbType.String);
			provider.AddParam("RepetitionDay", this.repetitionDay, DbType.Int32);
			provider.AddParam("LastInterval", this.lastInterval, DbType.Int32);
			provider.AddParam("UsedInterval", this.usedInterval, DbType.Int32);
			provider.AddParam("NextInterval", this.nextInterval, DbType.Int32);
			provider.AddParam("Grade", this.grade, DbType.Int16);
			provider.AddParam("TimeToCheck", this.timeToCheck, DbType.Int64);
			provider.AddParam("TimeToGrade", this.timeToGrade, DbType.Int64);
			provider.AddParam("FirstLearn", this.firstLearn, DbType.Boolean);
			provider.AddParam("AlgorithmVersion", this.algorithmVersion, DbType.Int16);
			provider.AddParam("Modified", this.modified, DbType.DateTime);

			var ret = provider.ExecuteNonQuery();
			// The changed flag stays set when no row matched the id, so a later call can retry
			// with the same values.
			if (ret > 0)
				changed = false;

			return ret > 0;
		}

		/// <summary>
		/// Insert to the database from the entity.
		/// </summary>
		/// <returns><c>true</c> on success, <c>false</c> otherwise.</returns>
		public override bool Insert()
		{
			// Insert needs a user, course and page. The setters turn negative input into zero, so
			// a negative id is rejected here too. Id is not in the column list, so the id held by
			// the entity is not written.
			if (!changed || userId == 0 || courseId == 0 || pageNumber == 0)
				return false;

			var provider = Database.GetProvider();

			provider.PrepareQuery("INSERT INTO RepetitionsHistory"
				+ " (UserId, CourseId, PageNumber, RepetitionDate, RepetitionDay, LastInterval, UsedInterval, NextInterval, Grade, TimeToCheck, TimeToGrade, FirstLearn, AlgorithmVersion, Modified)"
				+ " VALUES ($UserId, $CourseId, $PageNumber, $RepetitionDate, $RepetitionDay, $LastInterval, $UsedInterval, $NextInterval, $Grade, $TimeToCheck, $TimeToGrade, $FirstLearn, $AlgorithmVersion, $Modified)");

			provider.AddParam("UserId", this.userId, DbType.Int32);
			provider.AddParam("CourseId", this.courseId, DbType.Int32);
			provider.AddParam("PageNumber", this.pageNumber, DbType.Int32);
			provider.AddParam("RepetitionDate", this.repetitionDate, DbType.String);
			provider.AddParam("RepetitionDay", this.repetitionDay, DbType.Int32);
			provider.AddParam("LastInterval", this.lastInterval, DbType.Int32);
			provider.AddParam("UsedInterval", this.usedInterval, DbType.Int32);
			provider.AddParam("NextInterval", this.nextInterval, DbType.Int32);
			provider.AddParam("Grade", this.grade, DbType.Int16);
			provider.AddParam("TimeToCheck", this.timeToCheck, DbType.Int64);
			provider.AddParam("TimeToGrade", this.timeToGrade, DbType.Int64);
			provider.AddParam("FirstLearn", this.firstLearn, DbType.Boolean);
			provider.AddParam("AlgorithmVersion", this.algorithmVersion, DbType.Int16);
			provider.AddParam("Modified", this.modified, DbType.DateTime);

			var ret = provider.ExecuteNonQuery();
			if (ret > 0)
				changed = false;

			return ret > 0;
		}

		/// <summary>
		/// Delete from the database by the Id.
		/// </summary>
		/// <returns><c>true</c> on success, <c>false</c> otherwise.</returns>
		public override bool Delete()
		{
			// Id is zero both before a successful Load and after a successful Delete, so the
			// entity skips the query in those cases.
			if (Id == 0)
				return false;

			// The id is an int, so formatting it into the statement can only produce a number.
			var ret = Database.GetProvider().ExecuteNonQuery(string.Format("DELETE FROM RepetitionsHistory WHERE Id = {0}", id));

			// After the row is gone the entity is reset. Its id becomes zero, so IsValid fails and
			// Update and Delete then return false.
			if (ret > 0)
				Clear();

			return ret > 0;
		}

		/// <summary>
		/// Check if the entity is valid for db operation.
		/// </summary>
		/// <returns><c>true</c>, if valid, <c>false</c> otherwise.</returns>
		public override bool IsValid()
		{
			// Only the id is checked. Insert does its own checks on the user, course and page.
			return id > 0;
		}

		/// <summary>
		/// Clear the instance.
		/// </summary>
		public override void Clear()
		{
			id = 0;
			userId = 0;
			courseId = 0;
			pageNumber = 0;
			// An empty string is used instead of null, matching what the RepetitionDate setter
			// stores for null input.
			repetitionDate = string.Empty;
			repetitionDay = 0;
			lastInterval = 0;
			usedInterval = 0;
			nextInterval = 0;
			grade = 0;
			timeToCheck = 0;
			timeToGrade = 0;
			firstLearn = false;
			algorithmVersion = 0;
			// DateTime.MinValue marks a record that has never been loaded or had Modified set.
			modified = DateTime.MinValue;

			// A cleared entity counts as unchanged. Setting any property to a value that differs
			// from these defaults makes Insert possible.
			changed = false;
		}

		/// <summary>
		/// Equals the specified entity.
		/// </summary>
		/// <param name="e">Entity.</param>
		/// <returns><c>true</c>, if specified entity is equal, <c>false</c> otherwise.</returns>
		public bool Equals(EntityRepetitionHistory e)
		{
			if (e == null)
				return false;

			if (object.ReferenceEquals(this, e))
				return true;

			// Equality uses only the id. Any two entities with id zero, such as unsaved ones,
			// compare equal whatever their other values.
			return this.id == e.id;
		}

		/// <summary>
		/// Determines whether the specified <see cref="Entity"/>
		/// is equal to the current <see cref="EntityRepetitionHistory"/>.
		/// </summary>
		/// <returns><c>true</c>, if specified entity is equal to the current
		/// <see cref="EntityRepetitionHistory"/>; otherwise, <c>false</c>.</returns>
		/// <param name="e">The <see cref="Entity"/> to compare with the current
		/// <see cref="EntityRepetitionHistory"/>.</param>
		public override bool Equals(Entity e)
		{
			return this.Equals(e as EntityRepetitionHistory);
		}

		/// <summary>
		/// Determines whether the specified <see cref="object"/> is equal to the current <see cref="EntityRepetitionHistory"/>.
		/// </summary>
		/// <param name="obj">The <see cref="object"/> to compare with the current <see cref="EntityRepetitionHistory"/>.</param>
		/// <returns><c>true</c> if the specified <see cref="object"/> is equal to the current
		/// <see cref="EntityRepetitionHistory"/>; otherwise, <c>false</c>.</returns>
		public override bool Equals(object obj)
		{
			return this.Equals(obj as EntityRepetitionHistory);
		}

		/// <summary>
		/// Serves as a hash function for a <see cref="EntityRepetitionHistory"/> object.
		/// </summary>
		/// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
		public override int GetHashCode()
		{
			// The hash follows the id so it stays consistent with Equals. Changing Id, or calling
			// Load, Clear or Delete, changes the hash, so an entity should not be modified while
			// it sits in a hash-based collection.
			return id.GetHashCode();
		}
	}
}
