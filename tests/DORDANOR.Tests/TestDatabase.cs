using System;
using System.IO;
using Xunit;

// The client keeps one database path for the whole process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DORDANOR.Tests
{
	internal static class TestDatabase
	{
		public static string NewFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "dordanor-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}
	}
}
