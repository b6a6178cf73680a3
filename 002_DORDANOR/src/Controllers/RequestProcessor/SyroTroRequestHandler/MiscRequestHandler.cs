using System.Net;
using DORDANOR.Model;

namespace DORDANOR.Controllers.RequestProcessor.SyroTroRequestHandler
{
	/// <summary>
	/// Обработчик запросов для SyroTro.com | SyroTro China
	/// </summary>
	internal class MiscRequestHandler : RequestHandler
	{
		public MiscRequestHandler(SyroTroController ctrl, HttpRequestHandlers handlers) : base(ctrl)
		{
			// The route is registered so these requests get a handler and do not fail the route
			// lookup.
			handlers.Add("GET", @"undefined/login", get_UndefinedLogin);
		}

		/// <summary>
		/// Обработка запроса undefined/login
		/// </summary>
		/// <param name="req">Запрос</param>
		/// <param name="res">Ответ</param>
		/// <returns>Всегда false - запрос не обработан</returns>
		private bool get_UndefinedLogin(HttpListenerRequest req, HttpListenerResponse res)
		{
			// Returning false sends the request on to the file fallback in the processor, and to
			// 404 if that also fails.
			return false;
		}
	}
}
