using System.Net;
using DORDANOR.Model;
using DORDANOR.Global;
using DORDANOR.Controllers.RequestProcessor.SyroTroRequestHandler;

namespace DORDANOR.Controllers.RequestProcessor
{
	/// <summary>
	/// Обработчик запросов для SyroTro.com | SyroTro China
	/// </summary>
	internal class SyroTroRequestProcessor : IHttpRequestProcessor
	{
		/// <summary>
		/// Обработчики для запросов
		/// </summary>
		private HttpRequestHandlers handlers;
		/// <summary>
		/// Обработка запросов от API
		/// </summary>
		private ApiRequestHandler api;
		/// <summary>
		/// Обработчик запросов для работы с медиа-файлами
		/// </summary>
		private MediaRequestHandler media;
		/// <summary>
		/// Обработчик запросов для файлов приложения
		/// </summary>
		private FileRequestHandler file;
		/// <summary>
		/// Обработчик разных запросов не попавших в предыдущие обработчики
		/// </summary>
		private MiscRequestHandler misc;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="ctrl">Контроллер</param>
		public SyroTroRequestProcessor(SyroTroController ctrl)
		{
			// The collection must exist before the handlers are built, because each constructor
			// registers its routes in it.
			handlers = new HttpRequestHandlers();
			api      = new ApiRequestHandler(ctrl, handlers);
			media    = new MediaRequestHandler(ctrl, handlers);
			file     = new FileRequestHandler(ctrl, handlers);
			misc     = new MiscRequestHandler(ctrl, handlers);
		}

		/// <summary>
		/// Обработка запроса к веб-серверу
		/// </summary>
		/// <param name="ctx">Контекст запроса</param>
		public void Process(HttpListenerContext ctx)
		{
			// проверяем данные
			if ((ctx == null) || (ctx.Request == null) || (ctx.Response == null))
			{
				return;
			}

			// прерываем работу, если запрос прилетел не с локального хоста
			// мало ли какая ссцыха добралась до нашего локалхоста
			if (!ctx.Request.RemoteEndPoint.Address.Equals(IPAddress.Loopback))
			{
				return;
			}

			// проверяем на кокретный userAgent
			if (ctx.Request.UserAgent != GlobalSettings.USER_AGENT)
			{
				// The user agent must match the application's own string exactly; other clients
				// are dropped the same way.
				return;
			}

			// Set before any handler writes, as the headers go out with the first write.
			ctx.Response.KeepAlive = true;
			var handled = false;

			// Определяем назначение запроса и запускаем необходимый обработчик
			var handler = handlers.Get(ctx.Request);
			if (handler != null)
			{
				handled = handler.Invoke(ctx.Request, ctx.Response);
			}

			// Собираем отсальное в один обработчик, потому что код данных обработчиков занимает время
			// и рассование этого кода на все отведеленные случаи получается хуже чем внешние драйвера для видеокарт
			if (!handled)
			{
				// The fallback counts only if the copy reports success and the status code is
				// still 200.
				handled = (file.CopyToResponse(ctx.Request, ctx.Response) && (ctx.Response.StatusCode == 200));
			}

			// если не заресолвили запрос, значит все прошло не в нашу пользу
			if (!handled)
			{
				// A request that no handler resolved ends as 404 before the stream is closed.
				ctx.Response.StatusCode = (int)HttpStatusCode.NotFound;
			}

			// Закрываем поток вывода
			ctx.Response.OutputStream.Close();
		}
	}
}
