using System.Net;
using DORDANOR.Model;

namespace DORDANOR.Controllers.RequestProcessor.SyroTroRequestHandler
{
	/// <summary>
	/// Обработчик запросов для SyroTro.com | SyroTro China
	/// </summary>
	internal class FileRequestHandler : RequestHandler
	{
		/// <summary>
		/// The handlers collection is not used here; this handler is called directly by the
		/// processor as the fallback.
		/// </summary>
		public FileRequestHandler(SyroTroController ctrl, HttpRequestHandlers handlers) : base(ctrl)
		{ }

		/// <summary>
		/// Копируем файл в выходной поток
		/// </summary>
		/// <param name="req">Входящий запрос</param>
		/// <param name="res">Выходной поток</param>
		/// <returns>Файл скопирован</returns>
		public bool CopyToResponse(HttpListenerRequest req, HttpListenerResponse res)
		{
			// LocalPath is the decoded path without the query string, so parameters never reach
			// the file lookup.
			return copyResourceFileToResponse(req.Url.LocalPath, res);
		}
	}
}
