using System;
using System.Data;
using System.Diagnostics;

namespace DORDANOR.Model.Databases.Entities
{
	/// <summary>
	/// One row of the Drills table, keyed by user, course and page number; setters clamp negative
	/// ids to zero and set the dirty flag only when the stored value actually changes.
	/// </summary>
	[DebuggerDisplay("UserId={userId}, CourseId={CourseId}, PageNumber={PageNumber}")]
	public class EntityDrill : Entity, IEquatable<EntityDrill>
	{
		public EntityDrill()
		{
			Clear();
		}

		private int userId;
		/// <summary>
		/// Получает/задает номер пользователя.
		/// </summary>
		/// <value>
		/// Номер пользователя.
		/// </value>
		public int UserId
		{
			get { return userId; }
			set
			{
				// Negative or zero input is stored as 0, so an id of -5 reads back as 0 and the
				// entity stops passing IsValid.
				var valueTmp = value > 0 ? value : 0;
				if (valueTmp == userId)
					return;
				userId = valueTmp;
				changed = true;
			}
		}

		private int courseId;
		/// <summary>
		/// Получает/задает id курса.
		/// </summary>
		/// <value>
		/// Id курса.
		/// </value>
		public int CourseId
		{
			get { return courseId; }
			set
			{
				var valueTmp = value > 0 ? value : 0;
				if (valueTmp == courseId)
					return;
				courseId = valueTmp;
				changed = true;
			}
		}

		private int pageNumber;
		/// <summary>
		/// Получает/задает порядковый номер страницы.
		/// </summary>
		/// <value>
		/// Порядковый номер страницы.
		/// </value>
		public int PageNumber
		{
			get { return pageNumber; }
			set
			{
				var valueTmp = value > 0 ? value : 0;
				if (valueTmp == pageNumber)
					return;
				pageNumber = valueTmp;
				changed = true;
			}
		}

		private int date;
		/// <summary>
		/// Получает/задает дату.
		/// </summary>
		/// <value>
		/// Дата.
		/// </value>
		public int Date
		{
			get { return date; }
			set
			{
				var valueTmp = value > 0 ? value : 0;
				if (valueTmp == date)
					return;
				date = valueTmp;
				changed = true;
			}
		}

		private int counter;
		/// <summary>
		/// Получает/задает счетчик.
		/// </summary>
		/// <value>
		/// Счетчик.
		/// </value>
		public int Counter
		{
			get { return counter; }
			set
			{
				var valueTmp = value > 0 ? value : 0;
				if (valueTmp == counter)
					return;
				counter = valueTmp;
				changed = true;
			}
		}

		private bool done;
		/// <summary>
		/// Получает/задает признак пройдено правильно.
		/// </summary>
		/// <value>
		/// Признак пройдено правильно.
		/// </value>
		public bool Done
		{
			get { return done; }
			set
			{
				if (value == done)
					return;
				done = value;
				changed = true;
			}
		}

		private DateTime modified;
		/// <summary>
		/// Получает/задает дату модификации.
		/// </summary>
		/// <value>
		/// Дата модификации.
		/// </value>
		public DateTime Modified
		{
			get { return modified; }
			set
			{
				if (value == modified)
					return;
				modified = value;
				changed = true;
			}
		}

