/*
 * Owns the main view and one instance of each of six sub-controllers, each of which gets this
 * object as its parent. SwitchUser passes a user change to every sub-controller in a fixed order.
 * Dispose releases only the update and course controllers.
 */
using System;

using DORDANOR.data;
using DORDANOR.View;
using DORDANOR.Controllers.Course;

namespace DORDANOR.Controllers
{
	public sealed class MainController : IDisposable
	{
		public IMainView View { get; set; }

		public UserController User { get; }
		public CourseController Course { get; }
		public OnlineDataController OnlineData { get; }
		public ResourceFilesController ResourceFiles { get; }
		public UserDeviceController UserDevice { get; }
		public UpdateController Update { get; }

		/// <summary>
		/// Properties are assigned in this order, so a sub-controller that read a sibling in its
		/// constructor would find null for any sibling created after it.
		/// </summary>
		public MainController()
		{
			ResourceFiles = new ResourceFilesController(this);
			OnlineData = new OnlineDataController(this);
			UserDevice = new UserDeviceController(this);
			Update = new UpdateController(this);
			User = new UserController(this);
			Course = new CourseController(this);
		}

		/// <summary>
		/// Zmiany użytkownika
		/// </summary>
		/// <param name="userId">User ID</param>
		public void SwitchUser(int userId)
		{
			if (userId <= 0)
			{
				return; // Coś jest nie tak; użytkownik lokalny nie ma ID > 0
			}

			// User.Current is read before any controller switches, so this compares against the
			// user who is still active.
			if (userId == User.Current.UserId)
			{
				return; // Nic się nie zmienia; ten sam użytkownik
			}

			ResourceFiles.SwitchUser(userId);
			UserDevice.SwitchUser(userId);
			OnlineData.SwitchUser(userId);
			Update.SwitchUser(userId);
			User.SwitchUser(userId);
			Course.SwitchUser(userId);
		}

		public void Dispose()
		{
			Update?.Dispose();
			Course?.Dispose();
		}
	}
}
