using System;
using System.IO;
using System.Text;
using Xunit;

namespace DORDANOR.Tests
{
	/// <summary>
	/// The platform pass-throughs (accesses, codes, branding, notifications, agreements, mails, dictionary), the
	/// platform's learn stats and the update check, through the running program and the platform stand-in.
	/// </summary>
	public class PlatformPassThroughTests
	{
		/// <summary>
		/// Tests add more query parameters to this route with "&amp;".
		/// </summary>
		private const string ACCESSES = "api/users/{u}/accesses?platform=desktop";

		private static void offline(RunningProgram program)
		{
			program.Offline();
			Assert.Contains("false", program.Get("api/platform-status"));
		}

		[Fact]
		public void PurchaseDataIsWhatTheTestSetAndIsServedFromTheEncryptedCacheOffline()
		{
			using (var program = new RunningProgram())
			{
				// Nothing cached yet; the platform answers that the user has paid for nothing.
				program.Call("GET", ACCESSES, out int status);
				// Without refresh and with nothing cached, the route answers 404.
				Assert.Equal(404, status);
				Assert.Equal("[]", program.Get(ACCESSES + "&refresh=true"));
				const string bought = "{\"guid\":\"" + RunningProgram.CourseGuid + "\",\"access\":\"full\"}";
				program.CallPlatform("POST", "/_test/accesses", bought);
				// Without refresh the client serves the list it already holds, so the newly set
				// access is not seen yet.
				Assert.Equal("[]", program.Get(ACCESSES));
				Assert.Equal("[" + bought + "]", program.Get(ACCESSES + "&refresh=true&restore=false"));
				string stored = (string)program.Row("SELECT CoursesAccessData FROM OnlineServiceData WHERE UserId = " + program.UserId)[0];
				// The stored column is base64 whose decoded bytes must not contain the plain text
				// "access".
				Assert.DoesNotContain("access", Encoding.UTF8.GetString(Convert.FromBase64String(stored)));
				// An unknown user id gives 500 with an empty body.
				Assert.Equal("", program.Call("GET", ACCESSES.Replace("{u}", "999"), out status));
				Assert.Equal(500, status);

				// A code the platform refuses, then one the test set: read, redeemed once, then among the accesses.
				program.Call("GET", "api/users/{u}/codes?code=NO-SUCH-CODE", out status);
				// An unknown code reads as 204 and fails to redeem with 404.
				Assert.Equal(204, status);
				program.Call("POST", "api/v2/users/{u}/codes?code=NO-SUCH-CODE", out status, "{}");
				Assert.Equal(404, status);
				const string gift = "{\"guid\":\"gift-course\",\"access\":\"full\"}";
				program.CallPlatform("POST", "/_test/codes?code=GIFT-2024", gift);
				Assert.Equal(gift, program.Get("api/users/{u}/codes?code=GIFT-2024"));
				program.Call("POST", "api/v2/users/{u}/codes?code=GIFT-2024", out status, "{}");
				Assert.Equal(200, status);
				program.Call("POST", "api/v2/users/{u}/codes?code=GIFT-2024", out status, "{}");
				// Redeeming the same code a second time gives 409.
				Assert.Equal(409, status);
				// The refreshed list holds the bought course first and then the redeemed gift.
				Assert.Equal("[" + bought + "," + gift + "]", program.Get(ACCESSES + "&refresh=true"));

				offline(program);
				// Offline a refresh cannot reach the platform, and the client still answers with
				// both accesses; reading a code gives 204.
				Assert.Equal("[" + bought + "," + gift + "]", program.Get(ACCESSES + "&refresh=true"));
				program.Call("GET", "api/users/{u}/codes?code=GIFT-2024", out status);
				Assert.Equal(204, status);
			}
		}

