using System.IO;

namespace DORDANOR.Utils.Files {
    public static class DiskHelper {
        /// <summary>
        /// Free bytes available to the user on the drive with that root.
        /// </summary>
        public static long GetFreeDiskSpace(string driveRoot) {
            return new DriveInfo(driveRoot).AvailableFreeSpace;
        }
    }
}
