using System.Net;
using System.Text.RegularExpressions;
using DORDANOR.Model;

namespace DORDANOR.Controllers.RequestProcessor.SyroTroRequestHandler
{
	/// <summary>
	/// Обработчик запросов для SyroTro.com | SyroTro China
	/// </summary>
	internal class MediaRequestHandler : RequestHandler
	{
		public MediaRequestHandler(SyroTroController ctrl, HttpRequestHandlers handlers) : base(ctrl)
		{
			// The route is "media/<digits>/<path>"; the digit segment is read as the course id
			// below.
			handlers.Add("GET", @"media/\d+/.+", get_MediaFile);
		}

		/// <summary>
		/// Возвращает файл, что хранится в корневом каталоге с файлами ресурсов или в каталог курса
		/// </summary>
		/// <param name="req"></param>
		/// <param name="res"></param>
		/// <returns></returns>
		private bool get_MediaFile(HttpListenerRequest req, HttpListenerResponse res)
		{
			var courseId = 0;
			// If segment 2 does not parse, TryParse leaves courseId at 0, and the file is served
			// from the shared resources instead of a course.
			int.TryParse(getUrlSegmentValue(req.Url, 2), out courseId);

			// выковыриваем нужную часть пути для преобразования её в локальный путь файла
			var rawUrl = req.RawUrl;

			// убираем двойной слеш
			if (rawUrl.StartsWith("//"))
			{
				// Dropping one leading slash lets the "^/media/\d+/" pattern below also match a
				// raw URL such as "//media/5/a.mp4".
				rawUrl = rawUrl.Substring(1);
			}

			// убираем кусок, который, по нашему мнению, не является путем файла
			rawUrl = Regex.Replace(rawUrl, @"^/media/\d+/", string.Empty);
			// убираем кусок урла, что не является путем файла. Тоже самое работает и для дефолтного свойства AbsolutePath
			rawUrl = Regex.Replace(rawUrl, @"\?.*$", string.Empty);

			// стремимся работать только с аудио и видео файлами
			// потому что если это не видео/аудио то такой файл можно передать целиком сразу
			var isStreamable = RequestHandler.isStreamableFile(rawUrl) && (req.Headers["Range"] != null);
			// Streaming needs both a streamable file type and a Range header; anything else is
			// sent whole.
			if (isStreamable)
			{
				// если это курсовой фалй то берем с файловой системы интернет-курса
				// если же это просто файл, то ищем в кеше файлов
				if (courseId > 0)
				{
					return streamCourseFileToResponse(courseId, rawUrl, req, res);
				}
				else
				{
					return streamResourceFileToResponse(rawUrl, req, res);
				}
			}
			else
			{
				// если это курсовой фалй то берем с файловой системы интернет-курса
				// если же это просто файл, то ищем в кеше файлов
				if (courseId > 0)
				{
					return copyCourseFileToResponse(courseId, rawUrl, res);
				}
				else
				{
					return copyResourceFileToResponse(rawUrl, res);
				}
			}
		}
	}
}
