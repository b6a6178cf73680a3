using System;
using System.Data;
using System.Linq;
using System.Text;

namespace DORDANOR.Model.Databases.Entities
{
	/// <summary>
	/// Page content Entity
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("CourseId={CourseId}, PageNumber={PageNumber}")]
	public class EntityPageContent : Entity, IEquatable<EntityPageContent>
	{
		#region Public Accessors

		private int courseId = 0;
		/// <summary>
		/// Gets or sets the identifier of the course containing this page
		/// </summary>
		public int CourseId
		{
			get { return courseId; }
			set {
				// Ids below 1 are stored as 0, the value IsValid and Delete read as having no key.
				var valueTmp = (value > 0) ? value : 0;
				// Only a real difference raises the changed flag, so Update and Insert skip writes
				// when the same value is assigned again.
				if (valueTmp != courseId) {
					courseId = valueTmp;
					changed = true;
				}
			}
		}

		private int pageNumber = 0;
		/// <summary>
		/// Gets or sets the number of the page the content belongs to
		/// </summary>
		public int PageNumber
		{
			get { return pageNumber; }
			set {
				// The page number is clamped the same way; zero marks this content as not tied to
				// any page yet.
				var valueTmp = (value > 0) ? value : 0;
				if (valueTmp != pageNumber) {
					pageNumber = valueTmp;
					changed = true;
				}
			}
		}

		private string lessonTitle = string.Empty;
		/// <summary>
		/// Gets or sets the heading for the current lesson
		/// </summary>
		public string LessonTitle
		{
			get { return lessonTitle; }
			set {
				// Every text field is trimmed and null becomes empty, so surrounding whitespace
				// alone never counts as a change and stored texts are never null.
				var valueTmp = (value != null) ? value.Trim() : string.Empty;
				if (valueTmp != lessonTitle) {
					lessonTitle = valueTmp;
					changed = true;
				}
			}
		}

		private string chapterTitle = string.Empty;
		/// <summary>
		/// Gets or sets the heading for the current chapter
		/// </summary>
		public string ChapterTitle
		{
			get { return chapterTitle; }
			set {
				var valueTmp = (value != null) ? value.Trim() : string.Empty;
				if (valueTmp != chapterTitle) {
					chapterTitle = valueTmp;
					changed = true;
				}
			}
		}

		private string questionTitle = string.Empty;
		/// <summary>
		/// Gets or sets the heading for the current question
		/// </summary>
		public string QuestionTitle
		{
			get { return questionTitle; }
			set {
				var valueTmp = (value != null) ? value.Trim() : string.Empty;
				if (valueTmp != questionTitle) {
					questionTitle = valueTmp;
					changed = true;
				}
			}
		}

		private string questionTitleEn = string.Empty;
		/// <summary>
		/// Gets or sets the English heading for the current question
		/// </summary>
		public string QuestionTitleEn
		{
			get { return questionTitleEn; }
			set {
				var valueTmp = (value != null) ? value.Trim() : string.Empty;
				if (valueTmp != questionTitleEn) {
					questionTitleEn = valueTmp;
					changed = true;
				}
			}
		}

		private string question = string.Empty;
		/// <summary>
		/// Gets or sets the question text for the student
		/// </summary>
		public string Question
		{
			get { return question; }
			set {
				var valueTmp = (value != null) ? value.Trim() : string.Empty;
				if (valueTmp != question) {
					question = valueTmp;
					changed = true;
				}
			}
		}

		private string questionEn = string.Empty;
		/// <summary>
		/// Gets or sets the English question text for the student
		/// </summary>
		public string QuestionEn
		{
			get { return questionEn; }
			set {
				var valueTmp = (value != null) ? value.Trim() : string.Empty;
				if (valueTmp != questionEn) {
					questionEn = valueTmp;
					changed = true;
				}
			}
		}

		private string answer = string.Empty;
		/// <summary>
		/// Gets or sets the answer text for the student
		/// </summary>
		public string Answer
		{
			get { return answer; }
			set {
				var valueTmp = (value != null) ? value.Trim() : string.Empty;
				if (valueTmp != answer) {
					answer = valueTmp;
					changed = true;
				}
			}
		}

		private string answerEn = string.Empty;
		/// <summary>
		/// Gets or sets the English answer text for the student
		/// </summary>
		public string AnswerEn
		{
			get { return answerEn; }
			set {
				var valueTmp = (value != null) ? value.Trim() : string.Empty;
				if (valueTmp != answerEn) {
					answerEn = valueTmp;
					changed = true;
				}
			}
		}

		private DateTime modified = DateTime.MinValue;
		/// <summary>
		/// Gets or sets the timestamp of change to Page
		/// </summary>
		public DateTime Modified
		{
			get { return modified; }
			set { 
				if (value != modified) {
					modified = value;
					changed = true;
				}
			}
		}

		#endregion // Public Accessors

		/// <summary>
		/// Initializes a new instance of the <see cref="EntityPageContent"/> class
		/// </summary>
		public EntityPageContent()
		{
			Clear();
		}

		/// <summary>
		/// Loads the entity data for the specified page
		/// </summary>
		/// <param name="courseId">Identifier of the course containing this page</param>
		/// <param name="pageNum">Page number</param>
		/// <returns>Indication whether the entity was successfully loaded</returns>
		public bool Load(int courseId, int pageNum)
		{
			// Clearing first guarantees that a missing row leaves an empty, unchanged entity
			// instead of values left over from earlier use.
			Clear();
			if (courseId <= 0 || pageNum <= 0)
				return false;

			var provider = Database.GetProvider();
			provider.PrepareQuery("SELECT LessonTitle, ChapterTitle, QuestionTitle, QuestionTitleEn, Question, QuestionEn, Answer, AnswerEn, Modified FROM PagesContent WHERE CourseId = $CourseId AND PageNumber = $PageNumber");
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("PageNumber", pageNum, DbType.Int32);

			using (var reader = provider.ExecuteReader()) {
				if (reader.Read()) {
					// Fields are assigned directly so that loading does not set the changed flag
					// that the setters would raise.
					this.courseId = courseId;
					pageNumber = pageNum;

					lessonTitle = reader.GetString(0);
					chapterTitle = reader.GetString(1);
					questionTitle = reader.GetString(2);
					questionTitleEn = reader.GetString(3);
					question = reader.GetString(4);
					questionEn = reader.GetString(5);
					answer = reader.GetString(6);
					answerEn = reader.GetString(7);
					modified = reader.GetDateTime(8);

					// The loaded entity matches the stored row, so an immediate Update returns
					// false without touching the database.
					changed = false;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Updates a corresponding page record in the database
		/// </summary>
		/// <returns>Indication whether the record was successfully updated</returns>
		public override bool Update()
		{
			// Nothing is written for an unchanged entity or one without a course and page key; a
			// false result may come from this guard, not from the database.
			if (!changed || !IsValid())
				return false;
			
			var provider = Database.GetProvider();
			provider.PrepareQuery("UPDATE PagesContent SET LessonTitle = $LessonTitle, ChapterTitle = $ChapterTitle, QuestionTitle = $QuestionTitle, QuestionTitleEn = $QuestionTitleEn, Question = $Question, QuestionEn = $QuestionEn, Answer = $Answer, AnswerEn = $AnswerEn, Modified = $Modified WHERE CourseId = $CourseId AND PageNumber = $PageNumber");
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("PageNumber", pageNumber, DbType.Int32);
			provider.AddParam("LessonTitle", lessonTitle, DbType.String);
			provider.AddParam("ChapterTitle", chapterTitle, DbType.String);
			provider.AddParam("QuestionTitle", questionTitle, DbType.String);
			provider.AddParam("QuestionTitleEn", questionTitleEn, DbType.String);
			provider.AddParam("Question", question, DbType.String);
			provider.AddParam("QuestionEn", questionEn, DbType.String);
			provider.AddParam("Answer", answer, DbType.String);
			provider.AddParam("AnswerEn", answerEn, DbType.String);
			provider.AddParam("Modified", modified, DbType.DateTime);

			var result = provider.ExecuteNonQuery();
			// When no row matched the key, the flag stays set, so the same data can still be
			// stored through Insert.
			if (result > 0)
				changed = false;

			return result > 0;
		}

		/// <summary>
		/// Inserts a page record into the database
		/// </summary>
		/// <returns>Indication whether the record was successfully inserted</returns>
		public override bool Insert()
		{
			// Insert is guarded by the changed flag just like Update, so a freshly loaded or
			// cleared entity is never written.
			if (!changed || !IsValid())
				return false;

			var provider = Database.GetProvider();
			// INSERT OR REPLACE overwrites any existing content row with the same key in place of
			// failing, so calling Insert for a page that already has content replaces all of its
			// texts.
			provider.PrepareQuery("INSERT OR REPLACE INTO PagesContent (CourseId, PageNumber, LessonTitle, ChapterTitle, QuestionTitle, QuestionTitleEn, Question, QuestionEn, Answer, AnswerEn, Modified) VALUES ($CourseId, $PageNumber, $LessonTitle, $ChapterTitle, $QuestionTitle, $QuestionTitleEn, $Question, $QuestionEn, $Answer, $AnswerEn, $Modified)");
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("PageNumber", pageNumber, DbType.Int32);
			provider.AddParam("LessonTitle", lessonTitle, DbType.String);
			provider.AddParam("ChapterTitle", chapterTitle, DbType.String);
			provider.AddParam("QuestionTitle", questionTitle, DbType.String);
			provider.AddParam("QuestionTitleEn", questionTitleEn, DbType.String);
			provider.AddParam("Question", question, DbType.String);
			provider.AddParam("QuestionEn", questionEn, DbType.String);
			provider.AddParam("Answer", answer, DbType.String);
			provider.AddParam("AnswerEn", answerEn, DbType.String);
			provider.AddParam("Modified", modified, DbType.DateTime);

			var result = provider.ExecuteNonQuery();
			if (result > 0)
				changed = false;

			return result > 0;
		}

		/// <summary>
		/// Deletes the corresponding page record from the database
		/// </summary>
		/// <returns>Indication whether the entity was successfully deleted</returns>
		public override bool Delete()
		{
			// Only the key is checked, not the changed flag; an entity with a zero course or page
			// key deletes nothing and returns false.
			if (courseId == 0 || pageNumber == 0)
				return false;

			var provider = Database.GetProvider();
			provider.PrepareQuery("DELETE FROM PagesContent WHERE CourseId = $CourseId AND PageNumber = $PageNumber");
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("PageNumber", pageNumber, DbType.Int32);
			var result = provider.ExecuteNonQuery();
			if (result > 0) {
				// A successful delete empties the entity, so it can no longer be updated against a
				// row that no longer exists.
				Clear();
			}
			return result > 0;
		}

		/// <summary>
		/// Determines whether this <see cref="EntityPageContent"/> is a valid entity
		/// </summary>
		/// <returns>Indication whether this <see cref="EntityPageContent"/> is a valid entity</returns>
		public override bool IsValid()
		{
			// Only the course and page key decide validity; empty question, answer or title texts
			// are allowed to be stored.
			return courseId > 0 && pageNumber > 0;
		}

		/// <summary>
		/// Resets all the entity's members
		/// </summary>
		public override void Clear()
		{
			// Clear resets every field to its default value and leaves the entity marked as
			// unchanged.
			changed = false;

			courseId = 0;
			pageNumber = 0;
			answer = string.Empty;
			answerEn = string.Empty;
			chapterTitle = string.Empty;
			lessonTitle = string.Empty;
			question = string.Empty;
			questionEn = string.Empty;
			questionTitle = string.Empty;
			questionTitleEn = string.Empty;
			modified = DateTime.MinValue;
		}

		#region Equality members

		/// <summary>
		/// Determines whether the specified object is equal to the current object
		/// </summary>
		/// <param name="e">Page entity to compare with the current one</param>
		/// <returns>Bool value indicating whether the specified object is equal to the current object</returns>
		public bool Equals(EntityPageContent e)
		{
			// If parameter is null, return false
			if (e == null)
				return false;
 
			// Optimization for a common success case
			if (object.ReferenceEquals(this, e))
				return true;
 
			// Check properties that this class declares
			if (this.courseId == e.courseId && this.pageNumber == e.pageNumber)
				return true;
			// Content records are equal when they share the same course and page number,
			// regardless of the texts they hold.
			return false;
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object
		/// </summary>
		/// <param name="e">Page entity to compare with the current one</param>
		/// <returns>Bool value indicating whether the specified object is equal to the current object</returns>
		public override bool Equals(Entity e)
		{
			return this.Equals(e as EntityPageContent);
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object
		/// </summary>
		/// <param name="obj">Objec to compare with the current one</param>
		/// <returns>Bool value indicating whether the specified object is equal to the current object</returns>
		public override bool Equals(object obj)
		{
			return this.Equals(obj as EntityPageContent);
		}

        /// <summary>
        /// Serves as a hash function for a particular type
        /// </summary>
        /// <returns>Hash code of this object</returns>
        public override int GetHashCode()
		{
			// The hash is built from the same key fields as Equals so equal records share a hash;
			// for example course 6 page 6 gives 6 ^ 6 = 0.
			return this.courseId.GetHashCode() ^ this.pageNumber.GetHashCode();	// XOR
        }

		#endregion // Equality members
	}
}