		/// <summary>
		/// Загружает упражнения для страницы.
		/// </summary>
		/// <param name="userId">Номер пользователя.</param>
		/// <param name="courseId">Id курса.</param>
		/// <param name="pageNumber">Порядковый номер страницы.</param>
		/// <returns>true - загружены</returns>
		public bool Load(int userId, int courseId, int pageNumber)
		{
			// Clearing first means a failed or rejected load leaves an empty, unchanged entity
			// rather than stale data from an earlier row.
			Clear();

			// Non-positive keys can never match a stored row, so the query is skipped.
			if (userId <= 0 || courseId <= 0 || pageNumber <= 0)
				return false;

			var provider = Database.GetProvider();

			provider.PrepareQuery("SELECT Date, Counter, Done, Modified FROM Drills WHERE UserId = $UserId " +
				"AND CourseId = $CourseId AND PageNumber = $PageNumber");

			provider.AddParam("UserId", userId, DbType.Int32);
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("PageNumber", pageNumber, DbType.Int32);

			using (var dR = provider.ExecuteReader())
			{
				// Only the first matching row is read; the key triple is expected to identify at
				// most one row.
				if (dR.Read())
				{
					// Key fields are written straight to the backing fields so that loading does
					// not raise the dirty flag; changed is reset below anyway.
					this.userId = userId;
					this.courseId = courseId;
					this.pageNumber = pageNumber;

					date = dR.GetInt32(0);
					counter = dR.GetInt32(1);
					done = dR.GetBoolean(2);
					modified = dR.GetDateTime(3);

					changed = false;

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Обновляет сведения в БД об упражнении для страницы.
		/// </summary>
		/// <returns>true - обновлено, false ошибка при добавлении.</returns>
		public override bool Update()
		{
			// An unchanged entity is not written and reports false, so callers cannot tell
			// "nothing to do" from "row not found".
			if (!changed)
				return false;

			if (!IsValid())
				return false;

			var provider = Database.GetProvider();

			provider.PrepareQuery("UPDATE Drills SET Date = $Date, Counter = $Counter, " +
				"Done = $Done, Modified = $Modified WHERE UserId = $UserId AND CourseId = $CourseId " +
				"AND PageNumber = $PageNumber");

			provider.AddParam("UserId", userId, DbType.Int32);
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("PageNumber", pageNumber, DbType.Int32);
			provider.AddParam("Date", date, DbType.Int32);
			provider.AddParam("Counter", counter, DbType.Int32);
			provider.AddParam("Done", done, DbType.Boolean);
			provider.AddParam("Modified", modified, DbType.DateTime);

			var res = provider.ExecuteNonQuery();

			// The dirty flag is kept when no row matched, so a later Insert can still write the
			// same data.
			if (res > 0)
				changed = false;

			return res > 0;
		}

		/// <summary>
		/// Добавляет сведения в БД об упражнении для страницы.
		/// </summary>
		/// <returns>true - добавления, false ошибка при добавлении.</returns>
		public override bool Insert()
		{
			if (!changed)
				return false;

			if (!IsValid())
				return false;

			var provider = Database.GetProvider();

			// INSERT OR REPLACE overwrites an existing row with the same key, so Insert also works
			// as an upsert.
			provider.PrepareQuery("INSERT OR REPLACE INTO Drills (UserId, CourseId, PageNumber, " +
				"Date, Counter, Done, Modified) VALUES ($UserId, $CourseId, $PageNumber, $Date, $Counter, $Done, $Modified)");

			provider.AddParam("UserId", userId, DbType.Int32);
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("PageNumber", pageNumber, DbType.Int32);
			provider.AddParam("Date", date, DbType.Int32);
			provider.AddParam("Counter", counter, DbType.Int32);
			provider.AddParam("Done", done, DbType.Boolean);
			provider.AddParam("Modified", modified, DbType.DateTime);

			var res = provider.ExecuteNonQuery();

			if (res > 0)
				changed = false;

			return res > 0;
		}

		/// <summary>
		/// Удаляет сведения в БД об упражнении для страницы.
		/// </summary>
		/// <returns>true - удалено, false ошибка при удалении.</returns>
		public override bool Delete()
		{
			// Delete needs only the key, not the dirty flag, and clears the entity only if a row
			// was removed.
			if (userId == 0 || courseId == 0 || pageNumber == 0)
				return false;

			var provider = Database.GetProvider();

			provider.PrepareQuery("DELETE FROM Drills WHERE UserId = $UserId AND CourseId = $CourseId " +
				"AND PageNumber = $PageNumber");

			provider.AddParam("UserId", userId, DbType.Int32);
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("PageNumber", pageNumber, DbType.Int32);

			var res = provider.ExecuteNonQuery();

			if (res > 0)
				Clear();

			return res > 0;
		}

		/// <summary>
		/// Returns true if the entity is loaded and contains valid data.
		/// </summary>
		/// <returns>true - the entity is loaded and contains valid data, otherwise - false.</returns>
		public override bool IsValid()
		{
			return userId > 0 && courseId > 0 && pageNumber > 0;
		}

		/// <summary>
		/// Деинициализирует. С обнулением данных.
		/// </summary>
		public override void Clear()
		{
			userId = 0;
			courseId = 0;
			pageNumber = 0;

			date = 0;
			counter = 0;
			done = false;
			modified = DateTime.MinValue;

			changed = false;
		}

		public bool Equals(EntityDrill e)
		{
			if (e == null)
				return false;
			if (ReferenceEquals(this, e))
				return true;
			// Equality and hash use only the key, so two entities for the same row compare equal
			// even with different drill data.
			return (userId == e.userId) && (courseId == e.courseId) && (pageNumber == e.pageNumber);
		}

		public override bool Equals(Entity e)
		{
			return Equals(e as EntityDrill);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as EntityDrill);
		}

		public override int GetHashCode()
		{
			return (userId.GetHashCode() ^ courseId.GetHashCode() ^ pageNumber.GetHashCode());
		}
	}
}
