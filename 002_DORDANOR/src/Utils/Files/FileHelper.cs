using System;
using System.IO;

namespace DORDANOR.Utils.Files {
    public static class FileHelper {
        /// <summary>
        /// A new path in the temporary folder; no file is created there, the caller makes and
        /// deletes it.
        /// </summary>
        public static string GetTempFilePath() {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tmp");
        }
    }
}
