using System;
using System.IO;
using System.Reflection;

namespace DORDANOR.Global
{
    public static class GlobalSettings
    {
        /// <summary>
        /// The user agent of the embedded browser; the local server answers no other.
        /// </summary>
        public static readonly string USER_AGENT = "DORDANOR-Desktop/1.0 (embedded browser)";

        public static readonly string APPLICATION_VERSION = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// No key is shipped, so OpenSSL cannot sign with it.
        /// </summary>
        public static readonly string PRIVATE_KEY = string.Empty;

        /// <summary>
        /// The profile folder; the uninstaller removes this same folder.
        /// </summary>
        public static readonly string UserProfilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"SyroTro World\SyroTro.com");

        /// <summary>
        /// Default folder of the course archives, one subfolder per course guid.
        /// </summary>
        public static readonly string UserCoursesPath = Path.Combine(UserProfilePath, "Courses");
    }
}
