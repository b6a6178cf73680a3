/*
 * Holds the live state of one course content synchronization, written by the worker thread and
 * read by callers polling it. Each field is read and written under one per-instance lock. That
 * makes each single read or write atomic, but two separate reads, such as StepsDone and Status,
 * may come from different moments.
 */
using System.Net;
using DORDANOR.data;


namespace DORDANOR.Controllers.Course.Synchronization
{
    public class SynchronizationProgress
    {
        /// <summary>
        /// One lock guards every field, so a reader never sees a torn long value on 32-bit
        /// runtimes.
        /// </summary>
        private readonly object locker = new object();

        #region Fields

        int courseId;
        bool newItemsReceived;
        bool newItemsSent;
        bool learnProgressReset;
        long stepsDone;
        long stepsTotal;
        SYNCHRONIZATION_STATUS status;
        HttpStatusCode statusCode;

        #endregion

        #region Props

        /// <summary>
        /// Fixed at construction; there is no setter.
        /// </summary>
        public int CourseId
        {
            get { lock (locker) return courseId; }
        }

        public bool NewItemsReceived
        {
            get { lock (locker) return newItemsReceived; }
            set { lock (locker) newItemsReceived = value; }
        }

        public bool NewItemsSent
        {
            get { lock (locker) return newItemsSent; }
            set { lock (locker) newItemsSent = value; }
        }

        public bool LearnProgressReset
        {
            get { lock (locker) return learnProgressReset; }
            set { lock (locker) learnProgressReset = value; }
        }

        /// <summary>
        /// Counts completed steps out of StepsTotal; the content worker counts from 0 to 10.
        /// </summary>
        public long StepsDone
        {
            get { lock (locker) return stepsDone; }
            set { lock (locker) stepsDone = value; }
        }

        public long StepsTotal
        {
            get { lock (locker) return stepsTotal; }
            set { lock (locker) stepsTotal = value; }
        }

        public SYNCHRONIZATION_STATUS Status
        {
            get { lock (locker) return status; }
            set { lock (locker) status = value; }
        }

        /// <summary>
        /// Carries the HTTP-style outcome code. OK is the default and does not mean the run has
        /// finished.
        /// </summary>
        public HttpStatusCode StatusCode
        {
            get { lock (locker) return statusCode; }
            set { lock (locker) statusCode = value; }
        }

        #endregion

        #region Init

        /// <summary>
        /// Starts as UNDEFINED with 0 of 0 steps until a worker resets it.
        /// </summary>
        public SynchronizationProgress(int courseId) 
        {
            this.courseId = courseId;
            this.newItemsReceived = false;
            this.newItemsSent = false;
            this.learnProgressReset = false;
            this.stepsDone = 0;
            this.stepsTotal = 0;
            this.status = SYNCHRONIZATION_STATUS.UNDEFINED;
            this.statusCode = HttpStatusCode.OK;
        }

        #endregion
    }
}