		[Fact]
		public void BrandingNotificationsAgreementsMailsAndDictionaryPassThrough()
		{
			using (var program = new RunningProgram())
			{
				program.Call("GET", "api/users/{u}/branding", out int status);
				// With no branding set, the route answers 204; once set, it is returned unchanged.
				Assert.Equal(204, status);
				const string branding = "{\"brandName\":\"Night School\",\"logo\":\"night.png\",\"colors\":{\"main\":\"#102030\"}}";
				program.CallPlatform("POST", "/_test/branding", branding);
				Assert.Equal(branding, program.Get("api/users/{u}/branding"));

				// Notifications are stored locally; a disable is kept locally and sent to the platform.
				program.CallPlatform("POST", "/_test/notifications", "{\"id\":5,\"type\":\"info\",\"platform\":\"PC\",\"validFrom\":\"2024-05-01T10:00:00+02:00\",\"validTo\":\"2030-01-01T00:00:00+00:00\",\"content\":[{\"language\":\"en\",\"title\":\"Hello\",\"shortMessage\":\"s\",\"message\":\"m\"}]}");
				program.CallPlatform("POST", "/_test/notifications", "{\"id\":6,\"type\":\"promo\",\"platform\":\"PC\",\"validFrom\":\"2024-05-01T10:00:00+00:00\",\"validTo\":\"2030-01-01T00:00:00+00:00\",\"content\":[]}");
				string list = program.Get("api/users/{u}/notifications");
				Assert.Contains("\"id\":5", list);
				Assert.Contains("\"title\":\"Hello\"", list);
				Assert.Contains("\"id\":6", list);
				// Row returns the raw SQLite value, so the count is compared as a long.
				Assert.Equal(2L, program.Row("SELECT COUNT(*) FROM OnlineNotifications WHERE Disabled = 0")[0]);
				program.Call("DELETE", "api/users/{u}/notifications/5/disable", out status);
				Assert.Equal(200, status);
				// Disabling sets Disabled and marks the row Synchronized once the platform has
				// been told.
				Assert.Equal(new object[] { 5L, true }, program.Row("SELECT Id, Synchronized FROM OnlineNotifications WHERE Disabled = 1"));
				Assert.Contains("\"disabled\":true,\"id\":5", program.CallPlatform("GET", "/api/users/" + program.UserId + "/notifications?platform=PC&allowDisabled=true"));

				// Agreements go to the CPZ service; without a language nothing is asked.
				string agreements = "apicpz/agreements?userId={u}&platform=desktop&language=en";
				Assert.Equal("[]", program.Get(agreements));
				program.Call("POST", "apicpz/agreements?platform=desktop&userLang=en", out status, "{\"terms\":true}");
				Assert.Equal(200, status);
				program.Call("POST", "apicpz/agreements?platform=desktop&userLang=en", out status, "{\"privacy\":true}");
				// Agreements come back in the order they were posted.
				Assert.Equal("[{\"terms\":true},{\"privacy\":true}]", program.Get(agreements));
				program.Call("GET", "apicpz/agreements?userId={u}&platform=desktop", out status);
				Assert.Equal(404, status);

				// Mails reach the platform; an empty one is not sent.
				program.Call("POST", "api/users/{u}/mails?type=feedback", out status, "{\"message\":\"Nice course\"}");
				Assert.Equal(200, status);
				program.Call("POST", "api/users/{u}/mails?type=partnerFeedback&brandName=Night School", out status, "{\"message\":\"Thanks\"}");
				Assert.Equal(200, status);
				// A whitespace-only body is accepted with 200 but not forwarded.
				program.Call("POST", "api/users/{u}/mails?type=feedback", out status, " ");
				Assert.Equal(200, status);
				string mails = program.CallPlatform("GET", "/_test/mails");
				// The message body is forwarded as a JSON string, and brandName is empty when the
				// query gives none.
				Assert.Contains("\"body\":\"{\\\"message\\\":\\\"Nice course\\\"}\",\"brandName\":\"\",\"type\":\"feedback\"", mails);
				Assert.Contains("\"brandName\":\"Night School\",\"type\":\"partnerFeedback\"", mails);
				// Splitting on "body" gives one more piece than there are occurrences, so 2 here
				// means exactly two mails arrived.
				Assert.Equal(2, mails.Split(new[] { "\"body\"" }, StringSplitOptions.None).Length - 1);

				// The dictionary searches the platform's course pages.
				string found = program.Get("api/users/{u}/dictionary/search?phrase=hello&language=en&translationLanguage=es&searchInTranslations=true&type=all&innerLang=en&guid=");
				Assert.Contains("\"answer\":\"hello\"", found);
				Assert.Contains("\"pageNumber\":2", found);

				// Offline, branding and notifications come from what was stored.
				offline(program);
				Assert.Equal(branding, program.Get("api/users/{u}/branding"));
				Assert.Contains("\"disabled\":true,\"id\":5", program.Get("api/users/{u}/notifications"));
			}
		}

