/*
 * Maps one row of the LearnedCoursesStats table, keyed by user, course and date numbers, to an
 * object that holds daily counters and two long time totals. Property setters map negatives to
 * zero and set the inherited changed flag only when the stored value actually differs. Load,
 * Update, Insert and Delete each get a provider from Database.GetProvider, bind named $ parameters
 * and run one statement. Update and Insert act only when changed is set and the key is valid, and
 * they clear the flag once a row is affected. Equality and hashing use the three key fields only.
 */
using System;
using System.Data;
using System.Linq;

namespace DORDANOR.Model.Databases.Entities
{
	/// <summary>
	/// Represent a row to LearnedCoursesStats table.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("UserId={UserId}, CourseId={CourseId}, Date={Date}")]
	public class EntityLearnedCourseStats: Entity, IEquatable<EntityLearnedCourseStats>
	{
		/// <summary>
		/// These three key fields together select one row, and IsValid requires each of them to be
		/// above zero.
		/// </summary>
		private int userId;
		private int courseId;
		private int date;
		/// <summary>
		/// From here down, the counters hold only zero or positive values, because each setter maps
		/// negative input to zero.
		/// </summary>
		private int scheduledRepetitions;
		private int doneNewPages;
		private int doneNewExercises;
		private int doneNewRepetitions;
		private int doneOldRepetitions;
		private int doneLapses;
		private int introducedPages;
		private int introducedRepetitions;
		private int learnPagesCounter;
		/// <summary>
		/// The time totals are long and are read and bound as 64-bit values, unlike the 32-bit
		/// counters around them.
		/// </summary>
		private long learnPagesTime;
		private int repetitionPagesCounter;
		private long repetitionPagesTime;
		/// <summary>
		/// This value is not clamped; Clear resets it to DateTime.MinValue.
		/// </summary>
		private DateTime modified;
		
		/// <summary>
		/// Get or Set User ID.
		/// </summary>
		public int UserId {
			get { return userId; }
			set {
				// Example: setting -4 stores 0. If userId was already 0, changed stays as it was,
				// so this call alone gives Update or Insert nothing new to write.
				int id= value > 0 ? value: 0;
				if( id != userId ) { 
					userId= id;
					changed= true;
				}
			}
		}

		/// <summary>
		/// Get or Set Course ID.
		/// </summary>
		public int CourseId {
			get { return courseId; }
			set {
				int id= value > 0 ? value: 0;
				if( id != courseId ) {
					courseId= id;
					changed= true;
				}
			}
		}

		/// <summary>
		/// Get or Set Date Id.
		/// </summary>
		public int Date {
			get { return date; }
			set {
				int val= value > 0 ? value: 0;
				if( val != date ) {
					date= val;
					changed= true;
				}
			}
		}

		public int ScheduledRepetitions {
			get { return scheduledRepetitions; }
			set {
				int val= value > 0 ? value: 0;
				if( val != scheduledRepetitions ) {
					scheduledRepetitions= val;
					changed= true;
				}
			}
		}

		public int DoneNewPages {
			get { return doneNewPages; }
			set {
				int val= value > 0 ? value: 0;
				if( val != doneNewPages ) {
					doneNewPages= val;
					changed= true;
				}
			}
		}

		public int DoneNewExercises {
			get { return doneNewExercises; }
			set {
				int val= value > 0 ? value: 0;
				if( val != doneNewExercises ) {
					doneNewExercises= val;
					changed= true;
				}
			}
		}

		public int DoneNewRepetitions {
			get { return doneNewRepetitions; }
			set {
				int val= value > 0 ? value: 0;
				if( val != doneNewRepetitions ) {
					doneNewRepetitions= val;
					changed= true;
				}
			}
		}

		public int DoneOldRepetitions {
			get { return doneOldRepetitions; }
			set {
				int val= value > 0 ? value: 0;
				if( val != doneOldRepetitions ) {
					doneOldRepetitions= val;
					changed= true;
				}
			}
		}

		public int DoneLapses {
			get { return doneLapses; }
			set {
				int val= value > 0 ? value: 0;
				if( val != doneLapses ) {
					doneLapses= val;
					changed= true;
				}
			}
		}

