/*
 * Wraps one course's download run in a Task that is created unstarted and launched by Start. Stop
 * signals the context's cancellation source and waits for the run to end. Equality and hash code
 * use the course id, so the manager's list operations treat two tasks for the same course as the
 * same entry.
 */
using System;
using System.Threading.Tasks;
namespace DORDANOR.Controllers.Course
{
    internal class StorageDownloadTask : IEquatable<StorageDownloadTask>, IDisposable
    {
            private Task task;
        private StorageDownloadContext ctx;
        public StorageDownloadContext Ctx
        {
            get
            {
                return ctx;
            }
        }
        /// <summary>
        /// A finished task counts as not running, so Stop and Wait return at once for it.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return (task.Status == TaskStatus.Running || task.Status == TaskStatus.WaitingToRun);
            }
        }
        public StorageDownloadTask(StorageDownloadContext ctx, System.Action<StorageDownloadContext> method)
        {
            this.ctx = ctx;
            task = new Task(() => { method(this.ctx); });
        }
        public void Start()
        {
            // Set before the task starts so a poll made right after Start already sees
            // DOWNLOADING.
            ctx.Progress.Status = STORAGE_DOWNLOAD_STATUS.DOWNLOADING;
            task.Start();
        }
        public void Stop()
        {
            // Cancel only signals the token, and Wait then blocks until the download method
            // notices it and returns.
            if (ctx.Cancel != null && task != null && IsRunning)
            {
                ctx.Cancel.Cancel();
                task.Wait();
            }
        }
        public void Wait()
        {
            if (task != null && IsRunning)
            {
                task.Wait();
            }
        }
        public bool Equals(StorageDownloadTask task)
        {
            if (task == null)
            {
                return false;
            }
            if (ReferenceEquals(this.task, task))
            {
                return true;
            }
            // Two tasks for the same course id are equal, whichever context objects they hold.
            return (ctx.LearnedCourse.CourseId == task.ctx.LearnedCourse.CourseId);
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as StorageDownloadTask);
        }
        /// <summary>
        /// Matches Equals, which also keys on the course id.
        /// </summary>
        public override int GetHashCode()
        {
            return ctx.LearnedCourse.CourseId.GetHashCode();
        }
        /// <summary>
        /// Disposes the context's cancellation source as well, so the context cannot be reused for
        /// another run.
        /// </summary>
        public void Dispose()
        {
            task?.Dispose();
            ctx.Cancel?.Dispose();
        }
    }
}
