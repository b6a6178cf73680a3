using DORDANOR.Model.Databases.Entities;
using DORDANOR.Global;
using DORDANOR.Utils.Converters;
using DORDANOR.data;
using DORDANOR.Utils;
using DORDANOR.Utils.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DORDANOR.Controllers
{
	/// <summary>
	/// Обновляетель приватной сборки
	/// </summary>
	internal class UpdateDownloader
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		public UpdateDownloader()
		{ }

		/// <summary>
		/// Загрузить большой файл нодульками
		/// </summary>
		/// <param name="url">Ссылка на скачиваемый файл</param>
		/// <param name="downloadPath">Куда скачиваем</param>
		/// <param name="progress">Мониторинг прогресса</param>
		/// <param name="cancell">Отмена загрузки</param>
		/// <returns>Загрузились ли файлы</returns>
		public bool Download(string url, string downloadPath, UpdateProgress progress, CancellationToken cancell)
		{
			// Returns false for a missing progress object, URL or path, leaving progress
			// untouched.
			if (progress == null || string.IsNullOrEmpty(url) || string.IsNullOrEmpty(downloadPath))
			{
				return false;
			}

			if (cancell.IsCancellationRequested)
			{
				return false;
			}

			// инициализируем загрузчикв
			var request = (HttpWebRequest)WebRequest.Create(url);
			// используем системные настройки прокси и средства аунтификации
			request.Proxy = WebRequest.DefaultWebProxy;
			request.Credentials = CredentialCache.DefaultCredentials;
			// This limits each read or write on the stream, not the whole download.
			request.ReadWriteTimeout = 60000; // 60 секунд

			// Отключим буферизацию у этого узла
			var servicePoint = ServicePointManager.FindServicePoint(request.RequestUri);
			if (servicePoint.Expect100Continue)
			{
				// This turns off the Expect: 100-continue handshake on the shared service point,
				// so it affects every later request to this host.
				servicePoint.Expect100Continue = false;
			}

			// определяем имеющуюся часть файла 
			var currFileLenth = File.Exists(downloadPath) ? new FileInfo(downloadPath).Length : 0;
			if (currFileLenth > 0)
			{
				// Resume: with 1000 bytes on disk the request asks for "bytes=1000-".
				request.AddRange(currFileLenth);
			}

			// запуск загрузчика
			using (WebResponse response = (HttpWebResponse)request.GetResponse())
			{
				// определяем размер файла
				progress.BytesTotal = response.ContentLength;
				// When resuming, ContentLength covers only the remainder, so the part on disk is
				// added. For example, 1000 on disk plus 4000 remaining gives a total of 5000, with
				// done starting at 1000.
				if (currFileLenth > 0)
				{
					progress.BytesDone  = currFileLenth;
					progress.BytesTotal += currFileLenth;
				}

				// загрузка
				using (Stream input = response.GetResponseStream())
				{
					// Append keeps the existing part when resuming; Create truncates any old file
					// otherwise.
					using (Stream output = new FileStream(downloadPath, (currFileLenth > 0 ? FileMode.Append : FileMode.Create), FileAccess.Write, FileShare.None))
					{
						var buffSize = 0;
						var buffer = new byte[4096];
						while ((buffSize = input.Read(buffer, 0, buffer.Length)) > 0)
						{
							if (cancell.IsCancellationRequested)
							{
								// Cancellation is checked after each read, so up to one 4096-byte
								// block is read but not written. The partial file stays on disk.
								break;
							}

							// Записываем буфер в файл
							output.Write(buffer, 0, buffSize);
							progress.BytesDone += buffSize;
						}
						output.Flush();

						// Success means exactly the expected byte count was written, so a
						// cancelled or shortened download returns false.
						return (progress.BytesDone == progress.BytesTotal);
					}
				}
			}
		}
	}

	/// <summary>
	/// Статус загрузки
	/// </summary>
	public class UpdateProgress
	{
		/// <summary>
		/// Скачано байт
		/// </summary>
		private long bytesDone;
		/// <summary>
		/// Файл целиком в байтах
		/// </summary>
		private long bytesTotal;
		/// <summary>
		/// Статус
		/// </summary>
		private UPDATE_STATUS status;

		/// <summary>
		/// Скачано байт
		/// </summary>
		public long BytesDone
		{
			get => bytesDone;
			set => bytesDone = value;
		}

		/// <summary>
		/// Файл целиком в байтах
		/// </summary>
		public long BytesTotal
		{
			get => bytesTotal;
			set => bytesTotal = value;
		}

		/// <summary>
		/// Статус
		/// </summary>
		public UPDATE_STATUS Status
		{
			get => status;
			set => status = value;
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		public UpdateProgress()
		{
			Clear();
		}

		/// <summary>
		/// Сбрасываем параметры обновлятора
		/// </summary>
		public void Clear()
		{
			bytesDone  = 0;
			bytesTotal = 0;
			status     = UPDATE_STATUS.UNDEFINED;
		}
	}

	/// <summary>
	/// Загрузчик обновления
	/// </summary>
	internal class UpdateDownloadTask : IDisposable
	{
		/// <summary>
		/// Процесс
		/// </summary>
		private Task task;
		/// <summary>
		/// Токен для прерывания
		/// </summary>
		private CancellationTokenSource cancel;
		/// <summary>
		/// Метод-загрузчик
		/// </summary>
		private Action<UpdateProgress, CancellationToken> method;
		/// <summary>
		/// Информация о прогрессе загрузки
		/// </summary>
		private UpdateProgress progress;

		/// <summary>
		/// Информация о прогрессе загрузки
		/// </summary>
		public UpdateProgress Progress => progress;

		/// <summary>
		/// Работает ли сейчас задача
		/// </summary>
		public bool IsRunning => (task.Status == TaskStatus.Running || task.Status == TaskStatus.WaitingToRun);

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="method">Метод загрузки (нужно передавать состояние загрузки)</param>
		public UpdateDownloadTask(Action<UpdateProgress, CancellationToken> method)
		{
			this.method = method;
			progress    = new UpdateProgress();
			cancel      = new CancellationTokenSource();
			// A Task can be started only once, so each instance runs its download a single time.
			task = new Task(() => method.Invoke(progress, cancel.Token));
		}

		/// <summary>
		/// Запуск задачи
		/// </summary>
		public void Start()
		{
			// The status is set before the task starts, so a poll sees DOWNLOADING at once.
			progress.Status = UPDATE_STATUS.DOWNLOADING;
			if (!IsRunning)
			{
				task.Start();
			}
		}

		/// <summary>
		/// Высвобождение ресурсов
		/// </summary>
		public void Dispose()
		{
			// When the task is running, it is cancelled and this blocks until the worker returns.
			if ((cancel != null) && (task != null) && IsRunning)
			{
				cancel.Cancel();
				task.Wait();
				task.Dispose();
				cancel.Dispose();
			}
		}
	}

	/// <summary>
	/// Контроллер обновлений
	/// </summary>
	public sealed class UpdateController : Controller, IDisposable
	{
		/// <summary>
		/// Путь к файлу временному для загрузки обновлений
		/// </summary>
		private readonly static string UPDATE_FILE_PATH = Path.Combine(Path.GetTempPath(), "syrotro_com_application_update.dordanor");
		/// <summary>
		/// Путь к инсталлятору обновлений
		/// </summary>
		private readonly static string INSTALLER_FILE_PATH = Path.Combine(Path.GetTempPath(), "syrotro_com_application_installer.exe");
		/// <summary>
		/// Служба обновлений
		/// </summary>
		private UpdateDownloadTask task;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="ctrl">Контроллер процесса</param>
		public UpdateController(MainController ctrl) : base(ctrl)
		{
			task = new UpdateDownloadTask(downloadUpdateWorker);
		}

		/// <summary>
		/// Переключение пользователя
		/// </summary>
		/// <param name="userId">ID пользователя</param>
		public override void SwitchUser(int userId)
		{
			this.userId = userId;
		}

		/// <summary>
		/// Обработчик запроса от API
		/// </summary>
		/// <returns>Прогресс обновления</returns>
		public JUpdateProgress GetApiUpdateProgress()
		{
			// The first API poll starts the download. The worker always ends with COMPLETED, so
			// later polls do not start it again.
			if (task.Progress.Status == UPDATE_STATUS.UNDEFINED && !task.IsRunning)
			{
				task.Start();
			}

			return new JUpdateProgress
			{
				total  = task.Progress.BytesTotal,
				done   = task.Progress.BytesDone,
				status = EnumStringConverter.ToString(task.Progress.Status)
			};
		}

		/// <summary>
		/// Загружает обновление
		/// </summary>
		/// <remarks>Делегат</remarks>
		/// <param name="progress">Статус загрузки обновления</param>
		/// <param name="cancell">Отмена процесса</param>
		private void downloadUpdateWorker(UpdateProgress progress, CancellationToken cancell)
		{
			try
			{
				progress.Status = UPDATE_STATUS.DOWNLOADING;

				// проверяем наличие обновления
				var update = checkUpdate();
				// With no newer version, an installer left over from an earlier run is removed.
				if (update == null)
				{
					// останавливаем процесс обновления, удаляем инсталлятор
					if (File.Exists(INSTALLER_FILE_PATH))
					{
						File.Delete(INSTALLER_FILE_PATH);
					}

					progress.Status = UPDATE_STATUS.COMPLETED;
					return;
				}

				// проверяем наличие временного файла
				var fileInfo  = new FileInfo(UPDATE_FILE_PATH);
				// A temp file of exactly the advertised size is reused without downloading;
				// otherwise the download resumes from whatever length is on disk.
				var fileExist = (fileInfo.Exists && fileInfo.Length == update.size);

				// скачиваем обновление
				if (!fileExist)
				{
					var updateDownloader = new UpdateDownloader();
					fileExist = (updateDownloader.Download(update.url, UPDATE_FILE_PATH, progress, cancell) && !cancell.IsCancellationRequested);
				}

				// проверяем контрольную сумму
				if (fileExist && (update.crc == MD5Helper.ComputeMD5HashString(UPDATE_FILE_PATH)))
				{
					// ставим обновление
					updateApplication();
					progress.Status = UPDATE_STATUS.COMPLETED;
				}
				else
				{
					// прихраниваем ошибку
					progress.Status = (cancell.IsCancellationRequested ? UPDATE_STATUS.COMPLETED : UPDATE_STATUS.ERROR);
				}
			}
			catch (Exception e)
			{
				progress.Status = UPDATE_STATUS.ERROR;
				Txt.logException(e);
			}

			// проверяем на наличие ошибки
			if (progress.Status != UPDATE_STATUS.COMPLETED)
			{
				// удаляем временный файл
				if (File.Exists(UPDATE_FILE_PATH))
				{
					File.Delete(UPDATE_FILE_PATH);
				}
				progress.Status = UPDATE_STATUS.COMPLETED;
			}
		}

		/// <summary>
		/// Установка обновления
		/// </summary>
		private void updateApplication()
		{
			// Проверяем скачанный файл
			if (!File.Exists(UPDATE_FILE_PATH))
			{
				return;
			}


			// Переносим файлы для разных прав доступа
			if (File.Exists(INSTALLER_FILE_PATH))
			{
				File.Delete(INSTALLER_FILE_PATH);
			}
			// The file is moved to the .exe name before launch; a stale installer is deleted
			// first, because File.Move fails if the target exists.
			File.Move(UPDATE_FILE_PATH, INSTALLER_FILE_PATH);

			// Пробуем получить права от пользователя на обновление файлов
			var completed = false;
			try
			{
				var args = "/L=" + Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
				// Verb "runas" with UseShellExecute asks for elevation; declining the prompt
				// throws Win32Exception. The language is passed as, for example, "/L=en".
				Process.Start(
					new ProcessStartInfo(INSTALLER_FILE_PATH, args)
					{
						WindowStyle       = ProcessWindowStyle.Normal,
						Verb              = "runas", // Запускает процесс с правами Администратора
						CreateNoWindow    = true,
						UseShellExecute   = true
					});
				completed = true;
			}
			catch (Win32Exception)
			{
				// Если нет прав Администратора возвращаем обновление назад
				if (File.Exists(INSTALLER_FILE_PATH))
				{
					if (File.Exists(UPDATE_FILE_PATH))
					{
						File.Delete(UPDATE_FILE_PATH);
					}
					// The installer goes back to the update path, so the next run finds a file of
					// the right size and can skip the download.
					File.Move(INSTALLER_FILE_PATH, UPDATE_FILE_PATH);
				}
			}
			catch (Exception e)
			{
				Txt.logException(e);
			}

			// выключаем приложение для обновления
			if (completed)
			{
				// The process exits only after the installer was launched successfully.
				Environment.Exit(0);
			}
		}

		/// <summary>
		/// Проверка на наличие обновлений
		/// </summary>
		/// <returns></returns>
		private JUpdateResponseApplication checkUpdate()
		{
			// Делаем запрос на проверку обновлений
			var request = new JUpdateRequest();
			// The check needs a current user; before any login, Current is the empty session
			// created in UserController.
			request.user_id                = ctrl.User.Current.UserId;
			request.os_ver                 = getWindowsVersion();
			request.os_arch                = (Environment.Is64BitOperatingSystem ? "64bit" : "32bit");
			request.os_lang                = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
			request.url_zone               = EnumStringConverter.ToString(URLZoneConfiguration.CurrentZone);
			request.dot_net                = Environment.Version.ToString();
			request.application.type       = "smcom-pc";
			request.application.version    = Application.ProductVersion;

			// Получаем ответ с сервера
			var service = new UpdateService();
			var response = service.GetResponse(Json.ToString(request));

			// Разбираем ответ
			var result = Json.TryFromString<List<JUpdateResponseApplication>>(response);
			// Only the first entry of the returned list is considered.
			var update = ((result != null && result.Count > 0) ? result[0] : null);
			if (update != null && update.version != string.Empty)
			{
				// Сравниваем версии, если версия больше, чем есть у нас, то ставим обновление
				var version = new System.Version(update.version);
				var current = new System.Version(Application.ProductVersion);
				// The comparison is numeric per component, so "1.10.0" is newer than "1.9.0".
				// Equal or older versions return null.
				if (version > current)
				{
					return update;
				}
			}
			return null;
		}

		/// <summary>
		/// Возвращает версию операционки
		/// </summary>
		/// <returns></returns>
		private string getWindowsVersion()
		{
			var versionName = WinAPI.GetWindowsVersionName();
			if (string.IsNullOrEmpty(versionName))
			{
				// If the named version is not available, the runtime's OS version string is used
				// instead.
				return Environment.OSVersion.VersionString;
			}
			return versionName;
		}

		/// <inheritdoc />
		public void Dispose()
		{
			task?.Dispose();
		}
	}
}