		[Fact]
		public void PlatformLearnStatsPassThroughForTheAskedDays()
		{
			using (var program = new RunningProgram())
			{
				// Repetitions another device of the user uploaded, on two days.
				string history = "<repetition-history page-number=\"{0}\" repetition-date=\"{1}\" time-to-check=\"3\" time-to-grade=\"2\" first-learn=\"{2}\"/>";
				// Uploads three repetitions as a "phone" device: page 2 learned and page 3
				// repeated on the first day, and page 2 repeated on the next day.
				program.CallPlatform("PUT", "/api/users/" + program.UserId + "/courses/" + RunningProgram.CourseGuid + "/synchronizables?platform=desktop&device=phone",
					"<synchronization><course course-id=\"" + RunningProgram.CourseGuid + "\">" + string.Format(history, 2, "2024-05-02T09:00:00", "true")
					+ string.Format(history, 3, "2024-05-02T10:00:00", "false") + string.Format(history, 2, "2024-05-03T09:00:00", "false") + "</course></synchronization>");

				string all = program.Get("api/v2/users/{u}/learnStats");
				// The first-learn entry counts as one learned page, with a time of 3 + 2 = 5; page
				// 3 counts as one repetition.
				Assert.Contains("\"date\":\"2024-05-02\",\"learnPagesCounter\":1,\"learnPagesTime\":5,\"repetitionPagesCounter\":1", all);
				Assert.Contains("\"date\":\"2024-05-03\"", all);
				string day = program.Get("api/v2/users/{u}/learnStats?dateFrom=2024-05-03&dateTo=2024-05-03");
				// The second day has only the repetition, and the dateFrom and dateTo range keeps
				// the first day out.
				Assert.Contains("\"date\":\"2024-05-03\",\"learnPagesCounter\":0,\"learnPagesTime\":0,\"repetitionPagesCounter\":1", day);
				Assert.DoesNotContain("2024-05-02", day);
				// dateTo alone cuts off the later day.
				Assert.DoesNotContain("2024-05-03", program.Get("api/v2/users/{u}/learnStats?dateTo=2024-05-02"));

				// Offline the call fails and the page gets 404.
				offline(program);
				program.Call("GET", "api/v2/users/{u}/learnStats?dateFrom=2024-05-03&dateTo=2024-05-03", out int status);
				Assert.Equal(404, status);
			}
		}

		[Fact]
		public void UpdateIsDownloadedOnlyWhenThePlatformOffersANewerVersion()
		{
			using (var program = new RunningProgram())
			{
				// When the platform offers no update, progress completes with 0 done out of 0.
				Assert.Equal("{\"done\":0,\"status\":\"completed\",\"total\":0}", program.Completed("api/update/progress"));
			}
			using (var program = new RunningProgram())
			{
				// 6000 ASCII characters make 6000 bytes, which the progress reports as both done
				// and total.
				string installer = new string('x', 6000);
				// Mono sets TMPDIR to Config, so the client's temp folder, where the download is
				// checked, is program.Config.
				program.CallPlatform("POST", "/_test/update?version=9.9.9", installer);
				Assert.Equal("{\"done\":6000,\"status\":\"completed\",\"total\":6000}", program.Completed("api/update/progress"));
				// Mono does not start an installer without exec rights, so the client keeps the download in its temp folder.
				Assert.Equal(installer, File.ReadAllText(Path.Combine(program.Config, "syrotro_com_application_update.dordanor")));
			}
		}
	}
}
