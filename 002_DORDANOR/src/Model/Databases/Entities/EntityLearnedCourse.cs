using System;
using System.Data;
using System.Diagnostics;

using DORDANOR.Controllers;

namespace DORDANOR.Model.Databases.Entities
{
	/// <summary>
	/// One row of LearnedCourses per user and course, holding course state, a binary OPT record
	/// with its revision, sync time and time zone, and the selected unit.
	/// </summary>
	[DebuggerDisplay("UserId={UserId}, CourseId={CourseId}, TreeNumber={TreeNumber}")]
	public class EntityLearnedCourse : Entity, IEquatable<EntityLearnedCourse>
	{
		public EntityLearnedCourse()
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

		private short treeNumber;
		/// <summary>
		/// Получает/задает номер курса, реализованного в виде «дерева».
		/// </summary>
		/// <value>
		/// Номер курса, реализованного в виде«дерева».
		/// </value>
		public short TreeNumber
		{
			get { return treeNumber; }
			set
			{
				// The ternary needs the explicit short cast because the literal 0 is an int.
				var valueTmp = value > 0 ? value : (short)0;
				if (valueTmp == treeNumber)
					return;
				treeNumber = valueTmp;
				changed = true;
			}
		}

		private int today;
		/// <summary>
		/// Получает/задает дату открытия окна «Сегодня».
		/// </summary>
		/// <value>
		/// Дата открытия окна «Сегодня».
		/// </value>
		public int Today
		{
			get { return today; }
			set
			{
				var valueTmp = value > 0 ? value : 0;
				if (valueTmp == today)
					return;
				today = valueTmp;
				changed = true;
			}
		}

		private int todayDone;
		/// <summary>
		/// Получает/задает требуется ли открыть окно «Сегодня».
		/// </summary>
		/// <value>
		/// Требуется ли открыть окно «Сегодня».
		/// </value>
		public int TodayDone
		{
			get { return todayDone; }
			set
			{
				var valueTmp = value > 0 ? value : 0;
				if (valueTmp == todayDone)
					return;
				todayDone = valueTmp;
				changed = true;
			}
		}

		private int lastPageNum;
		/// <summary>
		/// Получает/задает последняя выбранная страница курса.
		/// </summary>
		/// <value>
		/// Последняя выбранная страница курса.
		/// </value>
		public int LastPageNum
		{
			get { return lastPageNum; }
			set
			{
				var valueTmp = value > 0 ? value : 0;
				if (valueTmp == lastPageNum)
					return;
				lastPageNum = valueTmp;
				changed = true;
			}
		}

		private float requestedFI;
		/// <summary>
		/// Получает/задает запрошенный FI.
		/// </summary>
		/// <value>
		/// Запрошенный FI.
		/// </value>
		public float RequestedFI
		{
			get { return requestedFI; }
			set
			{
				// Negative and NaN values are stored as 0, since NaN > 0 is false.
				var valueTmp = value > 0 ? value : 0;
				if (valueTmp == requestedFI)
					return;
				requestedFI = valueTmp;
				changed = true;
			}
		}

		private byte[] optRec;
		/// <summary>
		/// Получает/устанавливает запись OPT.
		/// </summary>
		/// <value>
		/// The запись OPT.
		/// </value>
		public byte[] OptRec
		{
			get { return optRec; }
			// Unlike the other setters this always marks the entity changed, even when the same
			// array is assigned again.
			set
			{
				optRec = value;
				changed = true;
			}
		}

		private long optRecRev;
		/// <summary>
		/// Получает/устанавливает номер версий записи OPT.
		/// </summary>
		/// <value>
		/// Номер версий OPT записи.
		/// </value>
		public long OptRecRev
		{
			get { return optRecRev; }
			set
			{
				// Zero is a valid revision here, unlike the ids; only negative values are clamped.
				var valueTmp = value >= 0 ? value : 0;
				if (valueTmp == optRecRev)
					return;
				optRecRev = valueTmp;
				changed = true;
			}
		}