		public int IntroducedPages {
			get { return introducedPages; }
			set {
				int val= value > 0 ? value: 0;
				if( val != introducedPages ) {
					introducedPages= val;
					changed= true;
				}
			}
		}

		public int IntroducedRepetitions {
			get { return introducedRepetitions; }
			set {
				int val= value > 0 ? value: 0;
				if( val != introducedRepetitions ) {
					introducedRepetitions= val;
					changed= true;
				}
			}
		}

		public int LearnPagesCounter {
			get { return learnPagesCounter; }
			set {
				int val= value > 0 ? value: 0;
				if( val != learnPagesCounter ) {
					learnPagesCounter= val;
					changed= true;
				}
			}
		}

		public long LearnPagesTime {
			get { return learnPagesTime; }
			set {
				long val= value > 0 ? value: 0;
				if( val != learnPagesTime ) {
					learnPagesTime= val;
					changed= true;
				}
			}
		}

		public int RepetitionPagesCounter {
			get { return repetitionPagesCounter; }
			set {
				int val= value > 0 ? value: 0;
				if( val != repetitionPagesCounter ) {
					repetitionPagesCounter= val;
					changed= true;
				}
			}
		}

		public long RepetitionPagesTime {
			get { return repetitionPagesTime; }
			set {
				long val= value > 0 ? value: 0;
				if( val != repetitionPagesTime ) {
					repetitionPagesTime= val;
					changed= true;
				}
			}
		}

		public DateTime Modified {
			get { return modified; }
			set {
				if( value != modified ) {
					modified= value;
					changed= true;
				}
			}
		}

		/// <summary>
		/// Clear runs so that a new object starts with every field at zero and changed false, which
		/// keeps IsValid false until the key is set.
		/// </summary>
		public EntityLearnedCourseStats(): base() {
			this.Clear();
		}

