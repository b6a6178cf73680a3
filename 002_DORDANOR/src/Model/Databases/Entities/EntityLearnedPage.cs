using System;
using System.Data;
using System.Diagnostics;

namespace DORDANOR.Model.Databases.Entities
{
	/// <summary>
	/// One row of LearnedPages marking a page studied by a user in a course, with an integer date
	/// and modification time.
	/// </summary>
	[DebuggerDisplay("UserId={UserId}, CourseId={CourseId}, PageNumber={PageNumber}")]
	public class EntityLearnedPage : Entity, IEquatable<EntityLearnedPage>
	{
		public EntityLearnedPage()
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
		/// Загружает пройденные страницы.
		/// </summary>
		/// <param name="userId">Номер пользователя.</param>
		/// <param name="courseId">Id курса.</param>
		/// <param name="pageNum">Порядковый номер страницы.</param>
		/// <returns>true - загружены</returns>
		public bool Load(int userId, int courseId, int pageNum)
		{
			Clear();

			// Unlike the other entities, userId is not checked here, so a zero user id still runs
			// the query; IsValid would then reject the loaded entity for Update and Insert.
			if (courseId <= 0 || pageNum <= 0)
				return false;

			var provider = Database.GetProvider();

			provider.PrepareQuery("SELECT Date, Modified FROM LearnedPages WHERE UserId = $UserId " +
				"AND CourseId = $CourseId AND PageNumber = $PageNumber");

			provider.AddParam("UserId", userId, DbType.Int32);
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("PageNumber", pageNum, DbType.Int32);
			
			using (var dR = provider.ExecuteReader())
			{
				if (dR.Read())
				{
					this.userId = userId;
					this.courseId = courseId;
					pageNumber = pageNum;
					date = dR.GetInt32(0);
					modified = dR.GetDateTime(1);
					changed = false;

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Обновляет сведения в БД о пройденной странице.
		/// </summary>
		/// <returns>true - обновлено, false ошибка при добавлении.</returns>
		public override bool Update()
		{
			if (!changed)
				return false;

			if (!IsValid())
				return false;

			var provider = Database.GetProvider();

			provider.PrepareQuery("UPDATE LearnedPages SET Date = $Date, Modified = $Modified " +
				"WHERE UserId = $UserId AND CourseId = $CourseId AND PageNumber = $PageNumber");

			provider.AddParam("UserId", userId, DbType.Int32);
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("PageNumber", pageNumber, DbType.Int32);
			provider.AddParam("Date", date, DbType.Int32);
			provider.AddParam("Modified", modified, DbType.DateTime);

			var res = provider.ExecuteNonQuery();

			if (res > 0)
				changed = false;

			return res > 0;
		}

		/// <summary>
		/// Добавляет сведения в БД о пройденной странице.
		/// </summary>
		/// <returns>true - добавления, false ошибка при добавлении.</returns>
		public override bool Insert()
		{
			if (!changed)
				return false;

			if (!IsValid())
				return false;

			var provider = Database.GetProvider();

			provider.PrepareQuery("INSERT OR REPLACE INTO LearnedPages (UserId, CourseId, PageNumber, Date, Modified) " +
				"VALUES ($UserId, $CourseId, $PageNumber, $Date, $Modified)");

			provider.AddParam("UserId", userId, DbType.Int32);
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("PageNumber", pageNumber, DbType.Int32);
			provider.AddParam("Date", date, DbType.Int32);
			provider.AddParam("Modified", modified, DbType.DateTime);
			
			var res = provider.ExecuteNonQuery();

			if (res > 0)
				changed = false;

			return res > 0;
		}

		/// <summary>
		/// Удаляет сведения в БД о пройденной странице.
		/// </summary>
		/// <returns>true - удалено, false ошибка при удалении.</returns>
		public override bool Delete()
		{
			// Delete checks only course and page, so an entity with user id 0 can still delete the
			// row stored under user 0.
			if (courseId == 0 || pageNumber == 0)
				return false;

			var provider = Database.GetProvider();

			provider.PrepareQuery("DELETE FROM LearnedPages WHERE UserId = $UserId AND CourseId = $CourseId " +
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
			// Requires a positive user id, which is stricter than the checks in Load and Delete.
			return userId > 0 && courseId > 0 && pageNumber > 0;
		}

		/// <summary>
		/// Деинициализирует. С обнулением данных.
		/// </summary>
		public override void Clear()
		{
			changed = false;

			userId = 0;
			courseId = 0;
			pageNumber = 0;

			date = 0;
			modified = DateTime.MinValue;
		}

		public bool Equals(EntityLearnedPage e)
		{
			if (e == null)
				return false;
			if (ReferenceEquals(this, e))
				return true;
			return (userId == e.userId) && (courseId == e.courseId) && (pageNumber == e.pageNumber);
		}

		public override bool Equals(Entity e)
		{
			return Equals(e as EntityLearnedPage);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as EntityLearnedPage);
		}

		public override int GetHashCode()
		{
			return (userId.GetHashCode() ^ courseId.GetHashCode() ^ pageNumber.GetHashCode());
		}
	}
}
