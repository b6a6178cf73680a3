/*
 * Defines the overall synchronization states and the three synchronization modes, NORMAL, PUSH and
 * FULL, that ICourseSynchronizationController takes.
 */
using DORDANOR.Utils.Converters;
using DORDANOR.Utils.Security;
using System.Net.Http;

namespace DORDANOR.Controllers.Course.Synchronization {
    public enum SYNCHRONIZATION_STATUS : short {
        UNDEFINED   = 0x000,
        DOWNLOADING = 0x001,
        COMPLETED   = 0x002,
        STOPPED     = 0x003,
        ERROR       = 0x004
    }

    public enum SYNC_MODE : short {
        NORMAL       = 0x000,
        PUSH         = 0x001,
        FULL         = 0x002
    }

}
