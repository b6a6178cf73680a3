/*
 * Exposes the desktop application's local HTTP API as one method per endpoint, each forwarding to
 * the shared MainController held in ctrl. Most user-scoped methods first reject non-positive ids
 * by returning null, false or nothing, then throw ArgumentException when the id differs from the
 * current user's id. Only after that do they call into the course, online-data or proxy layers.
 * Nearly every call is wrapped so that exceptions are logged through Txt and turned into a null or
 * default return, or into an HTTP-style status code passed out through an out parameter. Online
 * work is guarded by ServiceOnlineChecker.IsOnline, so offline requests fall back to cached or
 * local data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using DORDANOR.Utils.Converters;
using DORDANOR.data;
using DORDANOR.Global;
using DORDANOR.Model;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Utils.Files;

namespace DORDANOR.Controllers {
	/// <summary>
	/// Adapter between the request router and the model: it keeps no state of its own beyond the
	/// controller reference, so every answer depends on ctrl.User.Current and the course and
	/// online-data objects reached through it.
	/// </summary>
	public sealed class SyroTroController : IDisposable {
		/// <summary>
		/// Shared entry point to the view, users, courses, online data, updates and resource files;
		/// every endpoint below reads or changes state through it.
		/// </summary>
		private readonly MainController ctrl;
		/// <summary>
		/// Stores the controller as given; a null controller is not checked here and would fail on
		/// the first endpoint that dereferences it.
		/// </summary>
		public SyroTroController(MainController controller) {
			ctrl = controller;
		}

		/// <summary>
		/// Toggles full-screen mode in the view; any failure is logged and swallowed, so the caller
		/// gets no signal that it failed.
		/// </summary>
		public void PostApiFullScreen() {
			try {
				ctrl.View.SwitchFullScreen();
			}
			catch(Exception e) {
				Txt.logException(e);
			}
		}

		/// <summary>
		/// Asks the view to exit; as with full-screen, exceptions are logged and not rethrown.
		/// </summary>
		public void PostApiExit() {
			try {
				ctrl.View.Exit();
			}
			catch(Exception e) {
				Txt.logException(e);
			}
		}

		/// <summary>
		/// Startup sequence run once the UI loads. The status starts at 200 and is only replaced
		/// when a step throws.
		/// </summary>
		public void GetApiBootstrap(out Int32 statusCode) {
			statusCode=200;
			try {
				// The online refresh runs first inside the same try as the local steps, so a
				// failure there also skips the local list update, storage preload and cleanup that
				// follow.
				if(ServiceOnlineChecker.IsOnline)
					ctrl.OnlineData.LearnedCourses.CheckAndUpdate();
				ctrl.Course.LearnedCourses.Subscribe.UpadateLocalCourseList();
				ctrl.Course.LearnedCourses.Storage.PreloadStorages();//preload storages
				// Drops drills dated before today, with today given as a day number from
				// DateInDays rather than a DateTime.
				ctrl.Course.LearnedCourses.Learn.Drills.RemoveOlder(Utils.Converters.DateInDays.Today);
				ctrl.Course.LearnedCourses.DeleteOldCalendarDays();
			}
			catch(WebException e) {
				// A protocol error carries the server's HTTP response, so its status code, for
				// example 403, is passed straight through and is not logged. Any other web
				// failure, such as a timeout, becomes 500 and is logged.
				if(e.Status==WebExceptionStatus.ProtocolError) {
					statusCode=(Int32)((HttpWebResponse)e.Response).StatusCode;
				}else {
					statusCode=500;
					Txt.logException(e);
				}
			}
			catch(Exception e) //internal server or malformed response
			{
				Txt.logException(e);
				statusCode=500;
			}
		}
		/// <summary>
		/// Returns the cached course-access data as a string. The status starts at 404 and becomes
		/// 200 only when the returned string is non-empty, so an empty cache reads as "not found"
		/// even when nothing failed.
		/// </summary>
		public String GetApiUsersAccesses(Int32 userId, Boolean refresh, out Int32 statusCode) {
			if(userId<=0||userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			statusCode=404;
			String accesses=String.Empty;
			try {
				// The cache is refreshed only when the service is online and the caller asked for
				// a refresh; otherwise Get returns whatever is already cached, which also works
				// offline.
				if(ServiceOnlineChecker.IsOnline) { //(re)cache
					if(refresh) {
						ctrl.OnlineData.CoursesAccess.CheckAndUpdate();
					}
				}
				accesses=ctrl.OnlineData.CoursesAccess.Get();
				if(accesses!=String.Empty) {
					statusCode=200;
				}
			}
			catch(WebException e) {
				// Unlike GetApiBootstrap, this handler logs both protocol errors and other web
				// failures. The former keep the server's status; the latter become 500.
				if(e.Status==WebExceptionStatus.ProtocolError) {
					statusCode=(Int32)((HttpWebResponse)e.Response).StatusCode;
				}else {
					statusCode=500;
				}
				Txt.logException(e);
			}
			catch(Exception e) //internal server or malformed response
			{
				Txt.logException(e);
				statusCode=500;
			}
			return accesses;
		}
		/// <summary>
		/// Builds the environment description sent to the front end: UI language, version, service
		/// URLs, device, OS and a fixed set of feature flags. Changing a flag here changes what the
		/// client shows, since nothing else below computes them.
		/// </summary>
		public JEnvironment GetApiEnvironment() {
			// The timezone text joins the local zone id and its current offset; for a zone two
			// hours ahead of UTC it ends with "UTC offset 02:00:00".
			var jsonEnvironment=new JEnvironment {
				lang=Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName,
				version=GlobalSettings.APPLICATION_VERSION,
				mediaUrl="/media",
				mediaMoviesUrl="/media",
				ssoLayout="smcom",
				ssoUrl=URLZoneConfiguration.SSO_SERVER_URL,
				ssoService=HttpServer.ADRESS+"/index-desktop.html",
				soundsUrl=URLZoneConfiguration.ENVIRONMENT_SOUNDS_URL,
				ecommerceApi=URLZoneConfiguration.ENVIRONMENT_ECOMMERCE_URL,
				smUrl=URLZoneConfiguration.ENVIRONMENT_SM_URL,
				device="PC",
				timezone=$"{TimeZoneInfo.Local.Id}; UTC offset {TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow)}",
				os=Environment.OSVersion.ToString(),
				zone=EnumStringConverter.ToString<URL_ZONE>(URLZoneConfiguration.CurrentZone),
				features={
					plan=true,
					calendar=true,
					feedback=true,
					dictionary=true,
					notifications=true,
					mixRepetition=true,
					mixRepetitionTitle=false,
					tests=false,
					stats=true,
					access={
						code=true
					},
					course={
						add=true,
						trees=true,
						search=true,
						relocate=true,
						page={
							add=true,
							notes=true,
							dismiss=true,
							fragments=true,
							spellpadKeyboard=true,
							shuffledRepetition=true,
							gradeTime=true
						},
						reset={
							progress=true
						}
					}
				}
			};
			return jsonEnvironment;
		}
		/// <summary>
		/// Reports only whether the service is currently reachable, as seen by
		/// ServiceOnlineChecker.
		/// </summary>
		public JPlatformStatus GetApiPlatformStatus() {
			return new JPlatformStatus { online=ServiceOnlineChecker.IsOnline };
		}
		/// <summary>
		/// When offline, progress is reported as "completed" so the client does not wait on an
		/// update it cannot fetch. A thrown exception yields null instead.
		/// </summary>
		public JUpdateProgress GetApiUpdateProgress() {
			try {
				if(ServiceOnlineChecker.IsOnline) {
					return ctrl.Update.GetApiUpdateProgress();
				}
				return new JUpdateProgress { status="completed" };
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Looks up a code for the current user through the remote proxy. Offline, or on any
		/// failure, it returns an empty string; the status tells the two apart: 200 offline, the
		/// server's code on a protocol error, 500 otherwise.
		/// </summary>
		public String GetApiUsersCodes(Int32 userId, String code, out Int32 statusCode) {
			if(userId<=0||userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			statusCode=200;//by default expected response is String.Empty
			try {
				if(ServiceOnlineChecker.IsOnline) {
					return SyroTroProxy.GetApiUsersCodes(userId, code, ctrl.User.Current.SessionId);
				}
			}
			catch(WebException e) {
				if(e.Status==WebExceptionStatus.ProtocolError) {
					statusCode=(Int32)((HttpWebResponse)e.Response).StatusCode;
				}else {
					statusCode=500;//internal server error
					Txt.logException(e);
				}
			}
			catch(Exception e) //internal server or malformed response
			{
				Txt.logException(e);
				statusCode=500;//internal server error
			}
			return String.Empty;
		}
		/// <summary>
		/// Tries to refresh branding when online, logs and ignores a failed refresh, and always
		/// returns the cached branding, which may be stale.
		/// </summary>
		public String GetApiUsersBranding(Int32 userId) {
			if(userId<=0||userId!=ctrl.User.Current.UserId)
				throw new ArgumentException("Incorrect current user Id");
			try {
				if(ServiceOnlineChecker.IsOnline)
					ctrl.OnlineData.Branding.CheckAndUpdate();
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return ctrl.OnlineData.Branding.Get();
		}
		/// <summary>
		/// Same pattern as branding: the notification cache is refreshed when possible, and the
		/// cached list is returned even if that refresh throws.
		/// </summary>
		public List<JNotification> GetApiUsersNotifications(Int32 userId) {
			if(userId<=0||userId!=ctrl.User.Current.UserId)
				throw new ArgumentException("Incorrect current user Id");
			try {
				if(ServiceOnlineChecker.IsOnline)
					ctrl.OnlineData.Notifications.CheckAndUpdate();
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return ctrl.OnlineData.Notifications.Get();
		}
		/// <summary>
		/// Disables the notification locally first, so the change is kept while offline. It is sent
		/// to the server only when online. If the local step throws, the server call is skipped.
		/// </summary>
		public void DeleteApiUsersNotificationsDisable(Int32 userId, Int32 notificationId) {
			if(userId<=0||userId!=ctrl.User.Current.UserId)
				throw new ArgumentException("Incorrect current user Id");
			try {
				ctrl.OnlineData.Notifications.DisableNotification(notificationId);
				if(ServiceOnlineChecker.IsOnline)
					ctrl.OnlineData.Notifications.SynchronizeDisabledNotification(notificationId);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
		}
		/// <summary>
		/// The exception filter sends only protocol-error WebExceptions to the first handler,
		/// keeping the server's status. Every other WebException falls through to the general
		/// handler and becomes 500. This method takes the user id as a string and does not compare
		/// it with the current user.
		/// </summary>
		public String GetApiAgreements(string userId, string platform, string language, out int statusCode) {
			statusCode=200;//by default expected response is String.Empty
			try {
				if(ServiceOnlineChecker.IsOnline) {
					return SyroTroProxy.GetApiAgreements(userId, platform, language, ctrl.User.Current.SessionId);
				}
			}
			catch(WebException e) when (e.Status==WebExceptionStatus.ProtocolError) {
				statusCode=(Int32)((HttpWebResponse)e.Response).StatusCode;
				Txt.logException(e);
			}
			catch(Exception e) {
				Txt.logException(e);
				statusCode=500;//internal server error
			}
			return String.Empty;
		}
		/// <summary>
		/// Sends the code payload to the server when online. Offline the call does nothing and
		/// still reports 200.
		/// </summary>
		public void PostApiUsersCodes(Int32 userId, String code, String body, out Int32 statusCode) {
			if(userId<=0||userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			statusCode=200;
			try {
				if(ServiceOnlineChecker.IsOnline) {
					SyroTroProxy.PostApiUsersCodes(userId, code, body, ctrl.User.Current.SessionId);
				}
			}
			catch(WebException e) when (e.Status==WebExceptionStatus.ProtocolError) {
				statusCode=(Int32)((HttpWebResponse)e.Response).StatusCode;
				Txt.logException(e);
			}
			catch(Exception e) //internal server or malformed response
			{
				Txt.logException(e);
				statusCode=500;//internal server error
			}
		}
		/// <summary>
		/// Posts agreement acceptance through the proxy with the current session id. Status
		/// handling matches GetApiAgreements: server status on protocol errors, 500 for anything
		/// else, 200 when offline.
		/// </summary>
		public void PostApiAgreements(String body, String platform, String userLang, out int statusCode) {
			statusCode=200;
			try {
				if(ServiceOnlineChecker.IsOnline) {
					SyroTroProxy.PostApiAgreements(body, platform, userLang, ctrl.User.Current.SessionId);
				}
			}
			catch(WebException e) when (e.Status==WebExceptionStatus.ProtocolError) {
				statusCode=(Int32)((HttpWebResponse)e.Response).StatusCode;
				Txt.logException(e);
			}
			catch(Exception e) //internal server or malformed response
			{
				Txt.logException(e);
				statusCode=500;//internal server error
			}
		}
		/// <summary>
		/// Sends a mail request for the current user when online. The status rules are the same as
		/// for PostApiUsersCodes.
		/// </summary>
		public void PostApiUsersMails(Int32 userId, String message, String type, String brandName, out Int32 statusCode) {
			if(userId<=0||userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			statusCode=200;
			try {
				if(ServiceOnlineChecker.IsOnline) {
					SyroTroProxy.PostApiUsersMails(userId, message, type, brandName, ctrl.User.Current.SessionId);
				}
			}
			catch(WebException e) when (e.Status==WebExceptionStatus.ProtocolError) {
				statusCode=(Int32)((HttpWebResponse)e.Response).StatusCode;
				Txt.logException(e);
			}
			catch(Exception e) //internal server or malformed response
			{
				Txt.logException(e);
				statusCode=500;//internal server error
			}
		}
		/// <summary>
		/// Resolves a stored session by id and makes its user the current one. It returns null for
		/// an empty id or an unknown session.
		/// </summary>
		public JSession GetApiSessions(string sessionId) {
			if(String.IsNullOrEmpty(sessionId)) {
				return null;
			}
			EntityUserSession session=ctrl.User.Get(sessionId);
			if(session==null) {
				return null;
			}
			try {
				// Switching users may reach the network. A failure is only logged, and the session
				// is still returned, so the caller cannot tell whether the switch happened.
				ctrl.SwitchUser(session.UserId);
			}
			catch(Exception e) //network may be unavailable or server may be down
			{
				Txt.logException(e);
			}
			return new JSession {
				id=session.Id,
				userId=session.UserId,
				userName=session.UserName,
				userEmail=session.UserEmail
			};
		}
		/// <summary>
		/// Forwards page-configuration changes; there is no user-id check here, and failures are
		/// only logged.
		/// </summary>
		public void PostApiUsersLearnedCoursesConfigurationPages(JLearnedCourseConfigurationPages c) {
			try {
				ctrl.Course.LearnedCourses.Configuration.PostApiUsersLearnedCoursesConfigurationPages(c);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
		}
		/// <summary>
		/// A non-positive user id returns null quietly, while a positive id that is not the current
		/// user's throws. The same two-step check is repeated by most methods below.
		/// </summary>
		public JLearnedCourseConfiguration GetApiUsersLearnedCourseConfiguration(Int32 userId, Int32 courseId) {
			if(userId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.Configuration.GetApiUsersLearnedCourseConfiguration(userId, courseId);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		public JLearnedCourseConfiguration GetApiUsersLearnedCoursesConfiguration(Int32 userId) {
			if(userId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.Configuration.GetApiUsersLearnedCoursesConfiguration(userId);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Forwards repetition settings without a user check; any exception is logged and dropped.
		/// </summary>
		public void PutApiUsersLearnedCoursesConfigurationRepetitions(JLearnedCourseConfiguration c) {
			try {
				ctrl.Course.LearnedCourses.Configuration.PutApiUsersLearnedCoursesConfigurationRepetitions(c);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
		}
		/// <summary>
		/// Lists the learned courses of the current user, or null on invalid id or any failure.
		/// </summary>
		public List<JLearnedCourses> GetApiUsersLearnedCourses(Int32 userId) {
			if(userId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.GetApiUsersLearnedCourses(userId);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Single-course variant; it uses the two-argument overload of the same model method.
		/// </summary>
		public JLearnedCourses GetApiUsersLearnedCoursesCourse(Int32 userId, Int32 courseId) {
			if(userId<=0||courseId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.GetApiUsersLearnedCourses(userId, courseId);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Moves a course's files to a folder the user picks. The status starts at 500 and stays
		/// there on every early return: non-positive ids, or a course missing from the collection.
		/// </summary>
		public void PostApiUsersCoursesRelocate(out Int32 statusCode, Int32 userId, Int32 courseId) {
			statusCode=500;
			if(userId<=0 || courseId<=0) //validated again in Model
			{
				return;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			Course.LearnedCourse selectedLearnedCourse=ctrl.Course.LearnedCourses.LcCollection.Get(courseId);
			if(selectedLearnedCourse==null) {
				return;
			}
			// The dialog starts in the folder that holds the course file. Its label is the title
			// plus the formatted archive size, for a course titled "French" that is "French (" +
			// formatted size + ")".
			string oldPath=System.IO.Path.GetDirectoryName(selectedLearnedCourse.Path);
			long courseSize=ctrl.Course.LearnedCourses.Storage.GetArchiveLength(courseId);
			string coursePath=selectedLearnedCourse.Title+" ("+FileSizeFormatter.FormatBytes(courseSize)+")";
			// The folder dialog runs outside the try, so an exception from the view reaches the
			// caller instead of becoming a status code.
			string newPath=ctrl.View.BrowseDirectory(oldPath, coursePath);
			try {
				// True maps to 200 and false to 304 (not modified). A denied file operation gives
				// 401; any other exception leaves the initial 500.
				bool result=ctrl.Course.LearnedCourses.PostApiUsersCoursesRelocate(userId, courseId, newPath);
				statusCode=result ? 200 : 304;
			}
			catch(UnauthorizedAccessException e) {
				statusCode=401;
				Txt.logException(e);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
		}
		/// <summary>
		/// Resets a learned course identified by guid. 200 is set only for a non-null result; a
		/// protocol error copies the server's status, and every other failure or null result keeps
		/// 500.
		/// </summary>
		public JLearnedCourses PostApiUsersLearnedCoursesReset(out int statusCode, Int32 userId, String guid) {
			statusCode=500;
			if(userId<=0||String.IsNullOrEmpty(guid)) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				JLearnedCourses result=ctrl.Course.LearnedCourses.PostApiUsersLearnedCoursesReset(userId, guid);
				if(result!=null) {
					statusCode=200;
				}
				return result;
			}
			catch(WebException e) {
				if(e.Status==WebExceptionStatus.ProtocolError) {
					statusCode=(Int32)((HttpWebResponse)e.Response).StatusCode;
				}
				Txt.logException(e);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// The status starts at 200, so invalid input such as a blank guid returns 200 without
		/// deleting anything. Only thrown exceptions change it: 401 for access denial, 500 for the
		/// rest.
		/// </summary>
		public void DeleteApiUsersLearnedCourses(out Int32 statusCode, Int32 userId, String guid) {
			statusCode=200;
			if(userId<=0||String.IsNullOrWhiteSpace(guid)) {
				return;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				ctrl.Course.LearnedCourses.DeleteApiLearnedCourses(userId, guid);
			}
			catch(UnauthorizedAccessException e) {
				Txt.logException(e);
				statusCode=401;
			}
			catch(Exception e) {
				Txt.logException(e);
				statusCode=500;
			}
		}
		/// <summary>
		/// lt and rt are forwarded unchanged and not validated here; the model decides what range
		/// they select.
		/// </summary>
		public List<JCoursePage> GetApiUsersLearnedCoursesPages(Int32 userId, Int32 courseId, Int32 lt, Int32 rt) {
			if(userId<=0||courseId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.GetApiUsersLearnedCoursesPages(userId, courseId, lt, rt);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// mode is passed as a string and interpreted by the model; pageId must be positive.
		/// </summary>
		public JPageXml GetApiUsersLearnedCoursesPagesPage(Int32 userId, Int32 courseId, Int32 pageId, String mode) {
			if(userId<=0||courseId<=0||pageId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.GetApiUsersCoursesPagesPage(userId, courseId, pageId, mode);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Gets the page that follows position fromLT; fromLT itself is not range-checked here.
		/// </summary>
		public JPageXml GetApiUsersLearnedCoursesPagesNext(Int32 userId, Int32 courseId, Int32 fromLT) {
			if(userId<=0||courseId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.GetApiUsersCoursesPagesNext(userId, courseId, fromLT);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Creates a page from raw data; empty data or content type returns null before the user
		/// check runs.
		/// </summary>
		public JPageNewContent PostApiUsersPages(Int32 userId, String pageData, String contentType) {
			if(userId<=0||String.IsNullOrEmpty(pageData)||String.IsNullOrEmpty(contentType)) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.PostApiUsersPages(userId, pageData, contentType);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Every id must be positive and both strings non-empty before the user is checked.
		/// </summary>
		public JPageNewContent PutApiUsersCoursesPages(Int32 userId, Int32 courseId, Int32 pageNum, String contentType, String pageData) {
			if(userId<=0||courseId<=0||pageNum<=0||String.IsNullOrEmpty(contentType)||String.IsNullOrEmpty(pageData)) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.PutApiUsersCoursesPages(userId, courseId, pageNum, contentType, pageData);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// pageNum is not validated here, unlike the other page methods; guid and config must be
		/// non-empty.
		/// </summary>
		public void PutApiUsersLearnedCoursesPagesConfiguration(Int32 userId, String guid, Int32 pageNum, Boolean allExercises, Boolean nonSetExercises, String config) {
			if(userId<=0||String.IsNullOrEmpty(guid)||String.IsNullOrEmpty(config)) {
				return;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				ctrl.Course.LearnedCourses.PutApiUsersLearnedCoursesPagesConfiguration(userId, guid, pageNum, allExercises, nonSetExercises, config);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
		}
		/// <summary>
		/// Returns the model's result, or false for invalid input or on any exception.
		/// </summary>
		public Boolean DeleteApiUsersCoursesPages(Int32 userId, Int32 courseId, Int32 pageNum) {
			if(userId<=0||courseId<=0||pageNum<=0) {
				return false;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.DeleteApiUsersCoursesPages(userId, courseId, pageNum);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return false;
		}
		/// <summary>
		/// Wraps each file name in a JPageFile, with path set to the course id. On failure it still
		/// returns a list, not null: empty, or holding the items added before the exception.
		/// </summary>
		public List<JPageFile> GetApiUsersCoursesPagesFiles(Int32 userId, Int32 courseId, Int32 pageNum) {
			if(userId<=0||courseId<=0||pageNum<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			var r=new List<JPageFile>();
			try {
				var files=ctrl.Course.LearnedCourses.Storage.GetFileList(courseId, pageNum);
				foreach(var file in files) {
					var item=new JPageFile();
					item.path=courseId;
					item.file=file;
					r.Add(item);
				}
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return r;
		}
		/// <summary>
		/// Ids are checked before the user, and the payload after it, so a wrong user with an empty
		/// file still throws. An empty or null byte array returns false.
		/// </summary>
		public Boolean PutApiUsersCoursesPagesFiles(Int32 userId, Int32 courseId, Int32 pageNum, String mediaId, String fileName, Byte[] bytes) {
			if(userId<=0||courseId<=0||pageNum<=0) {
				return false;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			if(String.IsNullOrEmpty(fileName)||String.IsNullOrEmpty(mediaId)||bytes==null||bytes.Length==0) {
				return false;
			}
			try {
				return ctrl.Course.LearnedCourses.PutApiUsersCoursesPagesFiles(userId, courseId, pageNum, mediaId, fileName, bytes);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return false;
		}
		/// <summary>
		/// Deletes one attached file by name; a missing name returns false before the user is
		/// checked.
		/// </summary>
		public Boolean DeleteApiUsersCoursesPagesFiles(Int32 userId, Int32 courseId, Int32 pageNum, String fileName) {
			if(userId<=0||courseId<=0||pageNum<=0||String.IsNullOrEmpty(fileName)) {
				return false;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.DeleteApiUsersCoursesPagesFiles(userId, courseId, pageNum, fileName);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return false;
		}
		/// <summary>
		/// The result starts as an empty JPagesSearch, so a thrown exception returns that empty
		/// object. A null returned by the model is passed on as null.
		/// </summary>
		public JPagesSearch GetApiUsersCoursesPagesSearch(Int32 userId, Int32 courseId, String phrase, Int32 limit, Int32 offset, String lang, Boolean matchcase, Boolean wholewords) {
			if(userId<=0||courseId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			JPagesSearch r=new JPagesSearch();
			try {
				r=ctrl.Course.LearnedCourses.GetApiUsersCoursesPagesSearch(userId, courseId, phrase, limit, offset, lang, matchcase, wholewords);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return r;
		}
		/// <summary>
		/// Returns the note for one page, or null on invalid ids or failure.
		/// </summary>
		public JPageNote GetApiUsersCoursesPagesNote(Int32 userId, Int32 courseId, Int32 pageNum) {
			if(userId<=0||courseId<=0||pageNum<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.GetApiUsersCoursesPagesNote(userId, courseId, pageNum);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Creates a note. newMedia is forwarded unchanged to the model, and a null request returns
		/// null.
		/// </summary>
		public JPageNewNoteRes PostApiUsersCoursesPagesNote(Int32 userId, Int32 courseId, Int32 pageNum, JPageNewNoteReq noteReq, Boolean newMedia) {
			if(userId<=0||courseId<=0||pageNum<=0||noteReq==null) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.PostApiUsersCoursesPagesNote(userId, courseId, pageNum, noteReq, newMedia);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Same checks and flow as creating a note, using the model's update method.
		/// </summary>
		public JPageNewNoteRes PutApiUsersCoursesPagesNote(Int32 userId, Int32 courseId, Int32 pageNum, JPageNewNoteReq noteReq, Boolean newMedia) {
			if(userId<=0||courseId<=0||pageNum<=0||noteReq==null) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.PutApiUsersCoursesPagesNote(userId, courseId, pageNum, noteReq, newMedia);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Removes a page's note; false means invalid input, a model false, or an exception.
		/// </summary>
		public Boolean DeleteApiUsersCoursesPagesNote(Int32 userId, Int32 courseId, Int32 pageNum) {
			if(userId<=0||courseId<=0||pageNum<=0) {
				return false;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.DeleteApiUsersCoursesPagesNote(userId, courseId, pageNum);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return false;
		}
		/// <summary>
		/// mediaNumber must be at least 1, so numbering of note media here starts at 1.
		/// </summary>
		public Boolean DeleteApiUsersCoursesPagesNoteMedia(Int32 userId, Int32 courseId, Int32 pageNum, Int32 mediaNumber) {
			if(userId<=0||courseId<=0||pageNum<=0||mediaNumber<=0) {
				return false;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.DeleteApiUsersCoursesPagesNoteMedia(userId, courseId, pageNum, mediaNumber);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return false;
		}
		/// <summary>
		/// Stores media for a note. The number must be positive and the bytes non-empty; these are
		/// checked only after the user id passes.
		/// </summary>
		public Boolean PutApiUsersCoursesPagesNoteMedia(Int32 userId, Int32 courseId, Int32 pageNum, Int32 number, String fileName, Byte[] bytes) {
			if(userId<=0||courseId<=0||pageNum<=0) {
				return false;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			if((String.IsNullOrEmpty(fileName))||(number<=0)||(bytes==null)||(bytes.Length==0)) {
				return false;
			}
			try {
				return ctrl.Course.LearnedCourses.PutApiUsersCoursesPagesNoteMedia(userId, courseId, pageNum, number, fileName, bytes);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return false;
		}
		/// <summary>
		/// Records one answer. The assessment context is built before the try, so exceptions raised
		/// there, such as from the mode string or request fields, reach the caller. The grade is a
		/// plain cast of req.value, which C# does not check against the enum's defined members.
		/// </summary>
		public JLearnAnswerRes PutApiUsersLearnedCoursesAnswer(Int32 userId, Int32 courseId, Int32 pageNum, String learnMode, JLearnAnswerReq req) {
			if(userId<=0||courseId<=0||pageNum<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			var context=new Course.Learn.AssessContext {
				Mode=Course.Learn.LearnMode.FromString(learnMode),
				UserId=userId,
				CourseId=courseId,
				PageNum=pageNum,
				Dismiss=req.dontAskAgain,
				DontMark=req.dontMark,
				Grade=(Course.Learn.ASSESS_GRADE) req.value,
				Time=req.time,
				TimeToCheck=req.partialTime.timeToCheck,
				TimeToGrade=req.partialTime.timeToGrade
			};
			var result=new JLearnAnswerRes();
			try {
				// Order matters: the assessment produces the item that statistics and repetition
				// history then record. If a later step throws, the earlier ones are not undone,
				// and the returned intervals stay at their defaults.
				var assessItem=ctrl.Course.LearnedCourses.Learn.Assess.Assess(context);
				ctrl.Course.LearnedCourses.Learn.Statistics.Add(assessItem);
				ctrl.Course.LearnedCourses.Learn.Repetitions.History.Add(assessItem);
				result.oldInterval=assessItem.Result.OldInterval;
				result.newInterval=assessItem.Result.NewInterval;
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return result;
		}
		/// <summary>
		/// Sets the selected unit; unit numbers start at 1, so zero or below is ignored.
		/// </summary>
		public void PutApiUsersLearnedCourses(Int32 userId, Int32 courseId, Int32 selectedUnitNumber) {
			if(userId<=0||courseId<=0||selectedUnitNumber<=0) {
				return;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				ctrl.Course.LearnedCourses.PutApiUsersLearnedCourses(userId, courseId, selectedUnitNumber);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
		}
		/// <summary>
		/// treeNumber is an Int16 and must be positive; the guid identifies the learned course.
		/// </summary>
		public void PutApiUsersLearnedCoursesTrees(Int32 userId, String guid, Int16 treeNumber) {
			if(userId<=0||String.IsNullOrEmpty(guid)||treeNumber<=0) {
				return;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				ctrl.Course.LearnedCourses.PutApiUsersLearnedCoursesTrees(userId, guid, treeNumber);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
		}
		/// <summary>
		/// Forwards the page change and returns the model's result, or false on invalid input or
		/// failure.
		/// </summary>
		public Boolean PutApiUsersLearnedCoursesPage(Int32 userId, Int32 courseId, Int32 pageNumber) {
			if(userId<=0 || courseId<=0 || pageNumber<=0) {
				return false;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.PutApiUsersLearnedCoursesPage(userId, courseId, pageNumber);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return false;
		}
		/// <summary>
		/// Mirror of the Put variant, calling the model's delete method.
		/// </summary>
		public Boolean DeleteApiUsersLearnedCoursesPage(Int32 userId, Int32 courseId, Int32 pageNumber) {
			if(userId<=0 || courseId<=0 || pageNumber<=0) {
				return false;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.DeleteApiUsersLearnedCoursesPage(userId, courseId, pageNumber);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return false;
		}
		/// <summary>
		/// Overall learning statistics. The model call receives no user id and relies on the
		/// current user.
		/// </summary>
		public JLearnStats ApiUsersLearnStats(Int32 userId) {
			if(userId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.Learn.Statistics.ApiUsersLearnStats();
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// dateFrom and dateTo are passed as given, with no check that the range is ordered.
		/// </summary>
		public JLearnStats ApiUsersLearnStatsByRange(Int32 userId, DateTime dateFrom, DateTime dateTo) {
			if(userId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.Learn.Statistics.ApiUsersLearnStats(dateFrom, dateTo);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Fetches statistics from the server through the proxy, with dates as strings. There is no
		/// online check, so offline the proxy call itself decides the outcome. Any failure returns
		/// null rather than an empty string.
		/// </summary>
		public String ApiV2UsersLearnStats(Int32 userId, String dateFrom, String dateTo, out Int32 statusCode) {
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			statusCode=200;//by default expected response is String.Empty
			try {
				return SyroTroProxy.GetApiV2UsersLearnStats(userId, dateFrom, dateTo, ctrl.User.Current.SessionId);
			}
			catch(WebException e) when (e.Status==WebExceptionStatus.ProtocolError) {
				statusCode=(Int32)((HttpWebResponse)e.Response).StatusCode;
				Txt.logException(e);
			}
			catch(Exception e) {
				Txt.logException(e);
				statusCode=500;//internal server error
			}
			return null;
		}
		/// <summary>
		/// Per-course statistics for a given day; courseId, year, month and day are not validated
		/// here.
		/// </summary>
		public JLearnStats ApiUsersCoursesLearnStats(Int32 userId, Int32 courseId, Int32 year, Int32 month, Int32 day) {
			if(userId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.Learn.Statistics.ApiUsersCoursesLearnStats(courseId, year, month, day);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Statistics keyed by course id for the current user.
		/// </summary>
		public Dictionary<Int32,JLearnedCourseStats> ApiUsersLearnedCoursesStats(Int32 userId) {
			if(userId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.Learn.Statistics.ApiUsersLearnedCoursesStats(userId);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// A positive courseId selects the per-course overload; zero or below selects the
		/// all-courses overload. For example, courseId 0 with 2024/5/1 gives details for every
		/// course on that day.
		/// </summary>
		public JLearnStatsDetails ApiUsersCoursesLearnStatsByDay(Int32 userId, Int32 courseId, Int32 year, Int32 month, Int32 day) {
			if(userId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return (courseId>0 ? ctrl.Course.LearnedCourses.Learn.Statistics.ApiUsersCoursesLearnStatsByDay(userId, courseId, year, month, day) : ctrl.Course.LearnedCourses.Learn.Statistics.ApiUsersCoursesLearnStatsByDay(userId, year, month, day));
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Dictionary lookup through the proxy. Offline it returns an empty string with 200.
		/// Protocol errors copy the server status without logging; other failures give 500 and are
		/// logged.
		/// </summary>
		public String GetApiUsersDictionarySearch(int userId, String guid, String phrase, String language, String translationLanguage, String searchInTranslations, string type, string innerLang, out Int32 statusCode) {
			if(userId <= 0 || userId != ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			statusCode=200;//by default expected response is String.Empty
			try {
				if(ServiceOnlineChecker.IsOnline) {
					return SyroTroProxy.GetApiUsersDictionarySearch(userId, guid, phrase, language, translationLanguage, searchInTranslations, type, innerLang, ctrl.User.Current.SessionId);
				}
			}
			catch(WebException e) {
				if(e.Status==WebExceptionStatus.ProtocolError) {
					statusCode=(Int32)((HttpWebResponse)e.Response).StatusCode;
				}else {
					statusCode=500;//internal server error
					Txt.logException(e);
				}
			}
			catch(Exception e) //internal server or malformed response
			{
				Txt.logException(e);
				statusCode=500;//internal server error
			}
			return String.Empty;
		}
		/// <summary>
		/// Returns the course's last synchronization date as known to the model, or null.
		/// </summary>
		public JCourseSynchronizeDate GetApiUsersCoursesSynchronizeDate(Int32 userId, Int32 courseId) {
			if(userId<=0||courseId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}

			try {
				return ctrl.Course.LearnedCourses.GetApiUsersCoursesSynchronizeDate(courseId);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// No user-id check here. Offline the method does nothing and reports 200. Parsing the mode
		/// inside the try means an unknown mode string ends as 500.
		/// </summary>
		public void PostApiSynchronize(Int32 userId, Int32 courseId, String syncMode, Boolean @async, out Int32 statusCode) {
			statusCode=200;

			try {
				if(ServiceOnlineChecker.IsOnline) {
					var mode=EnumStringConverter.FromString<Course.Synchronization.SYNC_MODE>(syncMode);
					// Async mode only starts the work and reports 200 at once; the client then
					// polls the synchronize-progress endpoint. Sync mode waits and uses the
					// result's status, or 500 when no result comes back.
					if(async) {
						ctrl.Course.LearnedCourses.SynchronizeAsync(userId, courseId, mode);
						statusCode=200;
					} else {
						var result=ctrl.Course.LearnedCourses.Synchronize(userId, courseId, mode);
						statusCode=result!=null ? (Int32) result.StatusCode : 500;
					}
				}
			} catch(Exception e) {
				Txt.logException(e);
				statusCode=500;
			}
		}
		/// <summary>
		/// Reports content synchronization progress in steps done out of steps total. Null means
		/// invalid ids, no progress object, or an error.
		/// </summary>
		public JCourseSynchronizeProgress GetApiUsersCoursesSynchronizeProgress(Int32 userId, Int32 courseId) {
			if(userId<=0||courseId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}

			try {
				var result=ctrl.Course.LearnedCourses.GetSynchronizationContentProgress(courseId);
				if(result!=null) {
					return new JCourseSynchronizeProgress {
						done=result.StepsDone,
						total=result.StepsTotal,
						status=EnumStringConverter.ToString(result.Status),
						statusCode=result.StatusCode
					};
				}
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Asks whether the course download is available: true gives 200 and false gives 204. An
		/// exception leaves the status at 200.
		/// </summary>
		public void GetApiUsersCoursesDownload(Int32 userId, Int32 courseId, out Int32 statusCode) {
			statusCode=200;
			if(userId<=0||courseId<=0) {
				return;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}

			try {
				var result=ctrl.Course.LearnedCourses.GetApiUsersCoursesDownload(userId, courseId);
				statusCode=result ? 200 : 204;//204: no content
			}
			catch(Exception e) {
				Txt.logException(e);
			}
		}
		/// <summary>
		/// Online state is read once before the try. Offline, nothing is started and 200 is
		/// reported. Async returns 200 at once; sync uses the result's status, or 500 when it is
		/// null.
		/// </summary>
		public void PostApiUsersCoursesDownload(Int32 userId, Int32 courseId, Boolean async, out Int32 statusCode) {
			statusCode=200;
			if(userId<=0||courseId<=0) {
				return;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			var isOnline=ServiceOnlineChecker.IsOnline;
			try {
				if(isOnline) {
					if(async) {
						ctrl.Course.LearnedCourses.PostApiUsersCoursesDownloadAsync(courseId);
						statusCode=200;
					} else { 
						var result=ctrl.Course.LearnedCourses.PostApiUsersCoursesDownload(courseId);
						statusCode=result!=null ? (Int32) result.StatusCode : 500;
					}
				}
			}
			catch(Exception e) //time-out or malformed response
			{
				statusCode=500;
				Txt.logException(e);
			}
		}
		/// <summary>
		/// Download progress is counted in bytes, not steps, but is returned in the same
		/// JCourseSynchronizeProgress shape as content sync.
		/// </summary>
		public JCourseSynchronizeProgress GetApiUsersCoursesDownloadProgress(Int32 userId, Int32 courseId) {
			if(userId<=0 || courseId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}

			try {
				var result=ctrl.Course.LearnedCourses.GetSynchronizationFilesProgress(userId, courseId);
				if(result!=null) {
					return new JCourseSynchronizeProgress {
						done=result.BytesDone,
						total=result.BytesTotal,
						status=EnumStringConverter.ToString(result.Status),
						statusCode=result.StatusCode
					};
				}
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Forwards a patch to the running download, such as a state change handled by the model;
		/// failures are only logged.
		/// </summary>
		public void PatchApiUsersCoursesDownload(Int32 userId, Int32 courseId) {
			if(userId<=0 || courseId<=0) {
				return;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			
			try {
				ctrl.Course.LearnedCourses.PatchApiUsersCoursesDownload(userId, courseId);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
		}

		/// <summary>
		/// The status starts at 404 and stays there for invalid ids, offline use, or when the
		/// process was started with the argument "disabled-storage-downloading". Only a true result
		/// gives 200, and an exception gives 500.
		/// </summary>
		public void PostApiUsersCoursesPrefetch(Int32 userId, Int32 courseId, Boolean async, out Int32 statusCode) {
			statusCode=404;
			if(userId<=0 || courseId<=0) {
				return;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			if(Environment.GetCommandLineArgs().Contains("disabled-storage-downloading")) {
				return;
			}
			var isOnline=ServiceOnlineChecker.IsOnline;
			try {
				if(isOnline) {
					var result=ctrl.Course.LearnedCourses.PostApiUsersCoursesPrefetch(userId, courseId);
					statusCode=result ? 200 : 404;
				}
			}
			catch(Exception e) {
				statusCode=500;
				Txt.logException(e);
			}
		}	
		/// <summary>
		/// Same mapping as download progress, but reading the prefetch progress from the model.
		/// </summary>
		public JCourseSynchronizeProgress GetApiUsersCoursesPrefetchProgress(Int32 userId, Int32 courseId) {
			if(userId<=0 || courseId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}

			try {
				var result=ctrl.Course.LearnedCourses.GetApiUsersCoursesPrefetchProgress(userId, courseId);
				if(result!=null) {
					return new JCourseSynchronizeProgress {
						done=result.BytesDone,
						total=result.BytesTotal,
						status=EnumStringConverter.ToString(result.Status),
						statusCode=result.StatusCode
					};
				}
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Forwards a prefetch patch; like the download patch, errors are logged and not reported.
		/// </summary>
		public void PatchApiUsersCoursesPrefetch(Int32 userId, Int32 courseId) {
			if(userId<=0 || courseId<=0) {
				return;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}

			try {
				ctrl.Course.LearnedCourses.PatchApiUsersCoursesPrefetch(userId, courseId);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
		}

		/// <summary>
		/// Lists due repetitions across all courses of the current user.
		/// </summary>
		public List<JRepetition> GetApiUsersCoursesRepetitions(Int32 userId) {
			if(userId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.Learn.Repetitions.GetApiUsersCoursesRepetitions();
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Count of repetitions for one course.
		/// </summary>
		public JRepetitionsNumber GetApiUsersCoursesRepetitionsNumber(Int32 userId, Int32 courseId) {
			if(userId<=0||courseId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.Learn.Repetitions.GetApiUsersCoursesRepetitionsNumber(courseId);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Repetition pages for one course; sortBy is passed unchanged to the model.
		/// </summary>
		public List<JCoursePage> GetApiUsersCoursesRepetitions(Int32 userId, Int32 courseId, String sortBy) {
			if(userId<=0||courseId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.Learn.Repetitions.GetApiUsersCoursesRepetitions(courseId, sortBy);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Always calls the by-course grouping in the model, whatever groupBy holds.
		/// </summary>
		public List<JCourseRepetitionsNumber> GetApiUsersCoursesRepetitionsNumberBy(Int32 userId, String groupBy) {
			if(userId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.Learn.Repetitions.GetApiUsersCoursesRepetitionsNumberByCourse();
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Calendar days for one month across courses; day-level values are not involved, and year
		/// and month must be positive.
		/// </summary>
		public List<JCalendarDay> GetApiUsersCoursesCalendar(Int32 userId, Int32 year, Int32 month) {
			if(userId<=0||year<=0||month<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.GetApiUsersCoursesCalendar(year, month);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Planned study days for the given month.
		/// </summary>
		public List<JCalendarPlanDay> GetApiUsersLearnedCoursesCalendarPlan(Int32 userId, Int32 year, Int32 month) {
			if(userId<=0||year<=0||month<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.GetApiUsersLearnedCoursesCalendarPlan(year, month);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Per-course calendar overload; courseId is forwarded without a positivity check.
		/// </summary>
		public List<JCalendarDay> GetApiUsersCoursesCalendar(Int32 userId, Int32 courseId, Int32 year, Int32 month) {
			if(userId<=0||year<=0||month<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.GetApiUsersCoursesCalendar(courseId, year, month);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Tags for one calendar day. Only userId, year and month are checked; day and courseId go
		/// to the model as given.
		/// </summary>
		public List<JCalendarTag> GetApiUsersCoursesCalendarTags(Int32 userId, Int32 courseId, Int32 year, Int32 month, Int32 day) {
			if(userId<=0||year<=0||month<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.GetApiUsersCoursesCalendarTags(courseId, year, month, day);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Removes a calendar day; day itself is not range-checked here.
		/// </summary>
		public void DeleteApiUsersLearnedCoursesCalendarDay(Int32 userId, Int32 year, Int32 month, Int32 day) {
			if(userId<=0||year<=0||month<=0) {
				return;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				ctrl.Course.LearnedCourses.DeleteApiUsersLearnedCoursesCalendarDay(year, month, day);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
		}
		/// <summary>
		/// Marks a calendar day; the same checks as deleting one apply.
		/// </summary>
		public void PutApiUsersLearnedCoursesCalendarDay(Int32 userId, Int32 year, Int32 month, Int32 day) {
			if(userId<=0||year<=0||month<=0) {
				return;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				ctrl.Course.LearnedCourses.PutApiUsersLearnedCoursesCalendarDay(year, month, day);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
		}
		/// <summary>
		/// Units of a course, or null on invalid ids or failure.
		/// </summary>
		public List<JCourseUnit> GetApiUsersCoursesUnits(Int32 userId, Int32 courseId) {
			if(userId<=0||courseId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.GetApiUsersCoursesUnits(userId, courseId);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Interactive video data for one unit.
		/// </summary>
		public JInteractiveVideo GetApiUsersCoursesUnitsUnit(Int32 userId, Int32 courseId, Int32 unitId) {
			if(userId<=0||courseId<=0||unitId<=0) {
				return null;
			}
			if(userId!=ctrl.User.Current.UserId) {
				throw new ArgumentException("Incorrect current user Id");
			}
			try {
				return ctrl.Course.LearnedCourses.GetApiUsersCoursesUnitsUnit(userId, courseId, unitId);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// Looks up a movie by course and movie id; there is no user check, unlike the unit
		/// variant.
		/// </summary>
		public JInteractiveVideo GetApiUsersCoursesMoviesMovie(Int32 courseId, Int32 movieId) {
			if(courseId<=0||movieId<=0) {
				return null;
			}
			try {
				return ctrl.Course.LearnedCourses.GetApiUsersCoursesMoviesMovie(courseId, movieId);
			}
			catch(Exception e) {
				Txt.logException(e);
			}
			return null;
		}
		/// <summary>
		/// The file helpers below call course storage directly, with no try and no user check, so
		/// any storage exception reaches the caller, which is presumably the HTTP file server.
		/// </summary>
		public Int64 GetCourseFileLength(Int32 courseId, String fullPath) {
			return ctrl.Course.LearnedCourses.Storage.GetFileLength(courseId, fullPath);
		}
		public List<String> GetCourseFileList(Int32 courseId, String startWith) {
			return ctrl.Course.LearnedCourses.Storage.GetFileList(courseId, startWith);
		}
		public List<String> GetCourseFileList(Int32 courseId, Int32 pageNumber) {
			return ctrl.Course.LearnedCourses.Storage.GetFileList(courseId, pageNumber);
		}
		public List<String> GetCourseFileList(Int32 courseId, Int32 pageNumber, String startWith) {
			return ctrl.Course.LearnedCourses.Storage.GetFileList(courseId, pageNumber, startWith);
		}
		/// <summary>
		/// Copies the course file into dest, starting at offset, which lets the caller serve
		/// partial content; the boolean comes from storage.
		/// </summary>
		public Boolean CopyCourseFile(Int32 courseId, String fullPath, Int64 offset, System.IO.Stream dest) {
			return ctrl.Course.LearnedCourses.Storage.CopyFile(courseId, fullPath, offset, dest);
		}
		/// <summary>
		/// Resource-file helpers use the controller's ResourceFiles instead of course storage, and
		/// also let exceptions propagate.
		/// </summary>
		public Int64 GetResourceFileLength(String fullPath) {
			return ctrl.ResourceFiles.GetResourceFileLength(fullPath);
		}
		public void CopyResourceFile(String fullPath, Int64 offset, System.IO.Stream dest) {
			ctrl.ResourceFiles.CopyResourceFile(fullPath, offset, dest);
		}
		/// <summary>
		/// Dispose does nothing here; the controller reference is not released or disposed.
		/// </summary>
		public void Dispose() {}
	}
}
