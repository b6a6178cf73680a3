/*
 * Holds a server date and a collection of per-course synchronization entries. ServerDate starts at
 * DateTime.MinValue until it is set. CourseInfos is created once in the constructor and has no
 * setter, so callers fill that collection rather than replace it.
 */
using System;

namespace DORDANOR.Controllers.Course.Synchronization {

    [System.Diagnostics.DebuggerDisplay("ServerDate = {ServerDate}, CourseInfos.Count = {CourseInfos.Count}")]
    public class SynchronizationInfo {
        DateTime serverDate;
        SynchronizationCourseInfoCollection courseInfos;

        public DateTime ServerDate {
            get { return serverDate; }
            set { serverDate = value; }
        }

        public SynchronizationCourseInfoCollection CourseInfos {
            get { return courseInfos; }
        }

        public SynchronizationInfo() {
            this.serverDate = DateTime.MinValue;
            this.courseInfos = new SynchronizationCourseInfoCollection();
        }
    }
}
