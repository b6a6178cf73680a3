using DORDANOR.Model.Databases.Entities;

namespace DORDANOR.Controllers
{
	/// <summary>
	/// The signed-in user: a stored session. A null session means nobody is signed in (UserId 0).
	/// </summary>
	public class UserSession
	{
		private readonly EntityUserSession session;

		public UserSession(EntityUserSession session)
		{
			this.session = session ?? new EntityUserSession();
		}

		public int UserId => session.UserId;
		public string SessionId => session.Id;
		public string UserName => session.UserName;

		/// <summary>
		/// Loads the stored session with this id; an unknown id leaves nobody signed in.
		/// </summary>
		public void Load(string sessionId)
		{
			session.Load(sessionId);
		}
	}
}
