using System;
using System.IO;
using System.Windows.Forms;

using DORDANOR.Controllers;
using DORDANOR.Controllers.RequestProcessor;
using DORDANOR.Global;
using DORDANOR.Model;
using DORDANOR.Model.Databases.SQLiteProvider;
using DORDANOR.View.Gui.Forms;

namespace DORDANOR
{
	/// <summary>
	/// Start of the client: database, zone, controllers, window and the local HTTP server
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			Directory.CreateDirectory(GlobalSettings.UserProfilePath);
			SQLiteDbSchema.Init(Path.Combine(GlobalSettings.UserProfilePath, "UserData.dat"), null);
			URLZoneConfiguration.Init();

			using (var ctrl = new MainController())
			{
				var window = new MainForm(ctrl);
				ctrl.View = window;
				HttpServer.Start(new SyroTroRequestProcessor(new SyroTroController(ctrl)));
				// the address of the local server (read by the tests)
				Console.WriteLine(HttpServer.ADRESS);
				try
				{
					Application.Run(window);
				}
				finally
				{
					HttpServer.Stop();
				}
			}
		}
	}
}
