using System;
using Microsoft.Win32;

namespace DORDANOR.Utils.Windows {
    public static class WinAPI {
        /// <summary>
        /// The product name of the running Windows, from the registry; null on other
        /// systems or when the registry does not give it.
        /// </summary>
        public static string GetWindowsVersionName() {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return null;
            return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", null) as string;
        }
    }
}
