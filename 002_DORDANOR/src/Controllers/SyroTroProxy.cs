/*
 * Wraps the REST endpoints of the SSO service, plus the CPZ service for agreements: sessions,
 * learnt courses and their synchronization, accesses, branding, codes, agreements, mails,
 * dictionary search, course prefetch, notifications and learn statistics. Each public method
 * checks its required arguments and returns an empty string or nothing when they fail. It then
 * builds its URL from URLZoneConfiguration and takes a request from one of three layered
 * createHttpRequest overloads: bare, with the session cookie and SSO service header added, or with
 * that header replaced. Each method makes one blocking call and returns the body, trimmed or raw.
 * Errors surface as WebException from GetResponse.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using DORDANOR.Controllers.Course.Synchronization;
using DORDANOR.Utils.Converters;
using DORDANOR.Global;

namespace DORDANOR.Controllers {
    public static class SyroTroProxy {

        #region Sessions

        /// <summary>
        /// Uses the four-argument overload, so the caller's service value replaces the default
        /// service header. An empty sessionId or service returns an empty string without contacting
        /// the server.
        /// </summary>
        public static string GetApiSessions(string sessionId, string service) {

            if (string.IsNullOrEmpty(sessionId) || string.IsNullOrEmpty(service)) {
                return string.Empty;
            }

            string returnValue = string.Empty;
            HttpWebRequest request =
                createHttpRequest(string.Format("{0}/api/sessions", URLZoneConfiguration.SSO_SERVICE_URL), "GET", sessionId, service);
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
                    // Trimming removes surrounding whitespace such as a trailing newline from the
                    // returned text.
                    returnValue = sr.ReadToEnd().Trim();
                }
            }
            request.Abort();

            return returnValue;
        }

        /// <summary>
        /// Same flow as GetApiSessions, but against the /duplicate path.
        /// </summary>
        public static string GetApiSessionsDuplicate(string sessionId, string service) {

            if (string.IsNullOrEmpty(sessionId) || string.IsNullOrEmpty(service)) {
                return string.Empty;
            }

            string returnValue = string.Empty;
            HttpWebRequest request =
                createHttpRequest(string.Format("{0}/api/sessions/duplicate", URLZoneConfiguration.SSO_SERVICE_URL), "GET", sessionId, service);
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
                    returnValue = sr.ReadToEnd().Trim();
                }
            }
            request.Abort();

            return returnValue;
        }

        /// <summary>
        /// Uses the bare overload, so no session cookie or service header is sent. The body goes
        /// out as UTF-8 bytes under the form-urlencoded content type that this overload sets.
        /// </summary>
        public static string PostApiSessions(string body) {

            if (string.IsNullOrEmpty(body)) {
                return string.Empty;
            }

            HttpWebRequest request =
                createHttpRequest(string.Format("{0}/api/sessions", URLZoneConfiguration.SSO_SERVICE_URL), "POST");
            using (Stream dataStream = request.GetRequestStream()) {
                byte[] postData = Encoding.UTF8.GetBytes(body);
                dataStream.Write(postData, 0, postData.Length);
                dataStream.Flush();
            }

            string returnValue = string.Empty;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
                    returnValue = sr.ReadToEnd().Trim();
                }
            }
            request.Abort();

            return returnValue;
        }

        #endregion Sessions

        #region Learned courses

        /// <summary>
        /// Asks for gzip and has it inflated automatically. A non-positive userId returns an empty
        /// string without a call.
        /// </summary>
        public static string GetApiUsersLearnedCourses(int userId, string sessionId) {

            if (userId <= 0) {
                return string.Empty;
            }

            string url = string.Format("{0}/api/users/{1}/learntCourses", URLZoneConfiguration.SSO_SERVICE_URL, userId);
            string returnValue = string.Empty;
            HttpWebRequest request = createHttpRequest(url, "GET", sessionId);
            request.Headers["Accept-Encoding"] = "gzip";
            request.AutomaticDecompression = DecompressionMethods.GZip;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
                    returnValue = sr.ReadToEnd().Trim();
                }
            }
            request.Abort();

            return returnValue;
        }

        /// <summary>
        /// Sends the syncDates JSON and returns the trimmed reply. It also reports the server's
        /// Date header through serverDate, so the caller can compare server time with the
        /// clientDate sent in the query.
        /// </summary>
        public static string PostApiUsersSynchronizationLearntCourses(int userId, string sessionId, string syncDates, string deviceId, out DateTime serverDate) {

            // serverDate is set before validation so the out value is defined on the early return;
            // it stays MinValue whenever no date can be read.
            serverDate = DateTime.MinValue;
            if (userId <= 0) {
                return string.Empty;
            }

            // The client time is local time in XmlTag.DATE_TIME_FORMAT, escaped so separators such
            // as ':' or '+' survive the query string.
            string clientDate = Uri.EscapeDataString(DateTime.Now.ToString(Course.Synchronization.XmlTag.DATE_TIME_FORMAT));
            string url = string.Format("{0}/api/users/{1}/synchronization/learntCourses?clientDate={2}&device={3}",
                URLZoneConfiguration.SSO_SERVICE_URL, userId, clientDate, deviceId);
            string returnValue = string.Empty;
            HttpWebRequest request = createHttpRequest(url, "POST", sessionId);
            request.Headers["Accept-Encoding"] = "gzip";
            request.Accept = "application/json, text/plain, */*";
            request.ContentType = "application/json;charset=utf-8";
            request.AutomaticDecompression = DecompressionMethods.GZip;
            // Raises Timeout to 180000 ms for this call only, covering GetRequestStream and
            // GetResponse. The bare builder sets no ReadWriteTimeout, so stream reads keep the
            // HttpWebRequest default.
            request.Timeout = 180 * 1000; // 3 minutes

            using (Stream dataStream = request.GetRequestStream()) {
                // StreamWriter on a stream defaults to UTF-8 without a byte-order mark, matching
                // the charset in ContentType. Writing a null syncDates sends an empty body.
                using (StreamWriter sw = new StreamWriter(dataStream)) {
                    sw.Write(syncDates);
                }
            }

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
                    returnValue = sr.ReadToEnd().Trim();

                    // TryParse leaves serverDate at MinValue when the Date header is missing or
                    // cannot be parsed, so a failed parse does not throw.
                    DateTime.TryParse(response.Headers[HttpResponseHeader.Date], out serverDate);
                }
            }
            request.Abort();

            return returnValue;
        }

        #endregion Learned courses

        #region Users

        /// <summary>
        /// Reads the accesses for the desktop platform, gzip-compressed and inflated automatically.
        /// The reply is trimmed.
        /// </summary>
        public static string GetApiUsersAccesses(int userId, string sessionId) {

            if (userId <= 0) {
                return string.Empty;
            }

            string url = string.Format("{0}/api/users/{1}/accesses?platform=desktop", URLZoneConfiguration.SSO_SERVICE_URL, userId);
            string returnValue = string.Empty;
            HttpWebRequest request = createHttpRequest(url, "GET", sessionId);
            request.Headers["Accept-Encoding"] = "gzip";
            request.AutomaticDecompression = DecompressionMethods.GZip;

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
                    returnValue = sr.ReadToEnd().Trim();
                }
            }
            request.Abort();

            return returnValue;
        }

        /// <summary>
        /// Same pattern as GetApiUsersAccesses, for the branding endpoint without a platform
        /// parameter.
        /// </summary>
        public static string GetApiUsersBranding(int userId, string sessionId) {

            if (userId <= 0) {
                return string.Empty;
            }

            string url = string.Format("{0}/api/users/{1}/branding", URLZoneConfiguration.SSO_SERVICE_URL, userId);
            string returnValue = string.Empty;
            HttpWebRequest request = createHttpRequest(url, "GET", sessionId);
            request.Headers["Accept-Encoding"] = "gzip";
            request.AutomaticDecompression = DecompressionMethods.GZip;

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
                    returnValue = sr.ReadToEnd().Trim();
                }
            }
            request.Abort();

            return returnValue;
        }

        /// <summary>
        /// A POST with an empty body resets one learnt course. Nothing is sent when userId is not
        /// positive or guid is blank.
        /// </summary>
        public static void PostApiUsersLearnedCoursesReset(int userId, string guid, string sessionId) {

            if ((0 < userId) == false || string.IsNullOrWhiteSpace(guid)) {
                return;
            }

            string url = string.Format("{0}/api/users/{1}/learntCourses/{2}/reset",
                URLZoneConfiguration.SSO_SERVICE_URL, userId, guid);
            HttpWebRequest request = createHttpRequest(url, "POST", sessionId);
            // Mono sends a body-less POST without Content-Length, which servers refuse (411).
            request.ContentLength = 0;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                string statusCodeString = response.StatusCode.ToString();
            }
            request.Abort();
        }

        #endregion

        #region Codes

        /// <summary>
        /// code is placed in the query without escaping, so it must already be URL-safe. Unlike
        /// most getters here, the reply is returned untrimmed, and the JSON Accept header asks for
        /// a JSON reply.
        /// </summary>
        public static string GetApiUsersCodes(int userId, string code, string sessionId) {

            if ((0 < userId) == false || string.IsNullOrWhiteSpace(code)) {
                return string.Empty;
            }

            string url = string.Format("{0}/api/users/{1}/codes?code={2}",
                URLZoneConfiguration.SSO_SERVICE_URL, userId, code);
            string returnValue = string.Empty;
            HttpWebRequest request = createHttpRequest(url, "GET", sessionId);
            request.Accept = "application/json, */*";
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
                    returnValue = sr.ReadToEnd();
                }
            }
            request.Abort();

            return returnValue;
        }

        /// <summary>
        /// Posts to the v2 codes path, while GetApiUsersCodes uses the unversioned path. body is
        /// not checked, and a null body sends an empty one.
        /// </summary>
        public static void PostApiUsersCodes(int userId, string code, string body, string sessionId) {

            if ((0 < userId) == false || string.IsNullOrWhiteSpace(code)) {
                return;
            }

            string url = string.Format("{0}/api/v2/users/{1}/codes?code={2}",
                URLZoneConfiguration.SSO_SERVICE_URL, userId, code);
            HttpWebRequest request = createHttpRequest(url, "POST", sessionId);
            request.ContentType = "application/json;charset=utf-8";
            using (Stream dataStream = request.GetRequestStream()) {
                using (StreamWriter sw = new StreamWriter(dataStream)) {
                    sw.Write(body);
                }
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                response.StatusCode.ToString();
            }
            request.Abort();
        }
        #endregion

        #region Agreements

        /// <summary>
        /// Targets the CPZ service, yet the three-argument overload still sets the service header
        /// to the SSO URL. userId is escaped but never checked; Uri.EscapeDataString throws
        /// ArgumentNullException when it is null.
        /// </summary>
        public static string GetApiAgreements(string userId, string platform, string language ,string sessionId) {

            if (string.IsNullOrWhiteSpace(platform) || (string.IsNullOrWhiteSpace(language))) {
                return string.Empty;
            }

            // platform and language go in unescaped, so they must already be URL-safe codes.
            string url = URLZoneConfiguration.CPZ_SERVICE_URL + "/api/agreements?userId="+ Uri.EscapeDataString(userId) +"&platform=" + platform + "&language=" + language;
            string returnValue = string.Empty;
            HttpWebRequest request = createHttpRequest(url, "GET", sessionId);
            request.Accept = "application/json, */*";
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
                    returnValue = sr.ReadToEnd();
                }
            }
            request.Abort();

            return returnValue;
        }

        /// <summary>
        /// Posts the agreement JSON to the CPZ service. userLang is added to the query only when it
        /// differs from the empty string.
        /// </summary>
        public static void PostApiAgreements(string body, string platform, string userLang, string sessionId) {

            if (string.IsNullOrWhiteSpace(body)) {
                return;
            }

            string url = URLZoneConfiguration.CPZ_SERVICE_URL + "/api/agreements?platform=" + platform;
            if(userLang != string.Empty) {
                url += "&userLang=" + userLang;
            }
            HttpWebRequest request = createHttpRequest(url, "POST", sessionId);
            request.ContentType = "application/json;charset=utf-8";
            using (Stream dataStream = request.GetRequestStream()) {
                using (StreamWriter sw = new StreamWriter(dataStream)) {
                    sw.Write(body);
                }
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                response.StatusCode.ToString();
            }
            request.Abort();
        }

        #endregion

        #region Mails

        /// <summary>
        /// type is inserted unescaped, while brandName is escaped because it can hold spaces or
        /// symbols. A blank body or empty type sends nothing.
        /// </summary>
        public static void PostApiUsersMails(int userId, string body, string type, string brandName, string sessionId) {

            if ((0 < userId) == false || string.IsNullOrWhiteSpace(body) || string.IsNullOrEmpty(type)) {
                return;
            }

            string url = string.Format("{0}/api/users/{1}/mails?type={2}",
                URLZoneConfiguration.SSO_SERVICE_URL, userId, type);
            // Adds the brand only when it is given, so the query then reads "?type=…&brandName=…".
            if(!string.IsNullOrEmpty(brandName)) {
                url = url + "&brandName=" + Uri.EscapeDataString(brandName);
            }
            HttpWebRequest request = createHttpRequest(url, "POST", sessionId);
            request.ContentType = "application/json;charset=utf-8";
            using (Stream dataStream = request.GetRequestStream()) {
                using (StreamWriter sw = new StreamWriter(dataStream)) {
                    sw.Write(body);
                }
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                response.StatusCode.ToString();
            }
            request.Abort();
        }

        #endregion

        #region Dictionary

        /// <summary>
        /// Only phrase is escaped, so the other values must already be URL-safe. A null phrase
        /// makes EscapeDataString throw ArgumentNullException, while the other null values simply
        /// become empty parameters.
        /// </summary>
        public static string GetApiUsersDictionarySearch(int userId, string guid, string phrase, string language, string translationLanguage, string searchInTranslations, string type, string innerLang, string sessionId) {

            if (userId <= 0) {
                return string.Empty;
            }

            string url = string.Format("{0}/api/users/{1}/dictionary/search?phrase={2}&language={3}&translationLanguage={4}&searchInTranslations={5}&type={6}&innerLang={7}&guid={8}",
                URLZoneConfiguration.SSO_SERVICE_URL, userId, Uri.EscapeDataString(phrase), language, translationLanguage, searchInTranslations, type, innerLang, guid);
            string returnValue = string.Empty;
            HttpWebRequest request = createHttpRequest(url, "GET", sessionId);
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
                    returnValue = sr.ReadToEnd();
                }
            }
            request.Abort();

            return returnValue;
        }

        #endregion

        #region Courses
        /// <summary>
        /// Downloads the prefetch data for one course into dest without a session cookie or service
        /// header. The reply is inflated and copied from dest's current position. The response
        /// stream is disposed here; dest stays open and is not rewound.
        /// </summary>
        public static void GetApiCoursesPrefetch(string guid, Stream dest) {
            if (string.IsNullOrEmpty(guid)) {
                return;
            }

            if (dest == null || !dest.CanWrite) {
                return;
            }

            string url = URLZoneConfiguration.SSO_SERVICE_URL + "/api/courses/" + guid + "/prefetch";
            // The two-argument overload is used because this endpoint is called without a session.
            HttpWebRequest request = createHttpRequest(url, "GET");
            request.Headers["Accept-Encoding"] = "gzip";
            request.AutomaticDecompression = DecompressionMethods.GZip;

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {

                using (Stream stream = response.GetResponseStream()) {
                    stream.CopyTo(dest);
                }
            }
            request.Abort();
        }
        #endregion

        #region Notifications

        /// <summary>
        /// This endpoint takes platform=PC, unlike the desktop value used elsewhere, and
        /// allowDisabled=true.
        /// </summary>
        public static string GetApiUsersNotifications(int userId, string sessionId) {

            if (userId <= 0) {
                return string.Empty;
            }

            string url = string.Format("{0}/api/users/{1}/notifications?platform=PC&allowDisabled=true", URLZoneConfiguration.SSO_SERVICE_URL, userId);
            string returnValue = string.Empty;
            HttpWebRequest request = createHttpRequest(url, "GET", sessionId);
            request.Headers["Accept-Encoding"] = "gzip";
            request.AutomaticDecompression = DecompressionMethods.GZip;

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
                    returnValue = sr.ReadToEnd().Trim();
                }
            }
            request.Abort();

            return returnValue;
        }

        /// <summary>
        /// Both ids must be positive or nothing is sent. A DELETE that returns normally means the
        /// server accepted it, since an error status throws.
        /// </summary>
        public static void DeleteApiUsersNotifications(int userId, int notificationId, string sessionId) {

            if (userId <= 0 || notificationId <= 0) {
                return;
            }

            string url = string.Format("{0}/api/users/{1}/notifications/{2}", URLZoneConfiguration.SSO_SERVICE_URL, userId, notificationId);
            HttpWebRequest request = createHttpRequest(url, "DELETE", sessionId);
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                string statusCodeString = response.StatusCode.ToString();
            }
            request.Abort();
        }

        #endregion

        #region Objectives

        /// <summary>
        /// The query is assembled by hand: dateFrom "a" alone gives "?dateFrom=a", dateTo "b" alone
        /// gives "?dateTo=b", both give "?dateFrom=a&amp;dateTo=b", and neither leaves no query.
        /// The values are not escaped.
        /// </summary>
        public static string GetApiV2UsersLearnStats(int userId, string dateFrom, string dateTo, string sessionId) {

            if (userId <= 0) {
                return string.Empty;
            }

            string url = string.Format("{0}/api/v2/users/{1}/learnStats", URLZoneConfiguration.SSO_SERVICE_URL, userId);
            if(!string.IsNullOrEmpty(dateFrom)) {
                url = url + "?dateFrom=" + dateFrom;
            }
            if (!string.IsNullOrEmpty(dateTo)) {
                url = url + (string.IsNullOrEmpty(dateFrom) ? "?" : "&") + "dateTo=" + dateTo;
            }

            string returnValue = string.Empty;
            HttpWebRequest request = createHttpRequest(url, "GET", sessionId);
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                using (StreamReader sr = new StreamReader(response.GetResponseStream())) {
                    returnValue = sr.ReadToEnd();
                }
            }
            request.Abort();

            return returnValue;
        }

        #endregion

        #region Private

        /// <summary>
        /// The base builder sets a form-urlencoded content type, which JSON callers override, plus
        /// the default credentials and proxy. KeepAlive is off, and Timeout and ReadWriteTimeout
        /// keep the HttpWebRequest defaults.
        /// </summary>
        private static HttpWebRequest createHttpRequest(string url, string method) {

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.ContentType = "application/x-www-form-urlencoded";
            request.Credentials = CredentialCache.DefaultCredentials;
            request.Proxy = WebRequest.DefaultWebProxy;
            request.KeepAlive = false;

            // The ServicePoint is shared per host, so this setting also affects every other
            // request to that host.
            ServicePoint ep = ServicePointManager.FindServicePoint(request.RequestUri);
            if (ep.Expect100Continue) {
                ep.Expect100Continue = false;
            }

            return request;
        }

        /// <summary>
        /// Adds the SSO service URL as the service header and the session as the SMSESSIONID
        /// cookie. An empty sessionId still sends the cookie with an empty value.
        /// </summary>
        private static HttpWebRequest createHttpRequest(string url, string method, string sessionId) {

            HttpWebRequest request = createHttpRequest(url, method);
            request.Headers["service"] = URLZoneConfiguration.SSO_SERVICE_URL;
            request.Headers["Cookie"] = "SMSESSIONID=" + sessionId;

            return request;
        }

        /// <summary>
        /// Calls the cookie overload first and then overwrites its service header, so the caller's
        /// service value is the one sent.
        /// </summary>
        private static HttpWebRequest createHttpRequest(string url, string method, string sessionId, string service) {

            HttpWebRequest request = createHttpRequest(url, method, sessionId);
            request.Headers["service"] = service;

            return request;
        }

        #endregion Private
    }
}
