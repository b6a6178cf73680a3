/*
 * Keeps at most one synchronization task per course id in a list guarded by one lock, and every
 * task runs the delegate given at construction. Start replaces a finished entry for the course
 * with a new one but leaves a running one alone. Stop and Wait find the entry by course id, and
 * GetProgress returns its shared progress object. Clear and Dispose stop every task and wait for
 * each before disposing and dropping them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DORDANOR.Controllers.Course.Synchronization
{
	public sealed class SynchronizationFileTaskManager : IDisposable
	{
		#region Fields

		private readonly object locker = new object();
		private List<SynchronizationFileTask> tasks;
		private Action<LearnedCourse, SynchronizationFilesProgress, CancellationToken> method;

		#endregion

		#region Method

		public SynchronizationFileTaskManager(Action<LearnedCourse, SynchronizationFilesProgress, CancellationToken> method)
		{
			this.tasks = new List<SynchronizationFileTask>();
			this.method = method;
		}

		public void Start(LearnedCourse lc)
		{
			if (lc == null)
				return;

			lock (locker)
			{
				SynchronizationFileTask newTask = new SynchronizationFileTask(lc, method);
				if (tasks.Contains(newTask))
				{
					SynchronizationFileTask oldTask = tasks.Find(new Predicate<SynchronizationFileTask>((t) => t.LearnedCourse.CourseId == lc.CourseId));
					if (oldTask.IsRunning)
						return;

					// Remove matches through Equals, which compares course ids, so this removes
					// the old entry even though newTask itself was never added.
					tasks.Remove(newTask);
				}

				tasks.Add(newTask);
				newTask.Start();
			}
		}

		public void Stop(int courseId)
		{
			lock (locker)
			{
				// The lock stays held while Stop waits for the delegate, so other manager calls
				// block until it returns.
				SynchronizationFileTask task = tasks.Find(new Predicate<SynchronizationFileTask>((t) => t.LearnedCourse.CourseId == courseId));
				if (task != null)
					task.Stop();
			}
		}

		public void Wait(int courseId)
		{
			SynchronizationFileTask task = null;

			// Only the lookup is locked. The wait happens outside the lock, so calls for other
			// courses can proceed meanwhile.
			lock (locker)
			{
				task = tasks.Find(new Predicate<SynchronizationFileTask>((t) => t.LearnedCourse.CourseId == courseId));
			}

			if (task != null)
				task.Wait();
		}

		public SynchronizationFilesProgress GetProgress(int courseId)
		{
			lock (locker)
			{
				SynchronizationFileTask task = tasks.Find(new Predicate<SynchronizationFileTask>((t) => t.LearnedCourse.CourseId == courseId));
				if (task == null)
					return new SynchronizationFilesProgress();

				return task.Progress;
			}
		}

		public void Clear()
		{
			// stop synchronization
			lock (locker)
			{
				tasks.ForEach((t) => { t.Stop(); });
				tasks.ForEach((t) => { t.Dispose(); });
				tasks.Clear();
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			if (tasks != null)
			{
				tasks.ForEach((t) => { t.Stop(); });
				tasks.ForEach((t) => { t.Dispose(); });
				tasks.Clear();
			}
		}

		#endregion
	}
}
