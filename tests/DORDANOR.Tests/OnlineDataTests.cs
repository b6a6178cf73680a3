using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using DORDANOR.Controllers;
using DORDANOR.Global;
using DORDANOR.Model.Databases.Entities;
using DORDANOR.Model.Databases.SQLiteProvider;
using Xunit;

namespace DORDANOR.Tests
{
	public class OnlineDataTests : IDisposable
	{
		private const string ACCESSES = "{\"courses\":[{\"guid\":\"course-guid-42\",\"access\":\"full\"}]}";
		private const string NOTIFICATIONS = "[{\"id\":5,\"disabled\":false,\"validFrom\":\"2024-05-01T10:00:00+02:00\",\"validTo\":\"2030-01-01T00:00:00+00:00\",\"type\":\"info\",\"platform\":\"PC\",\"content\":[{\"language\":\"en\",\"title\":\"Hello\",\"shortMessage\":\"s\",\"message\":\"m\"}]},"
			+ "{\"id\":6,\"disabled\":false,\"validFrom\":\"2024-05-01T10:00:00+00:00\",\"validTo\":\"2030-01-01T00:00:00+00:00\",\"type\":\"promo\",\"platform\":\"PC\",\"content\":[]}]";

		// The platform address: a free port on this machine, set before the client first reads it (at load of
		// this assembly), so nothing answers unless a test listens on it.
		[ModuleInitializer]
		internal static void pointPlatformHere()
		{
			if (Environment.GetEnvironmentVariable("DORDANOR_PLATFORM_URL") == null)
			{
				var l = new TcpListener(IPAddress.Loopback, 0);
				l.Start();
				Environment.SetEnvironmentVariable("DORDANOR_PLATFORM_URL", "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port);
				l.Stop();
			}
		}

		// The platform: answers its status and the user's accesses, branding and notifications, and records requests.
		private sealed class Platform : IDisposable
		{
			private readonly HttpListener listener = new HttpListener();
			public readonly List<string> Requests = new List<string>();

			public Platform()
			{
				listener.Prefixes.Add(URLZoneConfiguration.PLATFORM_URL + "/");
				listener.Start();
				listener.BeginGetContext(serve, null);
			}

			private void serve(IAsyncResult ar)
			{
				HttpListenerContext c;
				try
				{
					c = listener.EndGetContext(ar);
					listener.BeginGetContext(serve, null);
				}
				catch (Exception)
				{
					return;
				}
				lock (Requests)
					Requests.Add(c.Request.HttpMethod + " " + c.Request.Url.AbsolutePath);
				string path = c.Request.Url.AbsolutePath;
				string body = path.EndsWith("/accesses") ? ACCESSES : path.EndsWith("/branding") ? "{\"logo\":\"x.png\"}" : path.EndsWith("/notifications") ? NOTIFICATIONS : "";
				byte[] bytes = Encoding.UTF8.GetBytes(body);
				c.Response.ContentLength64 = bytes.Length;
				c.Response.OutputStream.Write(bytes, 0, bytes.Length);
				c.Response.Close();
			}

			public void Dispose()
			{
				listener.Close();
			}
		}

		// A fresh database, the WORLD zone on this machine, and user 7 signed in the way the page does it.
		private static string init()
		{
			string path = Path.Combine(TestDatabase.NewFolder(), "UserData.dat");
			SQLiteDbSchema.Init(path, null);
			Assert.StartsWith("http://127.0.0.1:", URLZoneConfiguration.PLATFORM_URL);
			URLZoneConfiguration.SetZone(URL_ZONE.WORLD);
			Assert.True(new EntityUserSession { Id = "sess-7", UserId = 7, UserName = "ann" }.Insert());
			return path;
		}

		private static SyroTroController signIn(MainController ctrl)
		{
			var syro = new SyroTroController(ctrl);
			Assert.Equal(7, syro.GetApiSessions("sess-7").userId);
			Assert.Equal(7, ctrl.User.Current.UserId);
			return syro;
		}

		// Later tests find no zone set, as in a new profile.
		public void Dispose()
		{
			URLZoneConfiguration.SetZone(URL_ZONE.UNDEFINED);
		}

		[Fact]
		public void AccessesAreStoredEncryptedAndServedOffline()
		{
			string db = init();
			using (new Platform())
			using (var ctrl = new MainController())
			{
				Assert.Equal(ACCESSES, signIn(ctrl).GetApiUsersAccesses(7, true, out int status));
				Assert.Equal(200, status);
			}

			string stored;
			using (var c = new SQLiteConnection("Data Source=" + db))
			{
				c.Open();
				stored = (string)new SQLiteCommand("SELECT CoursesAccessData FROM OnlineServiceData WHERE UserId = 7", c).ExecuteScalar();
			}
			Assert.NotEqual("", stored);
			Assert.DoesNotContain("course-guid", stored);
			Assert.DoesNotContain("course-guid", Encoding.UTF8.GetString(Convert.FromBase64String(stored)));

			// After a restart with the platform gone, the cache is decrypted and served.
			Assert.False(ServiceOnlineChecker.IsOnline);
			using (var ctrl = new MainController())
			{
				Assert.Equal(ACCESSES, signIn(ctrl).GetApiUsersAccesses(7, true, out int status));
				Assert.Equal(200, status);
			}
		}

		[Fact]
		public void BrandingAndNotificationsAreServedFromCacheOfflineAndADisableIsSentLater()
		{
			init();
			using (new Platform())
			using (var ctrl = new MainController())
			{
				var syro = signIn(ctrl);
				Assert.NotNull(syro.GetApiUsersBranding(7));
				Assert.Equal(new[] { 5, 6 }, syro.GetApiUsersNotifications(7).Select(n => n.id));
			}

			Assert.False(ServiceOnlineChecker.IsOnline);
			using (var ctrl = new MainController())
			{
				var syro = signIn(ctrl);
				syro.DeleteApiUsersNotificationsDisable(7, 5);
				Assert.NotNull(syro.GetApiUsersBranding(7));
				var list = syro.GetApiUsersNotifications(7);
				Assert.Equal(new[] { 5, 6 }, list.Select(n => n.id));
				Assert.Equal(new[] { true, false }, list.Select(n => n.disabled));
				Assert.Equal("Hello", list[0].content.Single().title);
				Assert.Equal(DateTimeOffset.Parse("2024-05-01T10:00:00+02:00"), DateTimeOffset.Parse(list[0].validFrom));
			}

			// Back online, the next refresh tells the platform about the disable made offline.
			using (var platform = new Platform())
			using (var ctrl = new MainController())
			{
				var list = signIn(ctrl).GetApiUsersNotifications(7);
				Assert.Contains("DELETE /api/users/7/notifications/5", platform.Requests);
				Assert.True(list[0].disabled);
			}
		}
	}
}

namespace System.Runtime.CompilerServices
{
	// Lets the compiler emit a module initializer on .NET Framework.
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	internal sealed class ModuleInitializerAttribute : Attribute
	{
	}
}
