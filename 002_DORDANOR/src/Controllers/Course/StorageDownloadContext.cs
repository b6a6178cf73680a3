/*
 * Bundles the state shared by one archive download run: the parsed archive description, the
 * course, the progress that pollers read, and the cancellation source. The constructor creates all
 * four. IsValid checks that none of them was later set to null.
 */
using System;
using System.Threading;
namespace DORDANOR.Controllers.Course
{
    public class StorageDownloadContext
    {
        public XmlTagArchive XmlTagArchive { get; set; }
        public LearnedCourse LearnedCourse { get; set; }
        public StorageDownloadProgress Progress { get; set; }
        public CancellationTokenSource Cancel { get; set; }
        public StorageDownloadContext()
        {
            this.XmlTagArchive = new XmlTagArchive();
            this.LearnedCourse = new LearnedCourse();
            this.Progress = new StorageDownloadProgress();
            this.Cancel = new CancellationTokenSource();
        }

        /// <summary>
        /// StorageDownloadTaskManager.Start ignores a context for which this returns false.
        /// </summary>
        public bool IsValid()
        {
            return XmlTagArchive != null && LearnedCourse != null && Progress != null && Cancel != null;
        }
    }
}