		private int flags;
		/// <summary>
		/// Получает/задает флаги.
		/// </summary>
		/// <value>
		/// Флаги.
		/// </value>
		public int Flags
		{
			get { return flags; }
			set
			{
				// Flags keep any int value, negative included, with no clamping.
				if (value == flags)
					return;
				flags = value;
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

		private DateTime synchronized;
		/// <summary>
		/// Получает/задает дату синхронизации.
		/// </summary>
		/// <value>
		/// Дата синхронизации.
		/// </value>
		public DateTime Synchronized
		{
			get { return synchronized; }
			set
			{
				if (value == synchronized)
					return;
				synchronized = value;
				changed = true;
			}
		}

		private string synchronizedTimeZone;
		/// <summary>
		/// Получает/задает часовой пояс синхронизации.
		/// </summary>
		/// <value>
		/// Часовой пояс синхронизации.
		/// </value>
		public string SynchronizedTimeZone
		{
			get { return synchronizedTimeZone; }
			set
			{
				var valueTmp = value != null ? value.Trim() : string.Empty;
				if (valueTmp == synchronizedTimeZone)
					return;
				// The trimmed value is stored, so a null assignment stores an empty string.
				synchronizedTimeZone = valueTmp;
				changed = true;
			}
		}

		private int selectedUnitNum;
		/// <summary>
		/// Получает/задает номер юнита.
		/// </summary>
		/// <value>
		/// Номер юнита.
		/// </value>
		public int SelectedUnitNum
		{
			get { return selectedUnitNum; }
			set
			{
				var valueTmp = value > 0 ? value : 0;
				if (valueTmp == selectedUnitNum)
					return;
				selectedUnitNum = valueTmp;
				changed = true;
			}
		}

		private DORDANOR.Controllers.Course.COURSE_STATUS status;
		/// <summary>
		/// Получает/задает статус курса.
		/// </summary>
		/// <value>
		/// Статус курса.
		/// </value>
		public DORDANOR.Controllers.Course.COURSE_STATUS Status
		{
			get { return status; }
			set
			{
				if (value == status)
					return;
				status = value;
				changed = true;
			}
		}

		/// <summary>
		/// Загружает законченный курс.
		/// </summary>
		/// <param name="userId">Номер пользователя.</param>
		/// <param name="courseId">Номер курса.</param>
		/// <returns>true - загружен, false - ошибка при загрузке.</returns>
		public bool Load(int userId, int courseId)
		{
			Clear();

			if (userId <= 0 || courseId <= 0)
				return false;

			var provider = Database.GetProvider();

			// LENGTH(OptRec) is read before the blob so the buffer can be sized exactly; a 10-byte
			// record allocates a 10-byte array.
			provider.PrepareQuery("SELECT TreeNumber, Today, TodayDone, LastPageNum, RequestedFI, LENGTH(OptRec), " +
				"OptRec, OptRecRev, Flags, Modified, Synchronized, SelectedUnitNum, Status, SynchronizedTimeZone FROM " +
				"LearnedCourses WHERE UserId = $UserId AND CourseId = $CourseId");

			provider.AddParam("UserId", userId, DbType.Int32);
			provider.AddParam("CourseId", courseId, DbType.Int32);

			using (var dR = provider.ExecuteReader())
			{
				if (dR.Read())
				{
					this.userId = userId;
					this.courseId = courseId;

					treeNumber = dR.GetInt16(0);
					today = dR.GetInt32(1);
					todayDone = dR.GetInt32(2);
					lastPageNum = dR.GetInt32(3);
					requestedFI = dR.GetFloat(4);
					var blobLen = dR.GetInt32(5);
					// A zero-length or empty blob leaves optRec as the empty array set by Clear.
					if (blobLen > 0)
					{
						optRec = new byte[blobLen];
						dR.GetBytes(6, 0, optRec, 0, optRec.Length);
					}
					optRecRev = dR.GetInt64(7);
					flags = dR.GetInt32(8);
					modified = dR.GetDateTime(9);
					synchronized = dR.GetDateTime(10);
					selectedUnitNum = dR.GetInt32(11);
					// Status is stored as a 16-bit integer and cast back to the enum without range
					// checking.
					status = (DORDANOR.Controllers.Course.COURSE_STATUS)dR.GetInt16(12);
					// Assigned through the property, which would mark the entity changed; the flag
					// is reset on the next line.
					SynchronizedTimeZone = dR.GetString(13);
					changed = false;

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Обновляет сведения об законченном курсе.
		/// </summary>
		/// <returns>true - обновлено, false - ошибка при обновлении.</returns>
		public override bool Update()
		{
			if (!changed)
				return false;

			if (!IsValid())
				return false;

			var provider = Database.GetProvider();

			provider.PrepareQuery("UPDATE LearnedCourses SET TreeNumber = $TreeNumber, Today = $Today, " +
				"TodayDone = $TodayDone, LastPageNum = $LastPageNum, RequestedFI = $RequestedFI, OptRec = $OptRec, " +
				"OptRecRev = $OptRecRev, Flags = $Flags, Modified = $Modified, Synchronized = $Synchronized, " +
				"SelectedUnitNum = $SelectedUnitNum, Status = $Status, SynchronizedTimeZone = $SynchronizedTimeZone " +
				"WHERE UserId = $UserId AND CourseId = $CourseId");

			provider.AddParam("UserId", userId, DbType.Int32);
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("TreeNumber", treeNumber, DbType.Int16);
			provider.AddParam("Today", today, DbType.Int32);
			provider.AddParam("TodayDone", todayDone, DbType.Int32);
			provider.AddParam("LastPageNum", lastPageNum, DbType.Int32);
			provider.AddParam("RequestedFI", requestedFI, DbType.Single);
			// optRec is written whole; after Clear it is an empty array, not null.
			provider.AddParam("OptRec", optRec, DbType.Binary);
			provider.AddParam("OptRecRev", optRecRev, DbType.Int64);
			provider.AddParam("Flags", flags, DbType.Int32);
			provider.AddParam("Modified", modified, DbType.DateTime);
			provider.AddParam("Synchronized", synchronized, DbType.DateTime);
			provider.AddParam("SelectedUnitNum", selectedUnitNum, DbType.Int32);
			// The enum value is passed with DbType.Int16, matching the GetInt16 read in Load.
			provider.AddParam("Status", status, DbType.Int16);
			provider.AddParam("SynchronizedTimeZone", SynchronizedTimeZone, DbType.String);

			var res = provider.ExecuteNonQuery();

			if (res > 0)
				changed = false;

			return res > 0;
		}

		/// <summary>
		/// Добавляет сведения об законченном курсе.
		/// </summary>
		/// <returns>true - добавлено, false - ошибка при добавлении.</returns>
		public override bool Insert()
		{
			if (!changed)
				return false;

			if (!IsValid())
				return false;

			var provider = Database.GetProvider();

			provider.PrepareQuery("INSERT OR REPLACE INTO LearnedCourses (UserId, CourseId, TreeNumber, Today, TodayDone, " +
				"LastPageNum, RequestedFI, OptRec, OptRecRev, Flags, Modified, Synchronized, SelectedUnitNum, Status, SynchronizedTimeZone) " +
				"VALUES ($UserId, $CourseId, $TreeNumber, $Today, $TodayDone, $LastPageNum, $RequestedFI, $OptRec, $OptRecRev, $Flags, " +
				"$Modified, $Synchronized, $SelectedUnitNum, $Status, $SynchronizedTimeZone)");

			provider.AddParam("UserId", userId, DbType.Int32);
			provider.AddParam("CourseId", courseId, DbType.Int32);
			provider.AddParam("TreeNumber", treeNumber, DbType.Int16);
			provider.AddParam("Today", today, DbType.Int32);
			provider.AddParam("TodayDone", todayDone, DbType.Int32);
			provider.AddParam("LastPageNum", lastPageNum, DbType.Int32);
			provider.AddParam("RequestedFI", requestedFI, DbType.Single);
			provider.AddParam("OptRec", optRec, DbType.Binary);
			provider.AddParam("OptRecRev", optRecRev, DbType.Int64);
			provider.AddParam("Flags", flags, DbType.Int32);
			provider.AddParam("Modified", modified, DbType.DateTime);
			provider.AddParam("Synchronized", synchronized, DbType.DateTime);
			provider.AddParam("SelectedUnitNum", selectedUnitNum, DbType.Int32);
			provider.AddParam("Status", status, DbType.Int16);
			provider.AddParam("SynchronizedTimeZone", SynchronizedTimeZone, DbType.String);

			var res = provider.ExecuteNonQuery();

			if (res > 0)
				changed = false;

			return res > 0;
		}

		/// <summary>
		/// Удаляет сведения об законченном курсе.
		/// </summary>
		/// <returns>true - удалено, false - ошибка при удалении.</returns>
		public override bool Delete()
		{
			// Delete checks only for zero ids; setters never store negative ones.
			if (userId == 0 || courseId == 0)
				return false;

			var provider = Database.GetProvider();

			provider.PrepareQuery("DELETE FROM LearnedCourses WHERE UserId = $UserId AND CourseId = $CourseId");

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
			userId = 0;
			courseId = 0;

			treeNumber = 0;
			today = 0;
			todayDone = 0;
			lastPageNum = 0;
			requestedFI = 0;
			// A fresh empty array rather than null, so callers can read Length without a null
			// check.
			optRec = new byte[0];
			optRecRev = 0;
			flags = 0;
			modified = DateTime.MinValue;
			synchronized = DateTime.MinValue;
			selectedUnitNum = 0;
			status = DORDANOR.Controllers.Course.COURSE_STATUS.UNDEFINED;
			synchronizedTimeZone = string.Empty;

			changed = false;
		}

		public bool Equals(EntityLearnedCourse e)
		{
			if (e == null)
				return false;
			if (ReferenceEquals(this, e))
				return true;
			return (userId == e.userId) && (courseId == e.courseId);
		}

		public override bool Equals(Entity e)
		{
			return Equals(e as EntityLearnedCourse);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as EntityLearnedCourse);
		}

		public override int GetHashCode()
		{
			return (userId.GetHashCode() ^ courseId.GetHashCode());
		}
	}
}
