/*
 * Sends course files and resource files through HttpListener responses, either whole or from a
 * byte offset taken from a Range header, all through the SyroTroController passed in by
 * subclasses. The same base also supplies helpers that write text or JSON bodies, read request
 * bodies, pick URL segments, parse query strings and test file extensions. Every copy method sets
 * the status, Content-Type and ContentLength64 before it copies, because the body can only follow
 * the headers. Copy failures become status codes: listener errors with code 64 give 409, a missing
 * file gives 404, and anything else is logged and gives 500.
 */
using System;
using System.Text;
using System.Net;
using DORDANOR.Utils.Converters;
using System.IO;
using DORDANOR.data;
using System.Collections.Specialized;
using DORDANOR.Model;
using System.Text.RegularExpressions;

namespace DORDANOR.Controllers.RequestProcessor.SyroTroRequestHandler {
    public abstract class RequestHandler {
        protected SyroTroController smCtrl;

        protected RequestHandler(SyroTroController ctrl) {
            smCtrl = ctrl;
        }

        /// <summary>
        /// Returns false only when the id is not positive or the path is empty, and leaves the
        /// response untouched in that case. Any other call returns true, even when the status ends
        /// up as an error, so the caller knows the response was handled.
        /// </summary>
        protected bool copyCourseFileToResponse(int courseId, string fullPath, HttpListenerResponse res) {
            if (courseId <= 0 || String.IsNullOrEmpty(fullPath)) { return false; }

            // A request for the root is served the desktop index page.
            if (fullPath == "/") fullPath = "/index-desktop.html";

            try {
                res.AddHeader("Content-Type", Mime.GetContentType(fullPath));
                res.ContentLength64 = smCtrl.GetCourseFileLength(courseId, fullPath);
                res.StatusCode = (int)HttpStatusCode.OK;
                smCtrl.CopyCourseFile(courseId, fullPath, 0, res.OutputStream);
            }
            catch (HttpListenerException ex) when (ex.ErrorCode == 64) {
                res.StatusCode = (int)HttpStatusCode.Conflict;
            }
            catch (FileNotFoundException) {
                res.StatusCode = (int)HttpStatusCode.NotFound;
            }
            catch (Exception ex) {
                Txt.logException(ex);
                res.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            return true;
        }

        /// <summary>
        /// Works like the course variant but has no course id, so only an empty path is rejected.
        /// </summary>
        protected bool copyResourceFileToResponse(string fullPath, HttpListenerResponse res) {
            if (String.IsNullOrEmpty(fullPath)) { return false; }

            if (fullPath == "/") fullPath = "/index-desktop.html";

            try {
                res.AddHeader("Content-Type", Mime.GetContentType(fullPath));
                res.ContentLength64 = smCtrl.GetResourceFileLength(fullPath);
                res.StatusCode = (int)HttpStatusCode.OK;
                smCtrl.CopyResourceFile(fullPath, 0, res.OutputStream);
            }
            catch (HttpListenerException ex) when (ex.ErrorCode == 64) {
                res.StatusCode = (int)HttpStatusCode.Conflict;
            }
            catch (FileNotFoundException) {
                res.StatusCode = (int)HttpStatusCode.NotFound;
            }
            catch (Exception ex) {
                Txt.logException(ex);
                res.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            return true;
        }

        /// <summary>
        /// Example: with a 1000-byte file and "Range: bytes=200-", rangeFrom is 200 and bytesTotal
        /// is 800. The reply is then 206 with "Content-Range: bytes 200-999/1000", and the copy
        /// starts at offset 200. With no Range header, rangeFrom is 0 and the whole file goes out
        /// as 206 with 0-999/1000.
        /// </summary>
        protected bool streamCourseFileToResponse(int courseId, string fullPath, HttpListenerRequest req, HttpListenerResponse res) {
            if (courseId <= 0 || String.IsNullOrEmpty(fullPath)) { return false; }
        
            int rangeTotal, rangeFrom, rangeTo;
            // The Range header's third number, when present, lands in rangeTotal; the last-byte
            // number in rangeTo is parsed, but the reply below always runs to the end of the file.
            parseRangeHeader(req.Headers["Range"], out rangeFrom, out rangeTo, out rangeTotal);

            // The length lookup sits outside the try, so any exception it throws reaches the
            // caller instead of becoming a status code.
            long fileLength = smCtrl.GetCourseFileLength(courseId, fullPath);
            long bytesTotal = fileLength - rangeFrom; //exclude skipped bytes in the range header
            // An offset at or past the end of the file returns false before any header is set.
            if (bytesTotal <= 0) { return false; }

            res.StatusCode = (int)HttpStatusCode.PartialContent; //Partial Content
            res.AddHeader("Accept-Ranges", "bytes");
            res.AddHeader("Content-Type", Mime.GetContentType(fullPath));
            
            //Content-Range: <unit> <range-start>-<range-end>/<size>
            res.AddHeader("Content-Range", String.Format("bytes {0}-{1}/{2}", rangeFrom, fileLength - 1, fileLength));
            res.ContentLength64 = bytesTotal;

            try {
                smCtrl.CopyCourseFile(courseId, fullPath, rangeFrom, res.OutputStream);
            }
            catch (HttpListenerException ex) when (ex.ErrorCode == 64) {
                res.StatusCode = (int)HttpStatusCode.Conflict;
            }
            catch (FileNotFoundException) {
                res.StatusCode = (int)HttpStatusCode.NotFound;
            }
            catch (Exception ex) {
                Txt.logException(ex);
                res.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            return true;
        }

        /// <summary>
        /// Resource counterpart of the course stream method. The path is not checked for null or
        /// empty before the length lookup.
        /// </summary>
        protected bool streamResourceFileToResponse(string fullPath, HttpListenerRequest req, HttpListenerResponse res) {
            int rangeTotal, rangeFrom, rangeTo;
            parseRangeHeader(req.Headers["Range"], out rangeFrom, out rangeTo, out rangeTotal);

            long fileLength = smCtrl.GetResourceFileLength(fullPath);
            long bytesTotal = fileLength - rangeFrom; //exclude skipped bytes in the range header
            if (bytesTotal <= 0) { return false; }

            res.StatusCode = (int)HttpStatusCode.PartialContent; //Partial Content
            res.AddHeader("Accept-Ranges", "bytes");
            res.AddHeader("Content-Type", Mime.GetContentType(fullPath));

            //Content-Range: <unit> <range-start>-<range-end>/<size>
            res.AddHeader("Content-Range", String.Format("bytes {0}-{1}/{2}", rangeFrom, fileLength - 1, fileLength));
            res.ContentLength64 = bytesTotal;

            try {
                smCtrl.CopyResourceFile(fullPath, rangeFrom, res.OutputStream);
            }
            catch (HttpListenerException ex) when (ex.ErrorCode == 64) {
                res.StatusCode = (int)HttpStatusCode.Conflict;
            }
            catch (FileNotFoundException) {
                res.StatusCode = (int)HttpStatusCode.NotFound;
            }
            catch (Exception ex) {
                Txt.logException(ex);
                res.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            return true;
        }

        /// <summary>
        /// Null or empty text writes nothing and sets no header. The length is the UTF-8 byte
        /// count, not the character count: "é" is one character but two bytes.
        /// </summary>
        protected static void writeToResponse(HttpListenerResponse res, string text, string contentType) {
            if (String.IsNullOrEmpty(text)) return;
            if (!String.IsNullOrEmpty(contentType))
                res.AddHeader("Content-Type", contentType);

            byte[] textBuffer = Encoding.UTF8.GetBytes(text);
            res.ContentLength64 = textBuffer.Length;
            res.OutputStream.Write(textBuffer, 0, textBuffer.Length);
        }

        /// <summary>
        /// A null object writes nothing; otherwise the body is the bytes from Json.ToBytes, sent as
        /// application/json.
        /// </summary>
        protected static void writeToResponse(HttpListenerResponse res, object jsonObj) {
            if (jsonObj == null) return;
            res.AddHeader("Content-Type", "application/json");

            byte[] textBuffer = Json.ToBytes(jsonObj);
            res.ContentLength64 = textBuffer.Length;
            res.OutputStream.Write(textBuffer, 0, textBuffer.Length);
        }

        /// <summary>
        /// Disposing the reader also disposes the request stream, so the body can be read once
        /// only. A null request or stream gives an empty string.
        /// </summary>
        protected static string readFromRequest(HttpListenerRequest req) {
            if (req?.InputStream == null) return String.Empty;

            using (StreamReader reader = new StreamReader(req.InputStream)) {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Returns Segment value for Url. There's an extra "/" segment in front.
        /// </summary>
        protected string getUrlSegmentValue(Uri url, int segment) {
            if (url == null || url.Segments.Length <= segment) return String.Empty;
            return url.Segments[segment].TrimEnd('/');
        }
        
        /// <summary>
        /// All three outputs start at 0 and stay 0 when the header is missing or fails the pattern,
        /// for example a multi-range "bytes=0-1,5-6". Example: "bytes=46389-22459271/22459272"
        /// gives 46389, 22459271 and 22459272, while "bytes=500-" gives 500, 0 and 0. Values above
        /// Int32.MaxValue fail TryParse and become 0.
        /// </summary>
        protected static void parseRangeHeader(string rangeHeader, out int bytesFrom, out int bytesTo, out int bytesTotal) {
            bytesFrom = 0;
            bytesTo = 0;
            bytesTotal = 0;
            if (String.IsNullOrEmpty(rangeHeader)) {
                return;
            }

            // Range: bytes=46389-22459271/22459272
            Match match = Regex.Match(rangeHeader, @"^bytes=(\d+)\s*-?\s*(\d*)?\s*/?\s*(\d*)?\s*$");
            if (match.Success) {
                // This pattern always yields four groups, so all three parses run, and empty
                // groups parse to 0.
                int len = match.Groups.Count;
                if (len > 1) Int32.TryParse(match.Groups[1].Value, out bytesFrom);
                if (len > 2) Int32.TryParse(match.Groups[2].Value, out bytesTo);
                if (len > 3) Int32.TryParse(match.Groups[3].Value, out bytesTotal);
            }
        }

        /// <summary>
        /// Only values are unescaped; keys are kept as sent, and "+" is not turned into a space.
        /// "flag" alone gets an empty value. A piece with two "=", such as "a=b=c", is dropped.
        /// Repeated keys are appended, so reading them back joins the values with commas.
        /// </summary>
        protected static NameValueCollection parseQueryString(HttpListenerRequest req) {
            NameValueCollection nvc = new NameValueCollection();
            if (req == null || req.Url == null || String.IsNullOrEmpty(req.Url.Query)) return nvc;

            string query = req.Url.Query;
            if (query.StartsWith("?")) query = query.Substring(1);
            foreach (string pairs in Regex.Split(query, @"&")) {
                string[] pair = Regex.Split(pairs, @"=");
                if (pair.Length == 2) nvc.Add(pair[0], Uri.UnescapeDataString(pair[1]));
                else if (pair.Length == 1) nvc.Add(pair[0], String.Empty);
            }
            return nvc;
        }

        /// <summary>
        /// The extension match is case-sensitive, so "clip.MP4" is not treated as a movie.
        /// </summary>
        protected static bool isMovieFile(string fileName) {
            string ext = Path.GetExtension(fileName);
            switch (ext) {
                case ".mp4": return true;
                default: return false;
            }
        }

        /// <summary>
        /// Also case-sensitive; only .mp3 and .mp4 count as streamable.
        /// </summary>
        protected static bool isStreamableFile(string fileName) {
            string ext = Path.GetExtension(fileName);
            switch (ext) {
                case ".mp3":
                case ".mp4": return true;
                default: return false;
            }
        }
    }
}
