/*
 * Defines file synchronization states; QUOTA_LIMIT pushes ERROR to 6, while SYNCHRONIZATION_STATUS
 * uses 4 for ERROR, so values cannot be cast between the two enums.
 */
using DORDANOR.Utils.Security;
using System.Net.Http;
using DORDANOR.Model.Databases;
using DORDANOR.Utils.Converters;

namespace DORDANOR.Controllers.Course.Synchronization {
    public enum SYNC_FILE_STATUS : short {
        UNDEFINED   = 0x000,
        DOWNLOADING = 0x001,
        COMPLETED   = 0x002,
        STOPPED     = 0x003,
        OVERSIZED   = 0x004,
        QUOTA_LIMIT = 0x005,
        ERROR       = 0x006
    }

}
