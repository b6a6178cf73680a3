using System;
using System.IO;

namespace DORDANOR.Controllers
{
	/// <summary>
	/// Files shipped with the program in its "resources" folder: the web page and the stemmer lists.
	/// A missing file, or a path that leaves the folder, throws FileNotFoundException.
	/// </summary>
	public class ResourceFilesController : Controller
	{
		private readonly string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resources"));

		public ResourceFilesController(MainController ctrl) : base(ctrl)
		{
		}

		public long GetResourceFileLength(string path)
		{
			return new FileInfo(getFilePath(path)).Length;
		}

		/// <summary>
		/// Copies the file from offset to its end into dest.
		/// </summary>
		public void CopyResourceFile(string path, long offset, Stream dest)
		{
			using (FileStream fs = File.OpenRead(getFilePath(path)))
			{
				fs.Position = offset;
				fs.CopyTo(dest);
			}
		}

		private string getFilePath(string path)
		{
			string full = Path.GetFullPath(Path.Combine(root, path.TrimStart('/', '\\')));
			if (!full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(full))
			{
				throw new FileNotFoundException(path);
			}
			return full;
		}
	}
}
