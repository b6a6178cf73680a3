/*
 * Carries one synchronization's byte counts and status between the delegate that updates them and
 * the callers that poll them. Each property is read or written under one lock, but two properties
 * read one after the other may come from different updates.
 */
namespace DORDANOR.Controllers.Course.Synchronization
{
	using System.Net;

	public class SynchronizationFilesProgress
	{
		private readonly object locker = new object();
		private long bytesDone;
		private long bytesTotal;
		private SYNC_FILE_STATUS status;

		public long BytesDone
		{
			get { lock (locker) return bytesDone; }
			set { lock (locker) bytesDone = value; }
		}

		public long BytesTotal
		{
			get { lock (locker) return bytesTotal; }
			set { lock (locker) bytesTotal = value; }
		}

		public SYNC_FILE_STATUS Status
		{
			get { lock (locker) return status; }
			set { lock (locker) status = value; }
		}

		/// <summary>
		/// Unlike the properties, this field is read and written without the lock.
		/// </summary>
		public HttpStatusCode StatusCode;

		public SynchronizationFilesProgress()
		{
			bytesDone = 0;
			bytesTotal = 0;
			status = SYNC_FILE_STATUS.UNDEFINED;
			StatusCode = HttpStatusCode.OK;
		}
	}
}
