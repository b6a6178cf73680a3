using System;
using System.Data;
using System.Diagnostics;

namespace DORDANOR.Model.Databases.Entities
{
	/// <summary>
	/// One row of LearnedCoursesConfiguration per user and course: daily repetition and page
	/// targets plus an exercises configuration string.
	/// </summary>
	[DebuggerDisplay("UserId={UserId}, CourseId={CourseId}")]
	public class EntityLearnedCourseConfiguration : Entity, IEquatable<EntityLearnedCourseConfiguration>
	{
		public EntityLearnedCourseConfiguration()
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
				int valueTmp = value > 0 ? value : 0;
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

		private int repetitionsPerDay;
		/// <summary>
		/// Получает/задает количество экранов для упражнений в текущих сутках.
		/// </summary>
		/// <value>
		/// Количество экранов для упражнений в текущих сутках.
		/// </value>
		public int RepetitionsPerDay
		{
			get { return repetitionsPerDay; }
			set
			{
				var valueTmp = value > 0 ? value : 0;
				if (valueTmp == repetitionsPerDay)
					return;
				repetitionsPerDay = valueTmp;
				changed = true;
			}
		}

		private int pagesPerDay;
		/// <summary>
		/// Получает/задает количество страниц в текущих сутках.
		/// </summary>
		/// <value>
		/// Количество страниц в текущих сутках.
		/// </value>
		public int PagesPerDay
		{
			get { return pagesPerDay; }
			set
			{
				var valueTmp = value > 0 ? value : 0;
				if (valueTmp == pagesPerDay)
					return;
				pagesPerDay = valueTmp;
				changed = true;
			}
		}

		private string exercisesConfiguration;
		/// <summary>
		/// Получает/задает конфигурация упражнений.
		/// </summary>
		/// <value>
		/// Конфигурация упражнений.
		/// </value>
		public string ExercisesConfiguration
		{
			get { return exercisesConfiguration; }
			set
			{
				// The trimmed value is used only for the comparison; the untrimmed one is stored,
				// so null can be stored.
				var valueTmp = value != null ? value.Trim() : string.Empty;
				if (valueTmp == exercisesConfiguration)
					return;
				exercisesConfiguration = value;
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
		/// Загружает конфигурацию курса.
		/// </summary>
		/// <param name="userId">Номер пользователя.</param>
		/// <param name="courseId">Id курса.</param>
		/// <returns>true - загружены</returns>
		public bool Load(int userId, int courseId)
		{
			Clear();

			if (userId <= 0 || courseId <= 0)
				return false;

			var provider = Database.GetProvider();

			// The read order here (Modified before ExercisesConfiguration) sets the GetX indexes
			// below; changing the column list means changing them too.
			provider.PrepareQuery("SELECT RepetitionsPerDay, PagesPerDay, Modified, ExercisesConfiguration " +
				"FROM LearnedCoursesConfiguration WHERE UserId = $UserId   AND CourseId = $CourseId");

			provider.AddParam("UserId", userId, DbType.Int32);
			provider.AddParam("CourseId", courseId, DbType.Int32);

			using (var dR = provider.ExecuteReader())
			{
				if (dR.Read())
				{
					this.userId = userId;
					this.courseId = courseId;

					repetitionsPerDay = dR.GetInt32(0);
					pagesPerDay = dR.GetInt32(1);
					modified = dR.GetDateTime(2);
					// Read directly into the field, bypassing the setter so the entity stays
					// unchanged after load.
					exercisesConfiguration = dR.GetString(3);

					changed = false;

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Обновляет сведения в БД о конфигурации курса.
		/// </summary>
		/// <returns>true - обновлено, false ошибка при добавлении.</returns>
		public override bool Update()
		{
			if (!changed)
				return false;

			if (!IsValid())
				return false;

			var provider = Database.GetProvider();

			provider.PrepareQuery("UPDATE LearnedCoursesConfiguration SET RepetitionsPerDay = $RepetitionsPerDay, " +
				"PagesPerDay = $PagesPerDay, Modified = $Modified, ExercisesConfiguration = $ExercisesConfiguration " +
				"WHERE UserId = $UserId AND CourseId = $CourseId");

			provider.AddParam("UserId", userId, DbType.Int32);
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("RepetitionsPerDay", repetitionsPerDay, DbType.Int32);
			provider.AddParam("PagesPerDay", pagesPerDay, DbType.Int32);
			provider.AddParam("Modified", modified, DbType.DateTime);
			provider.AddParam("ExercisesConfiguration", exercisesConfiguration, DbType.String);

			var res = provider.ExecuteNonQuery();

			if (res > 0)
				changed = false;

			return res > 0;
		}

		/// <summary>
		/// Добавляет сведения в БД о конфигурации курса.
		/// </summary>
		/// <returns>true - добавления, false ошибка при добавлении.</returns>
		public override bool Insert()
		{
			if (!changed)
				return false;

			if (!IsValid())
				return false;

			var provider = Database.GetProvider();

			provider.PrepareQuery("INSERT OR REPLACE INTO LearnedCoursesConfiguration (UserId, CourseId, RepetitionsPerDay, " +
				"PagesPerDay, Modified, ExercisesConfiguration) VALUES ($UserId, $CourseId, $RepetitionsPerDay, $PagesPerDay, $Modified, " +
				"$ExercisesConfiguration)");

			provider.AddParam("UserId", userId, DbType.Int32);
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("RepetitionsPerDay", repetitionsPerDay, DbType.Int32);
			provider.AddParam("PagesPerDay", pagesPerDay, DbType.Int32);
			provider.AddParam("Modified", modified, DbType.DateTime);
			provider.AddParam("ExercisesConfiguration", exercisesConfiguration, DbType.String);

			var res = provider.ExecuteNonQuery();

			if (res > 0)
				changed = false;

			return res > 0;
		}

		/// <summary>
		/// Удаляет сведения в БД о конфигурации курса.
		/// </summary>
		/// <returns>true - удалено, false ошибка при удалении.</returns>
		public override bool Delete()
		{
			if (userId == 0 || courseId == 0)
				return false;

			var provider = Database.GetProvider();

			provider.PrepareQuery("DELETE FROM LearnedCoursesConfiguration WHERE UserId = $UserId AND CourseId = $CourseId");

			provider.AddParam("UserId", userId, DbType.Int32);
			provider.AddParam("CourseId", courseId, DbType.Int32);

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
			return userId > 0 && courseId > 0;
		}

		/// <summary>
		/// Деинициализирует. С обнулением данных.
		/// </summary>
		public override void Clear()
		{
			// The dirty flag is reset before the fields, but the order has no effect since the
			// fields are written directly.
			changed = false;

			userId = 0;
			courseId = 0;

			repetitionsPerDay = 0;
			pagesPerDay = 0;
			modified = DateTime.MinValue;
			exercisesConfiguration = string.Empty;
		}

		public bool Equals(EntityLearnedCourseConfiguration e)
		{
			if (e == null)
				return false;
			if (ReferenceEquals(this, e))
				return true;
			return (userId == e.userId) && (courseId == e.courseId);
		}

		public override bool Equals(Entity e)
		{
			return Equals(e as EntityLearnedCourseConfiguration);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as EntityLearnedCourseConfiguration);
		}

		public override int GetHashCode()
		{
			return (userId.GetHashCode() ^ courseId.GetHashCode());
		}
	}
}
