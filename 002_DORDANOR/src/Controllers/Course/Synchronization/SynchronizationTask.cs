/*
 * Runs course synchronizations as background tasks, with at most one task per course id in the
 * manager's list. SynchronizationTask wraps a not-yet-started Task, its cancellation source and a
 * progress object handed to the worker method. SynchronizationTaskManager keeps these tasks,
 * replaces a finished one when the same course is started again, and lets callers stop, wait on or
 * read progress by course id. Stopping is cooperative: it cancels the token and then waits, so the
 * worker has to observe the token to end early.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using DORDANOR.data.course;

namespace DORDANOR.Controllers.Course.Synchronization
{
    internal class SynchronizationTask : IEquatable<SynchronizationTask>, IDisposable
    {
        private Task task;
        private CancellationTokenSource cancel;
        private int courseId;
        private SynchronizationProgress progress;

        public int CourseId { get { return courseId; } }
        public SynchronizationProgress Progress { get { return progress; } }
        /// <summary>
        /// Only Running and WaitingToRun count. A task that completed, faulted or was cancelled, or
        /// one not yet started, reports false.
        /// </summary>
        public bool IsRunning { get { return task.Status == TaskStatus.Running || task.Status == TaskStatus.WaitingToRun; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="courseId">Course id.</param>
        /// <param name="mode">Synchronization mode.</param>
        /// <param name="method">Method to synchronize the course.</param>
        public SynchronizationTask(int courseId, SYNC_MODE mode, Action<int, SYNC_MODE, SynchronizationProgress, CancellationToken> method)
        {
            this.courseId = courseId;
            // The progress object is created here and shared with the worker through the lambda,
            // so readers see the worker's updates on the same instance.
            this.progress = new SynchronizationProgress(this.courseId);
            cancel = new CancellationTokenSource();
            // The task is created but not started; Start schedules it. The lambda captures this
            // object's progress and cancellation source.
            task = new Task(() => method(courseId, mode, progress, cancel.Token));
        }

        public void Start()
        {
            // Status is set before the task runs, so a caller polling progress right after Start
            // already sees DOWNLOADING.
            progress.Status = SYNCHRONIZATION_STATUS.DOWNLOADING;
            task.Start();
        }
        public void Stop()
        {
            // Does nothing unless the task is running. Otherwise it requests cancellation and
            // blocks until the worker returns; if the worker threw, Wait rethrows the failure as
            // an AggregateException.
            if (cancel != null && task != null && IsRunning)
            {
                cancel.Cancel();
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
        #region IEquatable
        public bool Equals(SynchronizationTask task)
        {
            if(task == null) { return false; }
            if(object.ReferenceEquals(this.task, task)) { return true; }
            // Equality and hashing use the course id, which is what lets the manager's Contains
            // and Remove find an older task for the same course.
            return this.courseId == task.CourseId;
        }
        public override bool Equals(object obj)
        {
            return this.Equals(obj as SynchronizationTask);
        }
        public override int GetHashCode()
        {
            return courseId.GetHashCode();
        }
        public void Dispose()
        {
            task?.Dispose();
            cancel?.Dispose();
        }
    #endregion
    }

    /// <summary>
    /// manager class for synchornization task.
    /// </summary>
    public sealed class SynchronizationTaskManager : IDisposable
    {
        /// <summary>
        /// Guards the task list; Stop and Wait hold it only while looking a task up.
        /// </summary>
        readonly object locker = new object();
        List<SynchronizationTask> tasks;

        public SynchronizationTaskManager()
        {
            tasks = new List<SynchronizationTask>();
        }

        /// <summary>
        /// Ignores a non-positive course id or a null method.
        /// </summary>
        public void Start(int courseId, SYNC_MODE mode, Action<int, SYNC_MODE, SynchronizationProgress, CancellationToken> method)
        {
            if (courseId <= 0 || method == null)
            {
                return;
            }

            lock (locker)
            {
                SynchronizationTask task = new SynchronizationTask(courseId, mode, method);
                // Contains matches by course id, so an existing task for the same course is found
                // even though this task is new.
                if (tasks.Contains(task))
                {
                    SynchronizationTask t = tasks.Find(j => j.CourseId == task.CourseId);
                    // A running task makes this call a no-op. A finished one is removed so the new
                    // task takes its place; for example, if course 5 completed earlier, Start(5,
                    // ...) drops the old entry and starts a fresh task with fresh progress.
                    if(t.IsRunning)
                    {
                        return;
                    }
                    else
                    {
                        tasks.Remove(task);
                    }
                }
                tasks.Add(task);
                task.Start();
            }
        }

        public void Stop(int courseId)
        {
            SynchronizationTask t = null;
            lock (locker)
            {
                t = tasks.Find(j => j.CourseId == courseId);
            }
            // Stop runs outside the lock because it may block until the worker ends, which would
            // otherwise stall every other manager call.
            t?.Stop();
        }

        public void Wait(int courseId)
        {
            SynchronizationTask t = null;
            lock(locker)
            {
                t = tasks.Find(j => j.CourseId == courseId);
            }
            // Also outside the lock, so waiting for one course does not block starts or progress
            // reads for others.
            t?.Wait();
        }

        public SynchronizationProgress GetProgress(int courseId)
        {
            lock (locker)
            {
                SynchronizationTask task = tasks.Find(j => j.CourseId == courseId);
                // An unknown course yields a new progress object, not null.
                return task == null ? new SynchronizationProgress(courseId) : task.Progress;
            }
        }

        public void Clear()
        {
            lock (locker)
            {
                // Every task is stopped first, each stop waiting for its worker, before any task
                // is disposed. All of this happens while holding the lock.
                tasks.ForEach(j => j.Stop());
                tasks.ForEach(j => j.Dispose());
                tasks.Clear();
            }
        }

        public void Dispose()
        {
            // Same teardown as Clear, but without taking the lock.
            if(tasks != null)
            {
                tasks.ForEach(j => j.Stop());
                tasks.ForEach(j => j.Dispose());
                tasks.Clear();
            }
        }
    }
}
