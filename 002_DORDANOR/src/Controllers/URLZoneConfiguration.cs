/*
 * Holds the service URLs for the zone the application works in. Init reads the saved zone and,
 * when none is stored, pings one host per zone in parallel and keeps the first that answers.
 * SetZone fills every URL property from a fixed table for that zone, or blanks them for an unknown
 * zone. When the DORDANOR_PLATFORM_URL environment variable is set, it then rewrites the scheme
 * and host of each URL, and it saves the zone. The URL properties are only meaningful after Init,
 * SetZone or SetZoneBySSOHost has run.
 */
using DORDANOR.Model.Databases.Entities;
using DORDANOR.data;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace DORDANOR.Controllers
{
	/// <summary>
	/// Зона, в которой располагается приложение
	/// </summary>
	public static class URLZoneConfiguration
	{
		/// <summary>
		/// Ссылка для "пингования" сервера
		/// </summary>
		public static string STATUS_CHECK_URL { get; private set; } = string.Empty;
		/// <summary>
		/// Ссылка для входа
		/// </summary>
		public static string LOGIN_SERVER_URL { get; private set; } = string.Empty;
		/// <summary>
		/// Ссылка на обработку ошибок авторизации
		/// </summary>
		public static string LOGIN_SERVER_ERROR_URL { get; private set; } = string.Empty;
		/// <summary>
		/// Ссылка на такий веба
		/// </summary>
		public static string SSO_SERVER_URL { get; private set; } = string.Empty;
		/// <summary>
		/// Ссылка на основной сервис
		/// </summary>
		public static string SSO_SERVICE_URL { get; private set; } = string.Empty;
		/// <summary>
		/// Доступ к НЦПЗ
		/// </summary>
		public static string CPZ_SERVICE_URL { get; private set; } = string.Empty;
		/// <summary>
		/// Ссылка для доступа к циификровому господставу
		/// </summary>
		public static string ACCES_SERVER_URL { get; private set; } = string.Empty;
		/// <summary>
		/// Ccылка для запроса обновлений
		/// </summary>
		public static string UPDATE_SERVER_URL { get; private set; } = string.Empty;
		/// <summary>
		/// Ссылка для синхронизации
		/// </summary>
		public static string SYNCHRONIZATION_SERVER_URL { get; private set; } = string.Empty;
		/// <summary>
		/// Ссылка для синхронизации
		/// </summary>
		public static string SYNCHRONIZATION_DOWNLOAD_SERVER_URL { get; private set; } = string.Empty;
		/// <summary>
		/// Ссылка для сайта "Стена успешности"
		/// </summary>
		public static string ENVIRONMENT_ECOMMERCE_URL { get; private set; } = string.Empty;
		/// <summary>
		/// Ссылка для сайта аудио-файлов
		/// </summary>
		public static string ENVIRONMENT_SOUNDS_URL { get; private set; } = string.Empty;
		/// <summary>
		/// Ссылка для основного сайта SyroTro.com
		/// </summary>
		public static string ENVIRONMENT_SM_URL { get; private set; } = string.Empty;

		/// <summary>
		/// Текущая зона в которой находится приложение
		/// </summary>
		public static URL_ZONE CurrentZone => eLocation.Zone;

		/// <summary>
		/// Зона, где находится пользователь
		/// </summary>
		private static readonly EntityLocation eLocation = new EntityLocation();

		/// <summary>
		/// Platform address (e.g. "http://127.0.0.1:8123"); when set, it replaces the scheme and host of every zone URL
		/// </summary>
		internal static readonly string PLATFORM_URL = Environment.GetEnvironmentVariable("DORDANOR_PLATFORM_URL");

		/// <summary>
		/// Настройка зоны
		/// </summary>
		public static void Init()
		{
			// Load must come first, because the stored zone decides whether the slow ping
			// detection below runs at all.
			eLocation.Load();
			if (eLocation.Zone == URL_ZONE.UNDEFINED)
			{
				// Detection can return UNDEFINED when no host answers; that value is still saved,
				// and SetZone then blanks every URL.
				eLocation.Zone = getZoneByPing();
				eLocation.Update();
			}
			// After the Update above the zones already match, so SetZone does not save a second
			// time here.
			SetZone(eLocation.Zone);
		}

		/// <summary>
		/// Выставляем хост в зависимости от SSO хоста
		/// </summary>
		/// <param name="ssoHost"></param>
		public static void SetZoneBySSOHost(string ssoHost)
		{
			// Only these three exact host strings are recognised; any other host, including null,
			// leaves the current zone and URLs unchanged.
			if (ssoHost == "sso.world-service.example")
			{
				SetZone(URL_ZONE.WORLD);
			}
			
			else if (ssoHost == "sso.east-service.example")
			{
				SetZone(URL_ZONE.CHINA);
			}

			else if (ssoHost == "sso-test.test-service.example")
			{
				SetZone(URL_ZONE.WORLD_TEST);
			}
		}

		/// <summary>
		/// Установка зоны
		/// </summary>
		/// <param name="zone">Зона</param>
		public static void SetZone(URL_ZONE zone)
		{
			// Every branch assigns all thirteen URL properties, so no value from an earlier zone
			// survives a switch.
			switch (zone)
			{
				case URL_ZONE.WORLD:
					STATUS_CHECK_URL            = "https://app.world-service.example";
					LOGIN_SERVER_URL            = "https://www.world-service.example/authorization/application?applicationLogin=true&platform=desktop";
					LOGIN_SERVER_ERROR_URL      = "https://www.world-service.example/authorization/error/desktop-{error-code}?applicationLogin=true&platform=desktop&msg={error-message}";
					SSO_SERVER_URL              = "https://sso.world-service.example?endpoint=world";
					SSO_SERVICE_URL             = "https://app.world-service.example";
					CPZ_SERVICE_URL             = "https://cpz.world-service.example";
					ACCES_SERVER_URL            = "https://app.world-service.example";
					UPDATE_SERVER_URL           = "https://app.world-service.example/api/applications/pc?platform=smcom-pc";
					SYNCHRONIZATION_SERVER_URL  = "https://app.world-service.example";
					SYNCHRONIZATION_DOWNLOAD_SERVER_URL = "https://sync.world-service.example";
					ENVIRONMENT_ECOMMERCE_URL   = "https://www.world-service.example/{lang}";
					ENVIRONMENT_SOUNDS_URL      = "https://app.world-service.example/media/sounds";
					ENVIRONMENT_SM_URL          = "https://www.world-service.example";
				break;

				case URL_ZONE.WORLD_TEST:
					STATUS_CHECK_URL            = "https://app-test.world-service.example";
					LOGIN_SERVER_URL            = "https://www-test.world-service.example/authorization/application?applicationLogin=true&platform=desktop";
					LOGIN_SERVER_ERROR_URL      = "https://www-test.world-service.example/authorization/error/desktop-{error-code}?applicationLogin=true&platform=desktop&msg={error-message}";
					SSO_SERVER_URL              = "https://sso-test.test-service.example?endpoint=world";
					SSO_SERVICE_URL             = "https://app-test.world-service.example";
					CPZ_SERVICE_URL             = "https://cpz-test.world-service.example";
					ACCES_SERVER_URL            = "https://app-test.world-service.example";
					UPDATE_SERVER_URL           = "https://app-test.world-service.example/api/applications/pc?platform=smcom-pc";
					SYNCHRONIZATION_SERVER_URL  = "https://app-test.world-service.example";
					SYNCHRONIZATION_DOWNLOAD_SERVER_URL = "https://app-test.world-service.example";
					ENVIRONMENT_ECOMMERCE_URL   = "https://www.world-service.example/{lang}";
					ENVIRONMENT_SOUNDS_URL      = "https://app.world-service.example/media/sounds";
					ENVIRONMENT_SM_URL          = "https://www.world-service.example";
				break;

				case URL_ZONE.CHINA:
					STATUS_CHECK_URL            = "https://app.east-service.example";
					LOGIN_SERVER_URL            = "https://www.east-service.example/authorization/application?applicationLogin=true&platform=desktop";
					LOGIN_SERVER_ERROR_URL      = "https://www.east-service.example/authorization/error/desktop-{error-code}?applicationLogin=true&platform=desktop&msg={error-message}";
					SSO_SERVER_URL              = "https://sso.east-service.example?endpoint=china";
					SSO_SERVICE_URL             = "https://app.east-service.example";
					CPZ_SERVICE_URL             = "https://cpz.east-service.example";
					ACCES_SERVER_URL            = "https://app.east-service.example";
					UPDATE_SERVER_URL           = "https://app.east-service.example/api/applications/pc?platform=smcom-pc";
					SYNCHRONIZATION_SERVER_URL  = "https://app.east-service.example";
					SYNCHRONIZATION_DOWNLOAD_SERVER_URL = "https://app.east-service.example";
					ENVIRONMENT_ECOMMERCE_URL   = "https://www.east-service.example/{lang}";
					ENVIRONMENT_SOUNDS_URL      = "https://app.east-service.example/media/sounds";
					ENVIRONMENT_SM_URL          = "https://www.east-service.example";
				break;

				// UNDEFINED and any other unlisted value land here, and every URL is cleared to an
				// empty string.
				default:
					STATUS_CHECK_URL            = string.Empty;
					LOGIN_SERVER_URL            = string.Empty;
					LOGIN_SERVER_ERROR_URL      = string.Empty;
					SSO_SERVER_URL              = string.Empty;
					SSO_SERVICE_URL             = string.Empty;
					CPZ_SERVICE_URL             = string.Empty;
					ACCES_SERVER_URL            = string.Empty;
					UPDATE_SERVER_URL           = string.Empty;
					SYNCHRONIZATION_SERVER_URL  = string.Empty;
					SYNCHRONIZATION_DOWNLOAD_SERVER_URL = string.Empty;
					ENVIRONMENT_ECOMMERCE_URL   = string.Empty;
					ENVIRONMENT_SOUNDS_URL      = string.Empty;
					ENVIRONMENT_SM_URL          = string.Empty;
				break;
			}

			// The override runs after the switch, so it applies to whichever zone table was just
			// chosen.
			if (!string.IsNullOrEmpty(PLATFORM_URL))
			{
				// Reflection visits every public static string property of this class, so a URL
				// property added later is rewritten with no change here; CurrentZone is skipped
				// because it is not a string, and PLATFORM_URL is a field, not a property.
				foreach (var p in typeof(URLZoneConfiguration).GetProperties(BindingFlags.Public | BindingFlags.Static))
				{
					if (p.PropertyType == typeof(string))
					{
						p.SetValue(null, Regex.Replace((string)p.GetValue(null), @"^\w+://[^/?]+", PLATFORM_URL));
					}
				}
			}

			// WORLD_TEST is never saved, so the stored zone keeps its previous value and a restart
			// goes back to it; any other zone is written only when it differs from the stored one.
			if ((zone != URL_ZONE.WORLD_TEST) &&
				(zone != eLocation.Zone))
			{
				eLocation.Zone = zone;
				eLocation.Update();
			}
		}

		/// <summary>
		/// Определяет текущую зону по пингу
		/// </summary>
		/// <returns></returns>
		private static URL_ZONE getZoneByPing()
		{
			// Each zone's ping target is host-only, as ICMP needs a host name and no scheme.
			var zones = new List<UrlZonePing> {
				new UrlZonePing(URL_ZONE.WORLD, "app.world-service.example"),
				new UrlZonePing(URL_ZONE.CHINA, "app.east-service.example")
			};

			// формируем задания на пинг
			var tasks = new List<Task>();
			foreach (var zone in zones)
			{
				// Task i pings zones[i]; the two lists must stay index-aligned for the WaitAny
				// result below.
				tasks.Add(new Task(() => zone.Ping()));
			}

			// Запускаем пинг в параллели
			foreach (var task in tasks)
			{
				// The tasks are built first and started only afterwards, so the pings go out
				// together and nothing is missed before WaitAny.
				task.Start();
			}

			// ждем выполнения заданий
			while (tasks.Count > 0)
			{
				// определяем задание, что его выполнение закончилось первым
				// если задание завершилось, значит пинг уже выполнен
				var taskIndex = Task.WaitAny(tasks.ToArray());

				// WaitAny returns the index of the task that finished first; a finished task means
				// its Ping call has completed and set Success.
				if (zones[taskIndex].Success)
				{
					// если с первого раза удалось определить доступную зону, то записываем её в БД
					return zones[taskIndex].Zone;
				}
				else
				{
					// удаляем зону, что не прошла "отбор"
					tasks.RemoveAt(taskIndex);
					// Both lists lose the same index, which keeps tasks and zones aligned for the
					// next WaitAny.
					zones.RemoveAt(taskIndex);
				}
			}
			// Reached only when every ping failed or threw.
			return URL_ZONE.UNDEFINED;
		}
	}

	/// <summary>
	/// Контроллер для определения географической зоны - пинг
	/// </summary>
	internal class UrlZonePing
	{
		/// <summary>
		/// Зон, которое мы "пингуем"
		/// </summary>
		public URL_ZONE Zone { get; }
		/// <summary>
		/// Url, который определяет зону
		/// </summary>
		public string Url { get; }
		/// <summary>
		/// Пинг был успешным (т.е. сайт нашел)
		/// </summary>
		public bool Success { get; private set; }

		/// <summary>
		/// Конструтор
		/// </summary>
		/// <param name="zone">Зона, зоне нужно установить, если пинг пройдет успешно</param>
		/// <param name="url">Запрашиваемый адрес</param>
		public UrlZonePing(URL_ZONE zone, string url)
		{
			// Holds one zone and the host used to test it; Success stays false until Ping gets a
			// successful ICMP reply.
			Zone    = zone;
			// With a platform override, every zone pings the same overridden host, so the zone
			// chosen is whichever task finishes first; only the host is kept, so a port in
			// PLATFORM_URL is dropped, and a value that is not an absolute URI makes the Uri
			// constructor throw.
			Url     = string.IsNullOrEmpty(URLZoneConfiguration.PLATFORM_URL) ? url : new Uri(URLZoneConfiguration.PLATFORM_URL).Host;
			Success = false;
		}

		/// <summary>
		/// Делаем пинг
		/// </summary>
		public void Ping()
		{
			try
			{
				// Reset first so a repeated call never reports an earlier success.
				Success = false;

				// Тест скорости пинга
				using (var pingSender = new System.Net.NetworkInformation.Ping())
				{
					// отправляем ICMP и ждем ответ
					System.Net.NetworkInformation.PingReply pingReply = pingSender.Send(Url, 10000);
					// Only an ICMP Success status counts; a timeout after 10000 ms or any other
					// status leaves Success false.
					Success = (pingReply.Status == System.Net.NetworkInformation.IPStatus.Success);
				}
			}
			catch (System.Exception e)
			{
				// A failure is logged and swallowed, so an unreachable or unresolvable host reads
				// as Success false rather than as an error.
				Txt.logException(e);
			}
		}
	}
}
