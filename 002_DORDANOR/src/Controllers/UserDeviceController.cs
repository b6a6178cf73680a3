using DORDANOR.Model.Databases.Entities;
using System;

namespace DORDANOR.Controllers
{
	/// <summary>
	/// Контролер для идентиикации устройства
	/// </summary>
	public class UserDeviceController : Controller
	{
		/// <summary>
		/// Данные в БД с информацией об устройствах
		/// </summary>
		private EntityUserDevice eUserDevice;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="ctrl">Главного контроллер процесса</param>
		public UserDeviceController(MainController ctrl) : base(ctrl)
		{
			eUserDevice = new EntityUserDevice();
		}

		/// <summary>
		/// Переключение пользователя
		/// </summary>
		/// <param name="userId">ID пользователя</param>
		public override void SwitchUser(int userId)
		{
			this.userId = userId;

			// получаем уникальный ID устройства для пользователя. Создаем его если его нет
			if (!eUserDevice.Load(this.userId))
			{
				eUserDevice.UserId   = this.userId;
				eUserDevice.DeviceId = Guid.NewGuid().ToString();
				eUserDevice.Insert();
			}
		}

		/// <summary>
		/// Возвращает код устройства
		/// </summary>
		/// <returns></returns>
		public string GetDeviceId()
		{
			// Returns the id for the user last passed to SwitchUser.
			return eUserDevice.DeviceId;
		}
	}
}
