/*
 * Defines the status values of a learned course and of its storage download, and the interface
 * that groups a learned course's sub-controllers for units, pages, calendar and synchronization.
 */
using DORDANOR.Utils.Tools;
using DORDANOR.Utils.Converters;
using DORDANOR.Utils.Security;

using DORDANOR.Model.Databases;

using DORDANOR.Utils.Network;

using DORDANOR.View;
using DORDANOR.Controllers.Course.Synchronization;

namespace DORDANOR.Controllers.Course {
    /// <summary>
    /// The short underlying type matches RepetitionsController, which binds ACTIVE as Int16 when
    /// filtering LearnedCourses.Status.
    /// </summary>
    public enum COURSE_STATUS : short {
        UNDEFINED     = 0x000,
        ACTIVE        = 0x001,
        INACTIVE      = 0x002,
        UNSUBSCRIBED  = 0x003,
        PREFETCHED    = 0x004
    }

    public enum STORAGE_DOWNLOAD_STATUS : short {
        UNDEFINED     = 0x000,
        DOWNLOADING   = 0x001,
        VALIDATING    = 0x002,
        COMPLETED     = 0x003,
        STOPPED       = 0x004,
        OVERSIZED     = 0x005,
        ERROR         = 0x006
    }

    /// <summary>
    /// The properties return the concrete controller classes rather than their interfaces.
    /// </summary>
    public interface ILearnedCourseController {

        // props

        CourseUnitsController        Units           { get; }
        CoursePagesController        Pages           { get; }
        CourseCalendarController     Calendar        { get; }
        CourseSynchronizationController  Synchronization { get; }
        
    }
}
