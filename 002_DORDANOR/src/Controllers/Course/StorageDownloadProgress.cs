/*
 * Holds one download's progress, which the task thread writes and other threads poll. Byte counts
 * and status are each read and written under a single lock, so a 64-bit count is never seen
 * half-written. A compound update such as "BytesDone += n" is a separate get and set. StatusCode
 * is a plain field outside the lock.
 */
using System.Net;
namespace DORDANOR.Controllers.Course
{
    public class StorageDownloadProgress
    {
        private readonly object locker = new object();
        private long bytesDone;
        private long bytesTotal;
        private STORAGE_DOWNLOAD_STATUS status;
        /// <summary>
        /// Not guarded by the lock, unlike the three properties.
        /// </summary>
        public HttpStatusCode StatusCode;
        public long BytesDone
        {
            get
            {
                lock (locker)
                {
                    return bytesDone;
                }
            }
            set
            {
                lock (locker)
                {
                    bytesDone = value;
                }
            }
        }
        public long BytesTotal
        {
            get
            {
                lock (locker)
                {
                    return bytesTotal;
                }
            }
            set
            {
                lock (locker)
                {
                    bytesTotal = value;
                }
            }
        }
        public STORAGE_DOWNLOAD_STATUS Status
        {
            get
            {
                lock (locker)
                {
                    return status;
                }
            }
            set
            {
                lock (locker)
                {
                    status = value;
                }
            }
        }
        public StorageDownloadProgress()
        {
            this.bytesDone = 0;
            this.bytesTotal = 0;
            // A new progress object reports UNDEFINED with code OK and zero bytes; GetProgress
            // also returns this for unknown courses.
            this.status = STORAGE_DOWNLOAD_STATUS.UNDEFINED;
            this.StatusCode = HttpStatusCode.OK;
        }
    }
}
