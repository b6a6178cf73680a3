/*
 * Thin controller over a SynchronizationTaskManager that starts, stops, waits on and reports one
 * background content synchronization per course id. Switching user records the new id and then
 * stops and disposes every task the manager holds.
 */
using DORDANOR.data.course;
using System;

namespace DORDANOR.Controllers.Course.Synchronization
{
    internal class SynchronizationContentController : Controller, IDisposable
    {
        SynchronizationTaskManager taskMgr;

        public SynchronizationContentController(MainController ctrl) : base(ctrl)
        {
            taskMgr = new SynchronizationTaskManager();
        }

        public override void SwitchUser(int userId)
        {
            this.userId = userId;
            taskMgr.Clear();
        }

        /// <summary>
        /// The worker receives the course id, mode, a shared progress object and a cancellation
        /// token. Starting a course whose task is still running is ignored by the manager.
        /// </summary>
        public void Start(int courseId, SYNC_MODE mode, Action<int, SYNC_MODE, SynchronizationProgress, System.Threading.CancellationToken> method)
        {
            taskMgr.Start(courseId, mode, method);
        }
        public void Stop(int courseId)
        {
            taskMgr.Stop(courseId);
        }
        public void Wait(int courseId)
        {
            taskMgr.Wait(courseId);
        }

        /// <summary>
        /// For a course with no task, a fresh progress object is returned rather than null.
        /// </summary>
        public SynchronizationProgress GetProgress(int courseId)
        {
            return taskMgr.GetProgress(courseId);
        }

        public void Dispose()
        {
            taskMgr?.Dispose();
        }
    }
}
