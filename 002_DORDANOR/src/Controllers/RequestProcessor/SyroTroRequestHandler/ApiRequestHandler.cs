/*
 * Serves the local HTTP API by turning each request into a call on the controller. The constructor
 * adds HTTP verb and URL pattern pairs to the shared HttpRequestHandlers table, and each pair
 * points at one of the private handlers below. A handler takes user, course, page and other ids
 * from fixed positions in the URL path, named values from the query string and, for most writes,
 * the request body, then calls a method on smCtrl. The status code comes from that call's result
 * or from the status it reports through an out parameter, and any result is written back through
 * writeToResponse. Routes can only be reached after the constructor has run, and every handler
 * returns true whatever status it set.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using DORDANOR.Model;
using DORDANOR.Utils;
using DORDANOR.Utils.Converters;
using DORDANOR.Utils.Network;

namespace DORDANOR.Controllers.RequestProcessor.SyroTroRequestHandler
{
    /// <summary>
    /// Derives from RequestHandler, which supplies smCtrl and the helpers getUrlSegmentValue,
    /// parseQueryString, readFromRequest and writeToResponse. It declares no fields, so its only
    /// state is the controller it was built with and the routes it registered.
    /// </summary>
    class ApiRequestHandler : RequestHandler
    {
        /// <summary>
        /// Hands the controller to the base constructor and registers every route on the table it
        /// is given, which this class does not keep. Fixed paths such as api/exit and patterns with
        /// \d+, .+ or .* all go through the same Add call. Where a query string matters, the
        /// pattern spells it out after an escaped question mark, so the accepted parameter names
        /// and their order are set here.
        /// </summary>
        public ApiRequestHandler(SyroTroController ctrl, HttpRequestHandlers handlers): base(ctrl)
        {
            // These first routes carry no id in the path, so their handlers read nothing from URL
            // segments and use at most a cookie.
            handlers.Add("GET", "api/v2/sessions", get_ApiSessions);
            handlers.Add("GET", "api/environment", get_ApiEnvironment);
            handlers.Add("GET", "api/bootstrap", get_ApiBootstrap);
            handlers.Add("GET", "api/platform-status", get_ApiPlatformStatus);
            /* Update custom */
            handlers.Add("GET", "api/update/progress", get_ApiUpdateProgress);
            // The apicpz prefix with a trailing .* lets any query string follow agreements. The
            // GET handler reads userId, platform and language from it, and the POST handler reads
            // platform and userLang.
            handlers.Add("GET", @"apicpz/agreements.*", get_ApiAgreements);
            // platform=desktop must come first; refresh and restore may follow, each optional and
            // only in that order. So ?platform=desktop&restore=true fits, while a query starting
            // with restore does not.
            handlers.Add("GET", @"api/users/\d+/accesses\?platform=desktop(\&refresh=(true|false))?(\&restore=(true|false))?", get_ApiUsersAccesses);
            handlers.Add("GET", @"api/users/\d+/branding", get_ApiUsersBranding);
            handlers.Add("GET", @"api/users/\d+/notifications", get_ApiUsersNotifications);
            handlers.Add("GET", @"api/users/\d+/codes\?code=.*", get_ApiUsersCodes);
            handlers.Add("GET", @"api/users/\d+/learntCourses", get_ApiUsersLearnedCourses);
            handlers.Add("GET", @"api/users/\d+/learntCourses/\d+", get_ApiUsersLearnedCoursesCourse);
            // Both lt and rt must be present as numbers, in that order, and the handler passes
            // them on as the two bounds it gives the controller.
            handlers.Add("GET", @"api/users/\d+/learntCourses/\d+/pages\?lt=\d+\&rt=\d+", get_ApiUsersLearnedCoursesPages);
            handlers.Add("GET", @"api/users/\d+/courses/repetitions", get_ApiUsersCoursesRepetitions);
            // sortBy is limited to interval, position or shuffle, and the handler lowercases the
            // value before passing it on.
            handlers.Add("GET", @"api/users/\d+/courses/\d+/repetitions\?sortBy=(interval|position|shuffle)", get_ApiUsersCourseRepetitions);
            handlers.Add("GET", @"api/users/\d+/courses/\d+/repetitions/number", get_ApiUsersCoursesRepetitionsNumber);
            // Only by=course is written into this pattern, and the handler passes the by value
            // through unchanged.
            handlers.Add("GET", @"api/users/\d+/courses/repetitions/number\?by=course", get_ApiUsersCoursesRepetitionsNumberBy);
            handlers.Add("GET", @"api/users/\d+/courses/\d+/units", get_ApiUsersCoursesUnits);
            handlers.Add("GET", @"api/users/\d+/courses/\d+/units/\d+", get_ApiUsersCoursesUnitsUnit);
            // A numeric page id is required, so pages/next and pages/search cannot match here, and
            // mixed-repetitions is the only mode the optional query admits.
            handlers.Add("GET", @"api/users/\d+/courses/\d+/pages/\d+(\?mode=(mixed-repetitions))?", get_ApiUsersCoursesPagesPage);
            // from is optional; without it the handler sends 0 for it.
            handlers.Add("GET", @"api/users/\d+/courses/\d+/pages/next(\?from=\d+)?", get_ApiUsersCoursesPagesNext);
            handlers.Add("GET", @"api/users/\d+/courses/\d+/pages/\d+/notes", get_ApiUsersCoursesPagesNotes);
            handlers.Add("GET", @"api/users/\d+/courses/\d+/pages/\d+/files", get_ApiUsersCoursesPagesFiles);
            // q is required and must be non-empty, and limit, offset, lang and matchcase may
            // follow only in that order.
            handlers.Add("GET", @"api/users/\d+/courses/\d+/pages/search\?q=.+(\&limit=\d+)?(\&offset=\d+)?(\&lang=.+)?(\&matchcase=.+)?", get_ApiUsersCoursesPagesSearch);
            // .* admits any query; the handler picks seven named values from it and passes each
            // one on as a string.
            handlers.Add("GET", @"api/users/\d+/dictionary/search\?.*", get_ApiUsersDictionarySearch);
            // Unlike the other course routes, this path has no users segment and carries no user
            // id.
            handlers.Add("GET", @"api/courses/\d+/movies/\d+", get_ApiUsersCoursesMoviesMovie);
            handlers.Add("GET", @"api/users/\d+/learnStats", get_ApiUsersLearnStats);
            handlers.Add("GET", @"api/users/\d+/learntCourses/stats", get_ApiUsersLearnedCoursesStats);
            // Year, month and day come from the path, and courseId is optional and becomes 0 in
            // the handler when absent.
            handlers.Add("GET", @"api/users/\d+/learnStats/\d{4}/\d{1,2}/\d{1,2}(\?courseId=\d+)?", get_ApiUsersLearnStatsByDay);
            // dateFrom, dateTo and statsType must appear in this order, with both dates written as
            // year-month-day using hyphens and a four-digit year.
            handlers.Add("GET", @"api/users/\d+/learnStats\?dateFrom=\d{4}-\d{1,2}-\d{1,2}&dateTo=\d{4}-\d{1,2}-\d{1,2}&statsType=.+", get_ApiUsersLearnStatsByRange);
            handlers.Add("GET", @"api/users/\d+/courses/\d+/learnStats/\d{4}/\d{1,2}/\d{1,2}", get_ApiUsersCourseLearnStats);
            // Any suffix after learnStats fits, and the v2 handler reads only dateFrom and dateTo
            // from the query.
            handlers.Add("GET", @"api/v2/users/\d+/learnStats.*", get_ApiV2UsersLearnStats);
            handlers.Add("GET", @"api/users/\d+/learntCourses/\d+/configuration", get_ApiUsersLearnedCourseConfiguration);
            handlers.Add("GET", @"api/users/\d+/learntCourses/configuration", get_ApiUsersLearnedCoursesConfiguration);
            // Year and month only: a four-digit year, then a one- or two-digit month.
            handlers.Add("GET", @"api/users/\d+/learntCourses/calendar/plan/\d{4}/\d{1,2}", get_ApiUsersLearnedCoursesCalendarPlan);
            handlers.Add("GET", @"api/users/\d+/courses/calendar/\d{4}/\d{1,2}/\d{1,2}", get_ApiUsersCoursesCalendar);
            handlers.Add("GET", @"api/users/\d+/courses/\d+/download", get_ApiUsersCoursesDownload);
            handlers.Add("GET", @"api/users/\d+/courses/\d+/download/progress", get_ApiUsersCoursesDownloadProgress);
            handlers.Add("GET", @"api/users/\d+/courses/\d+/synchronize/date", get_ApiUsersCoursesSynchronizeDate);
            handlers.Add("GET", @"api/users/\d+/courses/\d+/synchronize/progress", get_ApiUsersCoursesSynchronizeProgress);
            handlers.Add("GET", @"api/users/\d+/courses/\d+/prefetch/progress", get_ApiUsersCoursesPrefetchProgress);
            handlers.Add("POST", "api/fullscreen", post_ApiFullScreen);
            handlers.Add("POST", "api/exit", post_ApiExit);
            handlers.Add("POST", @"apicpz/agreements.*", post_ApiAgreements);
            /* Update custom */
            handlers.Add("POST", @"api/v2/users/\d+/codes\?code=.*", post_ApiUsersCodes);
            // type must be feedback or partnerFeedback, optionally followed by &brandName= with a
            // non-empty value.
            handlers.Add("POST", @"api/users/\d+/mails\?type=(feedback|partnerFeedback)(&brandName=.+)?", post_ApiUsersMails);
            // mode is optional, and async may follow either directly after ? or after mode with &.
            // So both synchronize?async=true and synchronize?mode=full&async=false fit.
            handlers.Add("POST", @"api/users/\d+/courses/\d+/synchronize(\?mode=(normal|push|full))?((\?|&)async=(true|false))?", post_ApiUsersCoursesSynchronize);
            handlers.Add("POST", @"api/users/\d+/learntCourses/configuration/pages", post_ApiUsersLearnedCoursesConfigurationPages);
            handlers.Add("POST", @"api/users/\d+/pages\?contentType=json", post_ApiUsersPages);
            handlers.Add("POST", @"api/users/\d+/courses/\d+/relocate", post_ApiUsersCoursesRelocate);
            handlers.Add("POST", @"api/users/\d+/courses/\d+/pages/\d+/notes(\?newMedia=true)?", post_ApiUsersCoursesPagesNotes);
            // The course part is .+ instead of \d+ because the reset handler reads it as a guid
            // string rather than a number.
            handlers.Add("POST", @"api/users/\d+/learntCourses/.+/reset", post_ApiUsersLearnedCoursesReset);
            handlers.Add("POST", @"api/users/\d+/courses/\d+/download(\?async=(true|false))?", post_ApiUsersCoursesDownload);
            handlers.Add("POST", @"api/users/\d+/courses/\d+/prefetch(\?async=(true|false))?", post_ApiUsersCoursesPrefetch);
            // mode is required in the query, and the answer itself travels in the JSON body.
            handlers.Add("PUT", @"api/users/\d+/learntCourses/\d+/answer/\d+\?mode=.+", put_ApiUsersLearnedCoursesAnswer);
            handlers.Add("PUT", @"api/users/\d+/learntCourses/calendar/day/\d{4}/\d{1,2}/\d{1,2}", put_ApiUsersLearnedCoursesCalendarDayEnable);
            handlers.Add("PUT", @"api/users/\d+/learntCourses/configuration/repetitions", put_ApiUsersLearnedCoursesConfigurationRepetitions);
            // selectedUnitNumber must be present and numeric for this pattern to fit.
            handlers.Add("PUT", @"api/users/\d+/learntCourses/\d+\?selectedUnitNumber=\d+", put_ApiUsersLearnedCourses);
            // The .+ segment carries a course guid, and the handler parses the number after trees
            // as a short.
            handlers.Add("PUT", @"api/users/\d+/learntCourses/.+/trees/\d+", put_apiUsersLearnedCoursesTrees);
            handlers.Add("PUT", @"api/users/\d+/learntCourses/\d+/page/\d+", put_ApiUsersLearnedCoursesPage);
            handlers.Add("PUT", @"api/users/\d+/courses/\d+/pages/\d+/notes(\?newMedia=true)?", put_ApiUsersCoursesPagesNotes);
            handlers.Add("PUT", @"api/users/\d+/courses/\d+/pages/\d+/notes/media", put_ApiUsersCoursesPagesNotesMedia);
            handlers.Add("PUT", @"api/users/\d+/courses/\d+/pages/\d+/files", put_ApiUsersCoursesPagesFiles);
            handlers.Add("PUT", @"api/users/\d+/courses/\d+/pages/\d+\?contentType=json", put_ApiUsersPages);
            // Up to three optional flags may appear, in the fixed order nonSetExercises,
            // allExercises, pageNumber, each introduced by ? or &.
            handlers.Add("PUT", @"api/users/\d+/learntCourses/.+/pages/configuration(\?nonSetExercises=(true|false))?((\?|&)(allExercises=(true|false)))?((\?|&)(pageNumber=\d+))?", put_ApiUsersLearnedCoursesPagesConfiguration);
            handlers.Add("DELETE", @"api/users/\d+/notifications/\d+/disable", delete_ApiUsersNotificationsDisable);
            handlers.Add("DELETE", @"api/users/\d+/learntCourses/calendar/day/\d{4}/\d{1,2}/\d{1,2}", delete_ApiUsersLearnedCoursesCalendarDayDisable);
            // Here the course is named by a guid in the query instead of by a numeric path
            // segment.
            handlers.Add("DELETE", @"api/users/\d+/learntCourses\?guid=.+", delete_ApiUsersLearnedCourses);
            handlers.Add("DELETE", @"api/users/\d+/learntCourses/\d+/page/\d+", delete_ApiUsersLearnedCoursesPage);
            handlers.Add("DELETE", @"api/users/\d+/courses/\d+/pages/\d+", delete_ApiUsersPages);
            handlers.Add("DELETE", @"api/users/\d+/courses/\d+/pages/\d+/notes", delete_ApiUsersCoursesPagesNotes);
            // The trailing number is the media number, which the handler reads from segment 10.
            handlers.Add("DELETE", @"api/users/\d+/courses/\d+/pages/\d+/notes/media/\d+", delete_ApiUsersCoursesPagesNotesMedia);
            // The file to delete is named in the query, and the handler trims the name.
            handlers.Add("DELETE", @"api/users/\d+/courses/\d+/pages/\d+/files\?fileName=.+", delete_ApiUsersCoursesPagesFiles);
            handlers.Add("DELETE", @"api/users/\d+/courses/\d+/download", delete_ApiUsersCoursesDownload);
            handlers.Add("DELETE", @"api/users/\d+/courses/\d+/prefetch", delete_ApiUsersCoursesPrefetch);
            handlers.Add("PATCH", @"api/users/\d+/courses/\d+/download", patch_ApiUsersCoursesDownload);
            handlers.Add("PATCH", @"api/users/\d+/courses/\d+/prefetch", patch_ApiUsersCoursesPrefetch);
        }
        /// <summary>
        /// Replies 200 in every case and writes the controller's environment object without
        /// checking it.
        /// </summary>
        private bool get_ApiEnvironment(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var oEnvironment = smCtrl.GetApiEnvironment();
            res.StatusCode = 200;
            writeToResponse(res, oEnvironment);
            return true;
        }

        /// <summary>
        /// Same shape as the environment handler: 200 in every case, with the platform status
        /// object written as returned.
        /// </summary>
        private bool get_ApiPlatformStatus(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var oPlatformStatus = smCtrl.GetApiPlatformStatus();
            res.StatusCode = 200;
            writeToResponse(res, oPlatformStatus);
            return true;
        }

        /// <summary>
        /// A null progress object is reported as 500, and the value, null or not, is still handed
        /// to writeToResponse.
        /// </summary>
        private bool get_ApiUpdateProgress(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var update = smCtrl.GetApiUpdateProgress();
            res.StatusCode = update == null ? 500 : 200;
            writeToResponse(res, update);
            return true;
        }
        
        private bool get_ApiSessions(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            // The session id comes from the SMSESSIONID cookie. With no cookie the controller
            // receives an empty string, and a null session is answered 404.
            var sesionIdCookie = req.Cookies["SMSESSIONID"];
            var sessionId = sesionIdCookie != null ? sesionIdCookie.Value : string.Empty;
            var oSession = smCtrl.GetApiSessions(sessionId);
            res.StatusCode = oSession == null ? 404 : 200;
            writeToResponse(res, oSession);
            return true;
        }

        private bool get_ApiBootstrap(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            int iStatusCode;
            // The controller reports only a status code through the out parameter, and no body is
            // written, so the reply is the status alone.
            smCtrl.GetApiBootstrap(out iStatusCode);
            res.StatusCode = iStatusCode;

            return true;
        }

        private bool post_ApiFullScreen(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            // The controller action runs first and the reply is 200 with no body; nothing the
            // action does changes the status here.
            smCtrl.PostApiFullScreen();
            res.StatusCode = 200;
            return true;
        }

        private bool post_ApiExit(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            // Same as fullscreen: the exit action runs, then the reply is 200 with no body.
            smCtrl.PostApiExit();
            res.StatusCode = 200;
            return true;
        }

        /* Update custom*/
        private bool get_ApiUsersCodes(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            // For api/users/42/codes?code=X the user id 42 sits at segment 3. A segment that does
            // not parse reaches the controller as 0, since int.TryParse writes 0 on failure.
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            int statusCode;
            // A missing code value becomes an empty string, so the controller never gets null from
            // this handler.
            var code = parseQueryString(req)["code"] ?? string.Empty;
            var codeDetails = smCtrl.GetApiUsersCodes(iUserId, code, out statusCode);
            // An empty or null result overrides the controller's status with 204 No Content;
            // otherwise its status is used. The JSON string is written in both cases.
            res.StatusCode = string.IsNullOrEmpty(codeDetails) ? 204 : statusCode ;
            writeToResponse(res, codeDetails, "application/json");

            return true;
        }

        private bool post_ApiUsersCodes(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            // The v2 prefix adds a segment, so for api/v2/users/42/codes the user id 42 is at
            // segment 4.
            int.TryParse(getUrlSegmentValue(req.Url, 4), out iUserId);

            int statusCode;
            var code = parseQueryString(req)["code"] ?? string.Empty;
            // The body is read as raw text and passed on with the code, and the reply carries only
            // the controller's status, with no body.
            var input = readFromRequest(req);
            smCtrl.PostApiUsersCodes(iUserId, code, input, out statusCode);
            res.StatusCode = statusCode;
            
            return true;
        }

        private bool post_ApiAgreements(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var vars = parseQueryString(req);
            int iStatusCode;
            // platform and userLang fall back to empty strings when the query lacks them, and the
            // raw body goes to the controller as JSON text.
            var platform = vars["platform"] ?? string.Empty;
            var strUserLang = vars["userLang"] ?? string.Empty;
            var json = readFromRequest(req);
            smCtrl.PostApiAgreements(json, platform, strUserLang, out iStatusCode);
            
            res.StatusCode = iStatusCode;
            return true;
        }

        private bool post_ApiUsersMails(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            var vars = parseQueryString(req);
            int iStatusCode;
            // type holds feedback or partnerFeedback as the route admits, and brandName is empty
            // when the optional part is absent.
            var type = vars["type"] ?? string.Empty;
            var brandName = vars["brandName"] ?? string.Empty;
            var json = readFromRequest(req);
            smCtrl.PostApiUsersMails(iUserId, json, type, brandName, out iStatusCode);
            
            // Only the controller's reported status is sent; nothing is written to the body.
            res.StatusCode = iStatusCode;
            return true;
        }

        private bool get_ApiUsersBranding(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            var branding = smCtrl.GetApiUsersBranding(iUserId);
            // Branding arrives as ready JSON text: null or empty gives 204 and anything else 200.
            // The text is written as application/json either way.
            res.StatusCode = !String.IsNullOrEmpty(branding) ? 200 : 204;
            writeToResponse(res, branding, "application/json");
            
            return true;
        }

        private bool get_ApiUsersNotifications(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            var oNotification = smCtrl.GetApiUsersNotifications(iUserId);
            // Always 200, with the notifications object written as the controller returns it.
            res.StatusCode = 200;
            writeToResponse(res, oNotification);
            return true;
        }
        
        private bool delete_ApiUsersNotificationsDisable(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            
            var iNotificationId = 0;
            // For api/users/42/notifications/5/disable the notification id 5 sits at segment 5,
            // and the reply is 200 after the call.
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iNotificationId);

            smCtrl.DeleteApiUsersNotificationsDisable(iUserId, iNotificationId);
            res.StatusCode = 200;
            return true;
        }

        private bool get_ApiAgreements(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var vars = parseQueryString(req);
            // userId is read from the query as text and not parsed, unlike the path ids the other
            // handlers use.
            var userId = vars["userId"] ?? string.Empty;
            var platform = vars["platform"] ?? string.Empty;
            var language = vars["language"] ?? string.Empty;

            int iStatusCode;
            var agreementsContent = smCtrl.GetApiAgreements(userId, platform, language, out iStatusCode);
            // Null or empty content means 404 whatever the controller reported. Otherwise the
            // controller's status is kept and the text is written with an explicit UTF-8 charset.
            res.StatusCode = string.IsNullOrEmpty(agreementsContent)
                ? 404
                : iStatusCode;
            writeToResponse(res, agreementsContent, "application/json; charset=utf-8");
            return true;
        }

        private bool get_ApiUsersAccesses(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            var vars = parseQueryString(req);
            // A flag is true only for the exact lowercase text true; a missing value or any other
            // text, such as True or 1, gives false.
            var refresh = vars["refresh"] == "true";
            var restore = vars["restore"] == "true";

            int iStatusCode;
            // The controller sets the status, and the access details are written whatever that
            // status is.
            var accessDetails = smCtrl.GetApiUsersAccesses(iUserId, refresh, out iStatusCode);
            res.StatusCode = iStatusCode;
            writeToResponse(res, accessDetails, "application/json");
            return true;
        }
        

        private bool get_ApiUsersCoursesSynchronizeDate(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);

            var oCourseSynchronizeDate = smCtrl.GetApiUsersCoursesSynchronizeDate(iUserId, iCourseId);
            // A null sync date is treated as a failure, 500, not as absent data, and the value is
            // written either way.
            res.StatusCode = oCourseSynchronizeDate != null ? 200 : 500;
            writeToResponse(res, oCourseSynchronizeDate);

            return true;
        }

        private bool post_ApiUsersCoursesSynchronize(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            int iStatusCode;
            
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);

            var vars = parseQueryString(req);
            var mode = vars["mode"] ?? string.Empty;
            // mode is empty when omitted, and async is true only for exactly true, so without the
            // async parameter the controller gets false.
            var async = vars["async"] == "true";

            // The controller reports the status through the out parameter, and no body is written.
            smCtrl.PostApiSynchronize(iUserId, iCourseId, mode, async, out iStatusCode);
            
            res.StatusCode = iStatusCode;
            return true;
        }

        private bool post_ApiUsersCoursesRelocate(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var statusCode = 200;
            // statusCode starts at 200, but an out argument must be assigned by the callee before
            // it returns, so the controller's value always replaces it.
            smCtrl.PostApiUsersCoursesRelocate(out statusCode, iUserId, iCourseId);
            
            res.StatusCode = statusCode;
            return true;
        }

        private bool get_ApiUsersCoursesDownloadProgress(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);

            // The progress object carries its own HttpStatusCode, sent as its number; for example,
            // HttpStatusCode.OK becomes 200. Only an OK progress is written as the body, and any
            // other status goes out empty.
            var threadProgress = smCtrl.GetApiUsersCoursesDownloadProgress(iUserId, iCourseId);

            res.StatusCode = (Int32)threadProgress.statusCode;
            if (threadProgress.statusCode == HttpStatusCode.OK)
            {
                writeToResponse(res, threadProgress);
            }
            
            return true;
        }

        private bool get_ApiUsersCoursesSynchronizeProgress(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            
            var threadProgress = smCtrl.GetApiUsersCoursesSynchronizeProgress(iUserId, iCourseId);

            res.StatusCode = (Int32)threadProgress.statusCode;
            // Both 200 OK and 205 ResetContent carry the progress as the body; every other status
            // is sent without one.
            if (threadProgress.statusCode == HttpStatusCode.OK || threadProgress.statusCode == HttpStatusCode.ResetContent)
            {
                writeToResponse(res, threadProgress);
            }
            
            return true;
        }
        
        private bool get_ApiUsersCoursesDownload(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);

            int iStatusCode;
            // GET on the download path only reports the controller's status and writes no body.
            smCtrl.GetApiUsersCoursesDownload(iUserId, iCourseId, out iStatusCode);
            res.StatusCode = iStatusCode;
            return true;
        }
        
        private bool post_ApiUsersCoursesDownload(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            int iStatusCode;
            
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            
            var vars = parseQueryString(req);
            // async is true only for the exact text true, so ?async=false and an absent parameter
            // both pass false.
            var async = vars["async"] == "true";
            
            smCtrl.PostApiUsersCoursesDownload(iUserId, iCourseId, async, out iStatusCode);
            
            res.StatusCode = iStatusCode;
            return true;
        }

        private bool patch_ApiUsersCoursesDownload(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            
            // The reply is 200 after the controller call, whatever that call did.
            smCtrl.PatchApiUsersCoursesDownload(iUserId, iCourseId);
            
            res.StatusCode = 200;
            return true;
        }
        
        private bool delete_ApiUsersCoursesDownload(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            res.StatusCode = 200;
            return true;
        }

        private bool post_ApiUsersCoursesPrefetch(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            // The 404 start value is always replaced, since the controller must assign its out
            // argument.
            var iStatusCode = 404;
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var vars = parseQueryString(req);
            var async = vars["async"] == "true";
            
            smCtrl.PostApiUsersCoursesPrefetch(iUserId, iCourseId, async, out iStatusCode);
            
            res.StatusCode = iStatusCode;
            return true;
        }

        private bool get_ApiUsersCoursesPrefetchProgress(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);

            var progress = smCtrl.GetApiUsersCoursesPrefetchProgress(iUserId, iCourseId);

            // A null progress gives 404 with no body. A non-null one sends its own status, and
            // only an OK progress is written.
            res.StatusCode = progress != null ? (Int32)progress.statusCode : 404;
            if (progress != null && progress.statusCode == HttpStatusCode.OK)
            {
                writeToResponse(res, progress);
            }
            
            return true;
        }

        private bool patch_ApiUsersCoursesPrefetch(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            
            // As with the download PATCH, the reply is 200 after the call.
            smCtrl.PatchApiUsersCoursesPrefetch(iUserId, iCourseId);
            
            res.StatusCode = 200;
            return true;
        }
        
        private bool delete_ApiUsersCoursesPrefetch(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            res.StatusCode = 200;
            return true;
        }

        /* /Update custom*/

        private bool get_ApiUsersLearnedCourses(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            var oLearntCourses = smCtrl.GetApiUsersLearnedCourses(iUserId);
            // A null list of learnt courses is answered 404, and the value is written in both
            // cases.
            res.StatusCode = oLearntCourses == null ? 404 : 200;
            writeToResponse(res, oLearntCourses);
            return true;
        }

        private bool get_ApiUsersLearnedCoursesCourse(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            // For api/users/42/learntCourses/7 the course id 7 sits at segment 5, and a null
            // course is answered 404.
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);

            var oLearntCourse = smCtrl.GetApiUsersLearnedCoursesCourse(iUserId, iCourseId);
            res.StatusCode = oLearntCourse == null ? 404 : 200;
            writeToResponse(res, oLearntCourse);
            return true;
        }

        private bool get_ApiUsersLearnedCoursesPages(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var vars = parseQueryString(req);
            var iLeft = 0;
            // A missing or non-numeric bound becomes 0: ?lt=10&rt=25 gives left 10 and right 25,
            // while a failed parse sends 0.
            int.TryParse(vars["lt"], out iLeft);
            var iRight = 0;
            int.TryParse(vars["rt"], out iRight);

            var oLearntCourses = smCtrl.GetApiUsersLearnedCoursesPages(iUserId, iCourseId, iLeft, iRight);
            res.StatusCode = oLearntCourses == null ? 404 : 200;
            writeToResponse(res, oLearntCourses);
            return true;
        }

        private bool get_ApiUsersLearnedCourseConfiguration(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);

            var oLearntCourseConfiguration = smCtrl.GetApiUsersLearnedCourseConfiguration(iUserId, iCourseId);
            // A null configuration for the course gives 404; otherwise the reply is 200, with the
            // object written either way.
            res.StatusCode = oLearntCourseConfiguration == null ? 404 : 200;
            writeToResponse(res, oLearntCourseConfiguration);
            return true;
        }


        private bool get_ApiUsersLearnedCoursesConfiguration(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            var oLearntConfiguration = smCtrl.GetApiUsersLearnedCoursesConfiguration(iUserId);
            // Same rule with only the user id: 404 when the controller returns null, 200
            // otherwise.
            res.StatusCode = oLearntConfiguration == null ? 404 : 200;
            writeToResponse(res, oLearntConfiguration);
            return true;
        }

        private bool post_ApiUsersLearnedCoursesConfigurationPages(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            // The body is parsed straight into JLearnedCourseConfigurationPages and passed to the
            // controller as is. The status is chosen only after the call: 400 for a null parse
            // result and 200 otherwise.
            var oConfigurationPages = Json.FromString<JLearnedCourseConfigurationPages>(readFromRequest(req));
            smCtrl.PostApiUsersLearnedCoursesConfigurationPages(oConfigurationPages);
            res.StatusCode = oConfigurationPages != null ? 200 : 400;
            return true;
        }

        private bool put_ApiUsersLearnedCoursesConfigurationRepetitions(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            // Same order as the configuration pages handler: parse, call, then 400 if the parsed
            // configuration is null and 200 otherwise, with no body written.
            var oLearntConfiguration = Json.FromString<JLearnedCourseConfiguration>(readFromRequest(req));
            smCtrl.PutApiUsersLearnedCoursesConfigurationRepetitions(oLearntConfiguration);
            res.StatusCode = oLearntConfiguration != null ? 200 : 400;
            return true;
        }

        private bool put_ApiUsersLearnedCoursesAnswer(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var iPageNum = 0;
            // For api/users/42/learntCourses/7/answer/3, segment 5 is the course id 7 and segment 7
            // is the page number 3.
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iPageNum);
            var vars = parseQueryString(req);
            // mode falls back to empty and the body is parsed into JLearnAnswerReq. The
            // controller's JLearnAnswerRes is written back, with 404 when it is null.
            var mode = vars["mode"] ?? string.Empty;
            var input = readFromRequest(req);
            var oAnswerReq = Json.FromString<JLearnAnswerReq>(input);
            JLearnAnswerRes ans = smCtrl.PutApiUsersLearnedCoursesAnswer(iUserId, iCourseId, iPageNum, mode, oAnswerReq);
            res.StatusCode = ans != null ? 200 : 404;
            writeToResponse(res, ans);
            return true;
        }

        private bool put_ApiUsersLearnedCourses(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var vars = parseQueryString(req);
            var iUnitNumber = 0;
            // For ?selectedUnitNumber=4 the controller gets 4, and a value that fails to parse is
            // sent as 0. The reply is always 200.
            int.TryParse(vars["selectedUnitNumber"], out iUnitNumber);

            smCtrl.PutApiUsersLearnedCourses(iUserId, iCourseId, iUnitNumber);
            res.StatusCode = 200;
            return true;
        }

        private bool put_apiUsersLearnedCoursesTrees(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var guid = getUrlSegmentValue(req.Url, 5);
            short treeNumber = 0;
            // The tree number is parsed as a short, so anything outside -32768 to 32767, or
            // non-numeric, becomes 0. The guid at segment 5 is taken as raw text.
            short.TryParse(getUrlSegmentValue(req.Url, 7), out treeNumber);

            smCtrl.PutApiUsersLearnedCoursesTrees(iUserId, guid, treeNumber);
            res.StatusCode = 200;
            return true;
        }

        private bool put_ApiUsersLearnedCoursesPage(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var intCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out intCourseId);
            var iElementId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iElementId);

            // The controller returns a bool: true gives 200 and false 500, and no body is written.
            var success = smCtrl.PutApiUsersLearnedCoursesPage(iUserId, intCourseId, iElementId);
            res.StatusCode = success ? 200 : 500;
            return true;
        }

        private bool delete_ApiUsersLearnedCoursesPage(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var intCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out intCourseId);
            var iElementId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iElementId);

            // Same bool-to-status rule as the PUT on this path: true gives 200, false 500.
            var success = smCtrl.DeleteApiUsersLearnedCoursesPage(iUserId, intCourseId, iElementId);
            res.StatusCode = success ? 200 : 500;
            return true;
        }

        private bool post_ApiUsersLearnedCoursesReset(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            const int iCoursesSegment = 5;
            // The guid is used as raw text from segment 5, with no parsing.
            var strCourseGuid = getUrlSegmentValue(req.Url, iCoursesSegment);

            int statusCode = 200;
            var result = smCtrl.PostApiUsersLearnedCoursesReset(out statusCode, iUserId, strCourseGuid);
            // A null result gives 500 whatever status the controller reported; otherwise its
            // status stands. The result is written in both cases.
            res.StatusCode = result != null ? statusCode : 500;
            writeToResponse(res, result);
            return true;
        }

        private bool delete_ApiUsersLearnedCourses(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            var vars = parseQueryString(req);
            // The guid comes from the query and is empty when absent, and only the controller's
            // status is returned, with no body.
            var sGuid = vars["guid"] ?? string.Empty;

            int statusCode = 200;
            smCtrl.DeleteApiUsersLearnedCourses(out statusCode, iUserId, sGuid);
            res.StatusCode = statusCode;
            return true;
        }

        private bool get_ApiUsersCoursesPagesPage(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var iElementId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iElementId);
            var vars = parseQueryString(req);
            // mode is empty unless the query carries mode=mixed-repetitions, the only value the
            // route admits, and a null page is answered 404.
            var mode = vars["mode"] ?? string.Empty;

            var oPageXml = smCtrl.GetApiUsersLearnedCoursesPagesPage(iUserId, iCourseId, iElementId, mode);
            res.StatusCode = oPageXml != null ? 200 : 404;
            writeToResponse(res, oPageXml);
            return true;
        }

        private bool get_ApiUsersCoursesPagesNext(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var vars = parseQueryString(req);
            var iFrom = 0;
            // from is 0 when the query omits it: pages/next gives 0, and pages/next?from=12 gives
            // 12.
            int.TryParse(vars["from"], out iFrom);

            var oPageXml = smCtrl.GetApiUsersLearnedCoursesPagesNext(iUserId, iCourseId, iFrom);
            res.StatusCode = oPageXml != null ? 200 : 404;
            writeToResponse(res, oPageXml);
            return true;
        }


        private bool get_ApiUsersCoursesPagesNotes(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var iElementId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iElementId);

            var oNote = smCtrl.GetApiUsersCoursesPagesNote(iUserId, iCourseId, iElementId);
            // A note counts as found only when it is non-null and its id is above 0. A note with
            // id 0 is answered 204, though it is still written.
            res.StatusCode = oNote != null && oNote.id > 0 ? 200 : 204;
            writeToResponse(res, oNote);
            return true;
        }

        private bool get_ApiUsersCoursesPagesFiles(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var iElementId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iElementId);
            

            var oFiles = smCtrl.GetApiUsersCoursesPagesFiles(iUserId, iCourseId, iElementId);
            // A null file list is answered 204 rather than 404, and the value is written either
            // way.
            res.StatusCode = oFiles != null ? 200 : 204;
            writeToResponse(res, oFiles);
            return true;
        }

        private bool get_ApiUsersCoursesPagesSearch(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var vars = parseQueryString(req);
            var query = vars["q"] ?? string.Empty;
            var lang = vars["lang"] ?? string.Empty;
            var limit = 0;
            // limit and offset become 0 when absent or non-numeric, and q and lang fall back to
            // empty strings. matchcase and wholewords are true only for the exact text true.
            int.TryParse(vars["limit"], out limit);
            var offset = 0;
            int.TryParse(vars["offset"], out offset);
            var matchCase = vars["matchcase"] == "true";
            var wholeWords = vars["wholewords"] == "true";

            var oPagesSearch = smCtrl.GetApiUsersCoursesPagesSearch(iUserId, iCourseId, query, limit, offset, lang, matchCase, wholeWords);
            res.StatusCode = oPagesSearch != null ? 200 : 204;
            writeToResponse(res, oPagesSearch);
            return true;
        }

        private bool get_ApiUsersDictionarySearch(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            var vars = parseQueryString(req);
            // Seven query values pass through as strings, each empty when absent, and
            // searchInTranslations stays text rather than being turned into a bool here.
            var itemTyp = vars["type"] ?? string.Empty;
            var courseGuid = vars["guid"] ?? string.Empty;
            var pattern = vars["phrase"] ?? string.Empty;
            var languageOuter = vars["language"] ?? string.Empty;
            var languageInner = vars["innerLang"] ?? string.Empty;
            var languageTrans = vars["translationLanguage"] ?? string.Empty;
            var searchInTranslations = vars["searchInTranslations"] ?? string.Empty;
            int statusCode;

            var dictionarySearch = smCtrl.GetApiUsersDictionarySearch(iUserId, courseGuid, pattern, languageOuter, languageTrans, searchInTranslations, itemTyp, languageInner, out statusCode);
            // Only an exactly empty result forces 200; any other value, null included, takes the
            // controller's status. The text is written as UTF-8 JSON.
            res.StatusCode = dictionarySearch != String.Empty ? statusCode : 200;
            writeToResponse(res, dictionarySearch, "application/json;charset=utf-8");
            return true;
        }

        private bool post_ApiUsersPages(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            var input = readFromRequest(req);
            var vars = parseQueryString(req);
            var contentType = vars["contentType"] ?? string.Empty;
            // The raw body and the contentType value go to the controller as text, the route
            // admits only contentType=json, and a null result is answered 404.
            var pageNewContent = smCtrl.PostApiUsersPages(iUserId, input, contentType);

            res.StatusCode = pageNewContent != null ? 200 : 404;
            writeToResponse(res, pageNewContent);
            return true;
        }

        private bool put_ApiUsersPages(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {

            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var iPageId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iPageId);

            var vars = parseQueryString(req);
            var contentType = vars["contentType"] ?? string.Empty;
            
            var input = readFromRequest(req);
            // The page id comes from segment 7 and the new content from the raw body. A null
            // result gives 404; otherwise the reply is 200 with the result written.
            var pageNewContent = smCtrl.PutApiUsersCoursesPages(iUserId, iCourseId, iPageId, contentType, input);

            res.StatusCode = pageNewContent != null ? 200 : 404;
            writeToResponse(res, pageNewContent);
            return true;
        }

        private bool put_ApiUsersLearnedCoursesPagesConfiguration(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var strCourseGuid = getUrlSegmentValue(req.Url, 5);
            var vars = parseQueryString(req);
            var iLoadPageNumber = 0;
            int.TryParse(vars["pageNumber"], out iLoadPageNumber);
            var bAllExercises = vars["allExercises"] == "true";
            var bNonSetExercises = vars["nonSetExercises"] == "true";

            var input = readFromRequest(req);
            var oPageConfiguration = Json.FromString<JPageConfiguration>(input);

            // Only the configuration member of the parsed body is passed on, or null when parsing
            // gave null. The page number defaults to 0, both flags default to false, and the reply
            // is always 200.
            smCtrl.PutApiUsersLearnedCoursesPagesConfiguration(iUserId, strCourseGuid, iLoadPageNumber, bAllExercises, bNonSetExercises, oPageConfiguration != null ? oPageConfiguration.configuration : null);
            res.StatusCode = 200;
            return true;
        }

        private bool delete_ApiUsersPages(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var iPageId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iPageId);

            var result = smCtrl.DeleteApiUsersCoursesPages(iUserId, iCourseId, iPageId);
            // The controller returns a bool: true gives 200 and false 404, with no body.
            res.StatusCode = result ? 200 : 404;
            return true;
        }

        private bool post_ApiUsersCoursesPagesNotes(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var iPageId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iPageId);
            var vars = parseQueryString(req);
            var bNewMedia = vars["newMedia"] == "true";
            var input = readFromRequest(req);
            // Note bodies go through Json.TryFromString rather than FromString, and its result is
            // passed on as is. newMedia is true only for ?newMedia=true, and a null response gives
            // 404.
            var oNoteReq = Json.TryFromString<JPageNewNoteReq>(input);
            var oNoteRes = smCtrl.PostApiUsersCoursesPagesNote(iUserId, iCourseId, iPageId, oNoteReq, bNewMedia);

            res.StatusCode = oNoteRes != null ? 200 : 404;
            writeToResponse(res, oNoteRes);
            return true;
        }

        private bool put_ApiUsersCoursesPagesNotes(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var iPageId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iPageId);
            var vars = parseQueryString(req);
            var bNewMedia = vars["newMedia"] == "true";
            var input = readFromRequest(req);
            var oNoteReq = Json.TryFromString<JPageNewNoteReq>(input);

            // PUT mirrors the POST note handler: same ids, same newMedia flag, same body parsing,
            // and 404 when the controller returns null.
            var oNoteRes = smCtrl.PutApiUsersCoursesPagesNote(iUserId, iCourseId, iPageId, oNoteReq, bNewMedia);

            res.StatusCode = oNoteRes != null ? 200 : 404;
            writeToResponse(res, oNoteRes);
            return true;
        }

        private bool delete_ApiUsersCoursesPagesNotes(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var iPageId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iPageId);

            // The controller returns a bool: true gives 200 and false 404, with no body.
            var result = smCtrl.DeleteApiUsersCoursesPagesNote(iUserId, iCourseId, iPageId);
            res.StatusCode = result ? 200 : 404;
            return true;
        }

        private bool delete_ApiUsersCoursesPagesNotesMedia(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var iPageId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iPageId);
            var iMediaNumber = 0;
            // For api/users/42/courses/7/pages/3/notes/media/2 the media number 2 sits at segment
            // 10.
            int.TryParse(getUrlSegmentValue(req.Url, 10), out iMediaNumber);

            var result = smCtrl.DeleteApiUsersCoursesPagesNoteMedia(iUserId, iCourseId, iPageId, iMediaNumber);

            res.StatusCode = result ? 200 : 404;
            return true;
        }

        private bool put_ApiUsersCoursesPagesNotesMedia(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            int iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var iPageId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iPageId);
            var success = false;

            // The multipart body is read from the raw input stream with file as the field name. If
            // parsing fails, the controller is never called and the reply is 404.
            var parser = new HttpMultipartParser(req.InputStream, "file");
            if (parser.Success)
            {
                var iMediaNumber = 0;
                // The media number comes from the multipart form field named number, not from the
                // URL, and becomes 0 when it is not numeric.
                int.TryParse(parser.Parameters["number"], out iMediaNumber);

                success = smCtrl.PutApiUsersCoursesPagesNoteMedia(iUserId, iCourseId, iPageId, iMediaNumber, parser.Filename, parser.FileContents);
            }
            
            res.StatusCode = success ? 200 : 404;

            return true;
        }

        private bool put_ApiUsersCoursesPagesFiles(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var iPageId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iPageId);
            var success = false;

            // Parsed the same way as the note media upload, but a failed parse or a false result
            // from the controller both give 400 instead of 404.
            var parser = new HttpMultipartParser(req.InputStream, "file");
            if (parser.Success)
            {
                // Id of the file has the pageid put in front of it to ensure its uniqueness; only
                // that prefix is taken off, and a missing id is refused by the controller
                var fileId = Regex.Replace(parser.Parameters["fileId"] ?? String.Empty, "^" + iPageId, String.Empty);
                
                // With page id 12 and fileId 12345, the pattern ^12 removes the front and 345 is
                // passed on; a fileId not starting with those digits passes unchanged.
                success = smCtrl.PutApiUsersCoursesPagesFiles(iUserId, iCourseId, iPageId, fileId, parser.Filename, parser.FileContents);
            }
            
            res.StatusCode = success ? 200 : 400;

            return true;
        }

        private bool delete_ApiUsersCoursesPagesFiles(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var iPageId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iPageId);
            
            // The value falls back to empty before trimming, so a missing or whitespace-only
            // fileName reaches the controller as an empty string.
            var fileName = (parseQueryString(req)["fileName"] ?? String.Empty).Trim();

            var result = smCtrl.DeleteApiUsersCoursesPagesFiles(iUserId, iCourseId, iPageId, fileName);
            // Success is answered 204 No Content and failure 400, with no body.
            res.StatusCode = result ? 204 : 400;
            return true;
        }

        private bool get_ApiUsersCoursesRepetitionsNumber(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);

            var repetitionsNumber = smCtrl.GetApiUsersCoursesRepetitionsNumber(iUserId, iCourseId);

            // A null count gives 404; otherwise the reply is 200 and the count object is written.
            res.StatusCode = repetitionsNumber != null ? 200 : 404;
            writeToResponse(res, repetitionsNumber);
            return true;
        }

        private bool get_ApiUsersCoursesRepetitionsNumberBy(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var vars = parseQueryString(req);
            // by is passed through as is, and the route only admits by=course.
            var sBy = vars["by"] ?? string.Empty;

            var repetitionsNumber = smCtrl.GetApiUsersCoursesRepetitionsNumberBy(iUserId, sBy);
            var sReturnValue = new StringBuilder();

            if (repetitionsNumber != null)
            {
                // Each course adds "\"id\":number," to the builder. With course 5 having 3
                // repetitions and course 9 having 1, the result is {"5":3,"9":1}.
                foreach (var jCourseRepetitionsNumber in repetitionsNumber)
                {
                    sReturnValue.AppendFormat("\"{0}\":{1},", jCourseRepetitionsNumber.courseId, jCourseRepetitionsNumber.number);
                }
            }

            // Trimming the last comma closes the object, so an empty list gives {} with 200 and a
            // null result gives {} with 404.
            var sNeededReturn = "{" + sReturnValue.ToString().TrimEnd(',') + "}";
            res.StatusCode = repetitionsNumber != null ? 200 : 404;
            writeToResponse(res, sNeededReturn, "application/json");
            return true;
        }

        private bool get_ApiUsersCoursesRepetitions(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            // This calls the overload that takes only the user id, while the per-course route
            // below uses the one with a course id and sort order. Null gives 404.
            var list = smCtrl.GetApiUsersCoursesRepetitions(iUserId);
            res.StatusCode = list != null ? 200 : 404;
            writeToResponse(res, list);
            return true;
        }

        private bool get_ApiUsersCourseRepetitions(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var vars = parseQueryString(req);
            // sortBy is lowercased after falling back to empty, so the controller always receives
            // a lowercase string.
            var sortedBy = (vars["sortBy"] ?? string.Empty).ToLower();

            var list = smCtrl.GetApiUsersCoursesRepetitions(iUserId, iCourseId, sortedBy);
            res.StatusCode = list != null ? 200 : 404;
            writeToResponse(res, list);
            return true;
        }

        private bool get_ApiUsersCoursesUnits(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);

            var oUnits = smCtrl.GetApiUsersCoursesUnits(iUserId, iCourseId);
            // A null unit list gives 404; otherwise the reply is 200 with the list written.
            res.StatusCode = oUnits != null ? 200 : 404;
            writeToResponse(res, oUnits);
            return true;
        }

        private bool get_ApiUsersCoursesUnitsUnit(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var iUnitNumber = 0;
            // For api/users/42/courses/7/units/2 the unit number 2 sits at segment 7.
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iUnitNumber);

            var oMovie = smCtrl.GetApiUsersCoursesUnitsUnit(iUserId, iCourseId, iUnitNumber);
            res.StatusCode = oMovie != null ? 200 : 404;
            writeToResponse(res, oMovie);
            return true;
        }

        private bool get_ApiUsersCoursesMoviesMovie(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iCourseId = 0;
            // With no users segment, api/courses/7/movies/3 puts the course id 7 at segment 3 and
            // the movie id 3 at segment 5.
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iCourseId);
            var iMovieId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iMovieId);

            // The controller receives only the course and movie ids, and a null result gives 404.
            var oMovie = smCtrl.GetApiUsersCoursesMoviesMovie(iCourseId, iMovieId);

            res.StatusCode = oMovie != null ? 200 : 404;
            writeToResponse(res, oMovie);
            return true;
        }

        private bool get_ApiUsersCoursesCalendar(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iYear = 0;
            // In api/users/42/courses/calendar/YYYY/M/D the calendar segment puts the year at
            // segment 6 and the month at segment 7.
            int.TryParse(getUrlSegmentValue(req.Url, 6), out iYear);
            var iMonth = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iMonth);

            var days = smCtrl.GetApiUsersCoursesCalendar(iUserId, iYear, iMonth);
            res.StatusCode = days != null ? 200 : 404;
            writeToResponse(res, days);
            return true;
        }

        private bool get_ApiUsersLearnedCoursesCalendarPlan(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iYear = 0;
            // In api/users/42/learntCourses/calendar/plan/YYYY/M the extra plan segment puts the
            // year at segment 7 and the month at segment 8.
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iYear);
            var iMonth = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 8), out iMonth);

            var days = smCtrl.GetApiUsersLearnedCoursesCalendarPlan(iUserId, iYear, iMonth);
            res.StatusCode = days != null ? 200 : 404;
            writeToResponse(res, days);
            return true;
        }

        private bool get_ApiUsersCourseCalendar(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var iYear = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iYear);
            var iMonth = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 8), out iMonth);

            var days = smCtrl.GetApiUsersCoursesCalendar(iUserId, iCourseId, iYear, iMonth);
            res.StatusCode = days != null ? 200 : 404;
            writeToResponse(res, days);
            return true;
        }

        private bool get_ApiUsersCourseCalendarTags(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var iYear = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iYear);
            var iMonth = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 8), out iMonth);
            var iDay = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 9), out iDay);

            var tags = smCtrl.GetApiUsersCoursesCalendarTags(iUserId, iCourseId, iYear, iMonth, iDay);
            res.StatusCode = tags != null ? 200 : 404;
            writeToResponse(res, tags);
            return true;
        }

        private bool put_ApiUsersLearnedCoursesCalendarDayEnable(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iYear = 0;
            // In learntCourses/calendar/day/YYYY/M/D the year, month and day sit at segments 7, 8
            // and 9.
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iYear);
            var iMonth = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 8), out iMonth);
            var iDay = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 9), out iDay);

            // The reply is 200 after the call; nothing from the controller is checked.
            smCtrl.PutApiUsersLearnedCoursesCalendarDay(iUserId, iYear, iMonth, iDay);
            res.StatusCode = 200;
            return true;
        }

        private bool delete_ApiUsersLearnedCoursesCalendarDayDisable(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            // The DELETE counterpart reads the same three positions and also replies 200 after the
            // call.
            var iYear = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iYear);
            var iMonth = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 8), out iMonth);
            var iDay = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 9), out iDay);

            smCtrl.DeleteApiUsersLearnedCoursesCalendarDay(iUserId, iYear, iMonth, iDay);
            res.StatusCode = 200;
            return true;
        }

        private bool get_ApiUsersLearnStats(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {

            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            // A null stats object gives 404; otherwise the reply is 200 with the object written.
            var oStats = smCtrl.ApiUsersLearnStats(iUserId);
            res.StatusCode = (oStats != null) ? 200 : 404;
            writeToResponse(res, oStats);
            return true;
        }

        private bool get_ApiUsersLearnStatsByRange(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {

            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            var vars = parseQueryString(req);
            var sDateFrom = vars["dateFrom"] ?? string.Empty;
            var sDateTo = vars["dateTo"] ?? string.Empty;
            var sStatsType = vars["statsType"] ?? string.Empty;
            var dateFrom = DateTime.MinValue;
            // DateTime.TryParse reads the text with the current culture, and a value it cannot
            // read leaves DateTime.MinValue in the variable it was given.
            DateTime.TryParse(sDateFrom, out dateFrom);
            var dateTo = DateTime.MaxValue;
            DateTime.TryParse(sDateTo, out dateTo);

            // The controller gets the user id and the two parsed dates, and a null result gives
            // 404.
            var oStats = smCtrl.ApiUsersLearnStatsByRange(iUserId, dateFrom, dateTo);
            res.StatusCode = (oStats != null) ? 200 : 404;
            writeToResponse(res, oStats);
            return true;
        }

        private bool get_ApiUsersLearnStatsByDay(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {

            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iYear = 0;
            // For api/users/42/learnStats/YYYY/M/D the year, month and day sit at segments 5, 6
            // and 7, two places earlier than on the course stats route.
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iYear);
            var iMonth = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 6), out iMonth);
            var iDay = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iDay);
            var vars = parseQueryString(req);
            var iCourseId = 0;
            // courseId is 0 when the optional query value is absent or non-numeric.
            int.TryParse(vars["courseId"], out iCourseId);

            var oStats = smCtrl.ApiUsersCoursesLearnStatsByDay(iUserId, iCourseId, iYear, iMonth, iDay);
            res.StatusCode = (oStats != null) ? 200 : 404;
            writeToResponse(res, oStats);
            return true;
        }

        private bool get_ApiUsersCourseLearnStats(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {

            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);
            var iCourseId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 5), out iCourseId);
            var iYear = 0;
            // With courses/7 before learnStats, the date parts move to segments 7, 8 and 9.
            int.TryParse(getUrlSegmentValue(req.Url, 7), out iYear);
            var iMonth = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 8), out iMonth);
            var iDay = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 9), out iDay);

            var oStats = smCtrl.ApiUsersCoursesLearnStats(iUserId, iCourseId, iYear, iMonth, iDay);
            res.StatusCode = (oStats != null) ? 200 : 404;
            writeToResponse(res, oStats);
            return true;
        }

        private bool get_ApiUsersLearnedCoursesStats(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {

            var iUserId = 0;
            int.TryParse(getUrlSegmentValue(req.Url, 3), out iUserId);

            // The controller returns key/value pairs that are turned into one JSON object by hand
            // below.
            var oStats = smCtrl.ApiUsersLearnedCoursesStats(iUserId);
            var sReturnValue = new StringBuilder();

            if (oStats != null)
            {               
                foreach (var keyValPair in oStats)
                {
                    // Each pair is written as "key":value, with the value serialised by
                    // Json.ToString and the key inserted as is; for example, key 3 with serialised
                    // value V gives "3":V followed by a comma.
                    sReturnValue.AppendFormat("\"{0}\":{1},",keyValPair.Key, Json.ToString(keyValPair.Value));
                }
            }

            // Trimming the last comma closes the object, and a null result still sends {} but with
            // 404.
            var sNeededReturn = "{" + sReturnValue.ToString().TrimEnd(',') + "}";
            res.StatusCode = oStats != null ? 200 : 404;
            writeToResponse(res, sNeededReturn, "application/json");
            return true;
        }
        
        private bool get_ApiV2UsersLearnStats(System.Net.HttpListenerRequest req, System.Net.HttpListenerResponse res)
        {
            var iUserId = 0;
            // The v2 prefix adds a segment, so for api/v2/users/42/learnStats the user id 42 is at
            // segment 4.
            int.TryParse(getUrlSegmentValue(req.Url, 4), out iUserId);
            
            var vars = parseQueryString(req);
            var sDateFrom = vars["dateFrom"] ?? string.Empty;
            var sDateTo = vars["dateTo"] ?? string.Empty;

            int statusCode;

            // The controller returns ready JSON text plus a status, and the dates pass through as
            // unparsed strings. Null or empty text forces 404; otherwise the controller's status
            // is kept.
            var sReturnValue = smCtrl.ApiV2UsersLearnStats(iUserId, sDateFrom, sDateTo, out statusCode);
            res.StatusCode = !String.IsNullOrEmpty(sReturnValue) ? statusCode : 404;
            writeToResponse(res, sReturnValue, "application/json");
            return true;
        }

    }
}
