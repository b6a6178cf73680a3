/*
 * Keeps at most one download task per course id in a list guarded by one lock. Starting a course
 * whose task is still running is ignored, and a finished entry is replaced. Stop and Wait find the
 * task under the lock but block outside it, so waiting does not hold up other callers. Clear and
 * Dispose stop every task before disposing it, so no Task is disposed while still running.
 */
using DORDANOR.data;
using System;
using System.Collections.Generic;
namespace DORDANOR.Controllers.Course
{
    internal class StorageDownloadTaskManager
    {  private List<StorageDownloadTask> tasks;
        private readonly object locker = new object();
        public StorageDownloadTaskManager()
        {
            this.tasks = new List<StorageDownloadTask>();
        }
        public void Start(StorageDownloadContext ctx, Action<StorageDownloadContext> method)
        {
            // An invalid context is dropped silently; StartDownloadStorage has already returned
            // true by then.
            if (ctx == null || !ctx.IsValid())
            {
                return;
            }
            lock (locker)
            {
                StorageDownloadTask item = new StorageDownloadTask(ctx, method);
                // Contains compares by course id through Equals. Find compares by course id as
                // well, so it finds the same entry.
                if (tasks.Contains(item))
                {
                    if (tasks.Find(t => t.Ctx.LearnedCourse.CourseId == item.Ctx.LearnedCourse.CourseId).IsRunning)
                    {
                        return;
                    }
                    // Remove matches by course id, so this removes the finished entry for the same
                    // course.
                    tasks.Remove(item);
                }
                tasks.Add(item);
                item.Start();
            }
        }
        public void Stop(int courseId)
        {
            StorageDownloadTask task = null;
            lock (locker)
            {
                task = tasks.Find(t => t.Ctx.LearnedCourse.CourseId == courseId);
            }
            // Runs outside the lock because Stop waits for the task to finish.
            task?.Stop();
        }
        public void Wait(int courseId)
        {
            StorageDownloadTask task = null;
            lock (locker)
            {
                task = tasks.Find(t => t.Ctx.LearnedCourse.CourseId == courseId);
            }
            task?.Wait();
        }
        public StorageDownloadProgress GetProgress(int courseId)
        {
            lock (locker)
            {
                StorageDownloadTask task = tasks.Find(t => t.Ctx.LearnedCourse.CourseId == courseId);
                if (task == null)
                {
                    return new StorageDownloadProgress();
                }
                // Returns the live progress object, which keeps changing while the task runs.
                return task.Ctx.Progress;
            }
        }
        public void Clear()
        {
            lock (locker)
            {
                // All tasks are stopped before any is disposed, since a Task that has not finished
                // cannot be disposed.
                tasks.ForEach((task) => { task.Stop(); });
                tasks.ForEach((task) => { task.Dispose(); });
                tasks.Clear();
            }
        }
        /// <summary>
        /// Same steps as Clear but without taking the lock.
        /// </summary>
        public void Dispose()
        {
            if (tasks != null)
            {
                tasks.ForEach((task) => { task.Stop(); });
                tasks.ForEach((task) => { task.Dispose(); });
                tasks.Clear();
            }
        }
    }
}