		public bool Load(int userId, int courseId, int date) {
			// Clearing first means a rejected key or a missing row leaves an empty, unchanged
			// object rather than stale values from an earlier load.
			this.Clear();

			if( userId <= 0 || courseId <= 0 || date <= 0 ) {
				return false;
			}

			DORDANOR.Model.Databases.IDatabaseProvider db= DORDANOR.Model.Databases.Database.GetProvider();

			// The key columns are not selected; they are copied from the arguments once a row is
			// found, so reader indexes 0 to 12 must follow this exact column order.
			db.PrepareQuery(@"SELECT ScheduledRepetitions, DoneNewPages, DoneNewExercises, DoneNewRepetitions, DoneOldRepetitions,
				DoneLapses, IntroducedPages, IntroducedRepetitions, LearnPagesCounter, LearnPagesTime, RepetitionPagesCounter,
				RepetitionPagesTime, Modified FROM LearnedCoursesStats WHERE UserId = $UserId AND CourseId = $CourseId
				AND Date = $Date");
			
			db.AddParam("UserId", userId, DbType.Int32);
			db.AddParam("CourseId", courseId, DbType.Int32);
			db.AddParam("Date", date, DbType.Int32);

			using( IDataReader reader= db.ExecuteReader() ) {
				// Only the first row returned is used.
				if( reader.Read() ) {
					this.userId= userId;
					this.courseId= courseId;
					this.date= date;
					this.scheduledRepetitions= reader.GetInt32(0);
					this.doneNewPages= reader.GetInt32(1);
					this.doneNewExercises= reader.GetInt32(2);
					this.doneNewRepetitions= reader.GetInt32(3);
					this.doneOldRepetitions= reader.GetInt32(4);
					this.doneLapses= reader.GetInt32(5);
					this.introducedPages= reader.GetInt32(6);
					this.introducedRepetitions= reader.GetInt32(7);
					this.learnPagesCounter= reader.GetInt32(8);
					this.learnPagesTime= reader.GetInt64(9);
					this.repetitionPagesCounter= reader.GetInt32(10);
					// This assignment goes through the property setter, which may set changed, so
					// the reset to false below must stay after it.
					this.RepetitionPagesTime= reader.GetInt64(11);
					this.modified= reader.GetDateTime(12);
					this.changed= false;
					return true;
				}
			}
			
			return false;
		}

		public override bool Update() {
			// A freshly loaded object with no edits returns false here, as does an object with any
			// key part at zero.
			if( ! this.changed || ! this.IsValid() ) {
				return false;
			}

			DORDANOR.Model.Databases.IDatabaseProvider db= DORDANOR.Model.Databases.Database.GetProvider();

			// Key columns appear only in the WHERE clause, so changing key properties and then
			// calling Update targets a different row rather than renaming this one.
			db.PrepareQuery(@"UPDATE LearnedCoursesStats SET ScheduledRepetitions = $ScheduledRepetitions,
				DoneNewPages = $DoneNewPages, DoneNewExercises = $DoneNewExercises,
				DoneNewRepetitions = $DoneNewRepetitions, DoneOldRepetitions = $DoneOldRepetitions,
				DoneLapses = $DoneLapses, IntroducedPages = $IntroducedPages,
				IntroducedRepetitions = $IntroducedRepetitions, LearnPagesCounter = $LearnPagesCounter,
				LearnPagesTime = $LearnPagesTime, RepetitionPagesCounter = $RepetitionPagesCounter,
				RepetitionPagesTime = $RepetitionPagesTime, Modified = $Modified WHERE UserId = $UserId AND CourseId = $CourseId
				AND Date = $Date");
			
			db.AddParam("UserId", this.userId, DbType.Int32);
			db.AddParam("CourseId", this.courseId, DbType.Int32);
			db.AddParam("Date", this.date, DbType.Int32);
			db.AddParam("ScheduledRepetitions", this.scheduledRepetitions, DbType.Int32);
			db.AddParam("DoneNewPages", this.doneNewPages, DbType.Int32);
			db.AddParam("DoneNewExercises", this.doneNewExercises, DbType.Int32);
			db.AddParam("DoneNewRepetitions", this.doneNewRepetitions, DbType.Int32);
			db.AddParam("DoneOldRepetitions", this.doneOldRepetitions, DbType.Int32);
			db.AddParam("DoneLapses", this.doneLapses, DbType.Int32);
			db.AddParam("IntroducedPages", this.introducedPages, DbType.Int32);
			db.AddParam("IntroducedRepetitions", this.introducedRepetitions, DbType.Int32);
			db.AddParam("LearnPagesCounter", this.learnPagesCounter, DbType.Int32);
			db.AddParam("LearnPagesTime", this.learnPagesTime, DbType.Int64);
			db.AddParam("RepetitionPagesCounter", this.repetitionPagesCounter, DbType.Int32);
			db.AddParam("RepetitionPagesTime", this.repetitionPagesTime, DbType.Int64);
			db.AddParam("Modified", this.modified, DbType.DateTime);

			// Zero affected rows, for example when no row has this key, makes the method return
			// false and leaves changed set, so a later Insert can still run.
			int affected= db.ExecuteNonQuery();
			if( affected > 0 ) {
				this.changed= false;
			}

			return affected > 0;
		}

		public override bool Insert() {
			if( ! this.changed || ! this.IsValid() ) {
				return false;
			}

			DORDANOR.Model.Databases.IDatabaseProvider db= DORDANOR.Model.Databases.Database.GetProvider();
			// INSERT OR REPLACE is SQLite syntax: a row that conflicts on a unique key is replaced
			// with all of these values instead of failing, so Insert also overwrites an existing
			// row.
			db.PrepareQuery(@"INSERT OR REPLACE INTO LearnedCoursesStats (UserId,
				CourseId, Date, ScheduledRepetitions, DoneNewPages, DoneNewExercises, DoneNewRepetitions,
				DoneOldRepetitions, DoneLapses, IntroducedPages, IntroducedRepetitions, LearnPagesCounter, LearnPagesTime,
				RepetitionPagesCounter, RepetitionPagesTime, Modified) VALUES ($UserId, $CourseId,
				$Date, $ScheduledRepetitions, $DoneNewPages, $DoneNewExercises, $DoneNewRepetitions, $DoneOldRepetitions,
				$DoneLapses, $IntroducedPages, $IntroducedRepetitions, $LearnPagesCounter, $LearnPagesTime, $RepetitionPagesCounter,
				$RepetitionPagesTime, $Modified)");
			
			db.AddParam("UserId", this.userId, DbType.Int32);
			db.AddParam("CourseId", this.courseId, DbType.Int32);
			db.AddParam("Date", this.date, DbType.Int32);
			db.AddParam("ScheduledRepetitions", this.scheduledRepetitions, DbType.Int32);
			db.AddParam("DoneNewPages", this.doneNewPages, DbType.Int32);
			db.AddParam("DoneNewExercises", this.doneNewExercises, DbType.Int32);
			db.AddParam("DoneNewRepetitions", this.doneNewRepetitions, DbType.Int32);
			db.AddParam("DoneOldRepetitions", this.doneOldRepetitions, DbType.Int32);
			db.AddParam("DoneLapses", this.doneLapses, DbType.Int32);
			db.AddParam("IntroducedPages", this.introducedPages, DbType.Int32);
			db.AddParam("IntroducedRepetitions", this.introducedRepetitions, DbType.Int32);
			db.AddParam("LearnPagesCounter", this.learnPagesCounter, DbType.Int32);
			db.AddParam("LearnPagesTime", this.learnPagesTime, DbType.Int64);
			db.AddParam("RepetitionPagesCounter", this.repetitionPagesCounter, DbType.Int32);
			db.AddParam("RepetitionPagesTime", this.repetitionPagesTime, DbType.Int64);
			db.AddParam("Modified", this.modified, DbType.DateTime);

			int affected= db.ExecuteNonQuery();
			if( affected > 0) {
				this.changed= false;
			}

			return affected > 0;
		}

		public override bool Delete() {
			if( userId == 0 || courseId == 0 ) {
				return false;
			}

			DORDANOR.Model.Databases.IDatabaseProvider db= DORDANOR.Model.Databases.Database.GetProvider();
			// The row is matched by all three key fields. On success Clear empties the object, so
			// its key reads as zero afterward.
			db.PrepareQuery(@"DELETE FROM LearnedCoursesStats WHERE UserId = $UserId AND CourseId = $CourseId
				AND Date = $Date");
			db.AddParam("UserId", this.userId, DbType.Int32);
			db.AddParam("CourseId", this.courseId, DbType.Int32);
			db.AddParam("Date", this.date, DbType.Int32);

			int affected= db.ExecuteNonQuery();
			if( affected > 0 ) {
				this.Clear();
			}

			return affected > 0;
		}

		public override bool IsValid() {
			return this.userId > 0 && this.courseId > 0 && this.date > 0;
		}

		/// <summary>
		/// Clearing does not count as an edit, so changed ends up false.
		/// </summary>
		public override void Clear() {
			userId= 0;
			courseId= 0;
			date= 0;
			scheduledRepetitions= 0;
			doneNewPages= 0;
			doneNewExercises= 0;
			doneNewRepetitions= 0;
			doneOldRepetitions= 0;
			doneLapses= 0;
			introducedPages= 0;
			introducedRepetitions= 0;
			learnPagesCounter= 0;
			learnPagesTime= 0;
			repetitionPagesCounter= 0;
			// This goes through the setter, which can set changed; the final changed= false below
			// keeps the cleared object unflagged.
			RepetitionPagesTime= 0;
			modified= DateTime.MinValue;
			changed= false;
		}

		#region IEquatable

		/// <summary>
		/// Compare object from class
		/// </summary>
		public bool Equals(EntityLearnedCourseStats e) {
			if( e == null ) {
				return false;
			}

			if( object.ReferenceEquals( this, e ) ) {
				return true;
			}

			// Only the key is compared, so two objects for the same row with different counters
			// are still equal.
			return userId== e.userId && courseId== e.courseId && date== e.date;
		}

		/// <summary>
		/// Compare object from class
		/// </summary>
		public override bool Equals(Entity e) {
			// The as cast yields null for any other Entity type, so such objects compare unequal.
			return Equals(e as EntityLearnedCourseStats);
		}

		/// <summary>
		/// Compare object from class object, dynamic cast.
		/// </summary>
		public override bool Equals(object obj) {
			return Equals(obj as EntityLearnedCourseStats);
		}

		public override int GetHashCode() {
			// Equal keys always give equal hashes, but distinct keys can collide: (1, 2, 3) gives
			// 1^2^3 = 0, and (2, 1, 3) also gives 0.
			return userId.GetHashCode() ^ courseId.GetHashCode() ^ date.GetHashCode();
		}

		#endregion
	}
}
