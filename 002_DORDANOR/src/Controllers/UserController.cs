/*
 * Keeps the saved user sessions, loaded once in the constructor, and the session of the current
 * user. Login asks the server for the session, parses the JSON reply, stores it through Add and
 * sets the session cookie. Add keeps at most one stored session per UserId by deleting an older
 * one with a different session id. SwitchUser loads the current session from the stored list, or
 * falls back to an empty one.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using DORDANOR.Utils.Converters;

using DORDANOR.Model.Databases.Entities;

namespace DORDANOR.Controllers
{
	/// <summary>
	///  Контроллер пользователей
	/// </summary>
	public class UserController : Controller
	{
		/// <summary>
		/// Текущий пользователь
		/// </summary>
		private UserSession current;
		/// <summary>
		/// Список сессий
		/// </summary>
		private EntityUserSessionCollection ecSessions;


		/// <summary>
		/// Текущий пользователь
		/// </summary>
		public UserSession Current => current;
		/// <summary>
		/// Число уже добавленных пользователей
		/// </summary>
		public int UsersCount => ecSessions.Count;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="ctrl">Главный контроллер процесса</param>
		public UserController(MainController ctrl) : base(ctrl)
		{
			// Starts with an empty session, so Current is never null even before any SwitchUser
			// call.
			current     = new UserSession(null);
			ecSessions  = new EntityUserSessionCollection();
			ecSessions.Load(); // загружаем все сессии из БД
		}

		/// <summary>
		/// Переключение юзверя
		/// </summary>
		public override void SwitchUser(int userId)
		{
			// The id is recorded on the base controller even when no stored session matches it.
			this.userId = userId;

			// ищим пользовательскую сессию из списка
			var eus = ecSessions.Find(u => u.UserId == userId);
			// A match reloads the existing current object in place; no match replaces it with a
			// fresh empty session.
			if (eus != null)
			{
				// загружаем пользователя
				current.Load(eus.Id);
			}
			else
			{
				current = new UserSession(null);
			}
		}

		/// <summary>
		/// Добавляет пользователя 
		/// </summary>
		/// <param name="eus">Пользователь</param>
		public void Add(EntityUserSession eus)
		{
			// A missing entity, a null session id or UserId 0 is ignored with no error and nothing
			// saved.
			if ((eus?.Id == null) || (eus.UserId == 0))
			{
				return;
			}

			// проверяем, нет ли уже сессии для этого пользователя
			var userSession = ecSessions.Find(u => (u.UserId == eus.UserId) && (u.Id != eus.Id));

			// Если пользователь существует и его код сессии не совпадает с текущим,
			// то удаляеи его из базы, для замены его на новый
			if (userSession != null)
			{
				// The older session is removed from both the list and storage, and Current is
				// reset, because it may have been showing that session.
				ecSessions.Remove(userSession);
				current = new UserSession(null);
				userSession.Delete();
			}

			// The new session is inserted in storage before the list is updated; an equal entry
			// already in the list is replaced in place, otherwise the new one is appended.
			eus.Insert();
			var index = ecSessions.IndexOf(eus);
			if (index >= 0)
			{
				ecSessions[index] = eus;
			}
			else
			{
				ecSessions.Add(eus);
			}
		}

		/// <summary>
		/// Пользователь по коду из сессии
		/// </summary>
		/// <param name="sessionId">Код сессии</param>
		/// <returns></returns>
		public EntityUserSession Get(string sessionId)
		{
			// A null or empty id returns null without searching the list.
			if (string.IsNullOrEmpty(sessionId))
			{
				return null;
			}

			// ищам пользователя по коду сессии
			return ecSessions.Find(u => u.Id == sessionId);
		}

		/// <summary>
		/// Атуентаификация пользователя по сессии
		/// </summary>
		/// <remarks>Независимый пользователь, не заморачивающейся о наличии активного пользователя</remarks>
		/// <param name="sessionId">Код сессии пользователя</param>
		/// <param name="service">URL, куда сделать редирект после авторизации</param>
		public void Login(string sessionId, string service)
		{
			// делаем запрос пользователь по коду сессии
			var response = SyroTroProxy.GetApiSessions(sessionId, service);
			// The reply is parsed straight into JSession; its fields are copied into a new entity.
			var session  = Json.FromString<JSession>(response);

			var eus = new EntityUserSession();
			eus.Id        = session.id;
			eus.UserId    = session.userId;
			eus.UserName  = session.userName;
			eus.UserEmail = session.userEmail;

			// добавляем нового пользователя
			Add(eus);

			// The cookie is set even when Add ignored the session, and it expires ten years from
			// now, given as a Unix timestamp.
			ctrl.View.AddCookie("127.0.0.1", "/", "SMSESSIONID", session.id, false, true, false, (long)UnixTimeStamp.ToUnixTimeStamp(DateTime.Now.AddYears(10)));
		}
	}
}
