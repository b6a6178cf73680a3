/*
 * Starts the client, checks that it serves its page and API with the signed-in session, and checks
 * that api/exit ends its process.
 */
using Xunit;

namespace DORDANOR.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartSignsInAndServesPageAndApi()
		{
			using (var program = new RunningProgram())
			{
				// Major * 1000 + Minor = 1005 means major 1, minor 5.
				Assert.Equal(1005, System.Convert.ToInt32(program.Row("SELECT Major * 1000 + Minor FROM Version")[0]));
				Assert.Contains("<html", program.Get("index-desktop.html"));
				Assert.Contains("<html", program.Get(""));
				// The environment JSON escapes slashes, so the address is matched as \/.
				Assert.Contains(program.PlatformAddress.Replace("/", "\\/"), program.Get("api/environment"));
				Assert.Contains("true", program.Get("api/platform-status"));
				Assert.Contains("\"userId\":" + program.UserId, program.Get("api/v2/sessions"));
				// An unknown session cookie makes the sessions route answer 404.
				program.SessionId = "unknown";
				program.Call("GET", "api/v2/sessions", out int status);
				Assert.Equal(404, status);
			}
		}

		[Fact]
		public void ExitEndsTheProgram()
		{
			using (var program = new RunningProgram())
			{
				program.Call("POST", "api/exit", out int status);
				Assert.Equal(200, status);
				Assert.True(program.Client.WaitForExit(30000));
			}
		}
	}
}
