/*
 * Runs one course's file synchronization on a Task that is created unstarted and calls the
 * supplied delegate with the course, a progress object owned by this wrapper and a cancellation
 * token. Start must be called before the task runs. Stop signals the token and then blocks until
 * the delegate returns, so it ends only as fast as the delegate honours the token. Equality and
 * hash code go by course id, so a list can hold one entry per course.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DORDANOR.Controllers.Course.Synchronization
{
	internal class SynchronizationFileTask : IEquatable<SynchronizationFileTask>, IDisposable
	{
		#region Fields

		private Task task;
		private CancellationTokenSource cancel;
		private Action<LearnedCourse, SynchronizationFilesProgress, CancellationToken> method;
		private LearnedCourse learnedCourse;
		private SynchronizationFilesProgress progress;

		#endregion

		#region Properties

		public LearnedCourse LearnedCourse
		{
			get { return learnedCourse; }
		}

		public SynchronizationFilesProgress Progress
		{
			get { return progress; }
		}

		public bool IsRunning
		{
			// A started task that is still queued for a thread reports WaitingToRun, so it counts
			// as running; an unstarted or finished task does not.
			get { return task.Status == TaskStatus.Running || task.Status == TaskStatus.WaitingToRun; }
		}

		#endregion

		#region Method

		public SynchronizationFileTask(LearnedCourse lc, Action<LearnedCourse, SynchronizationFilesProgress, CancellationToken> method)
		{
			this.learnedCourse = lc;
			this.method = method;

			progress = new SynchronizationFilesProgress();
			cancel = new CancellationTokenSource();
			task = new Task(() => { method(this.learnedCourse, this.progress, this.cancel.Token); });
		}

		public void Start()
		{
			// Progress is set before the task is scheduled, so a caller polling right after Start
			// sees DOWNLOADING rather than the UNDEFINED default.
			this.progress.Status = SYNC_FILE_STATUS.DOWNLOADING;
			this.progress.StatusCode = System.Net.HttpStatusCode.NoContent;

			this.task.Start();
		}

		public void Stop()
		{
			if (this.cancel != null && this.task != null && this.IsRunning)
			{
				this.cancel.Cancel();
				this.task.Wait();
			}
		}

		public void Wait()
		{
			if (this.cancel != null && this.task != null && this.IsRunning)
			{
				this.task.Wait();
			}
		}

		#endregion

		#region IEquatable<SynchronizationFileTask> Members

		/// <summary>
		/// A second wrapper built for the same course id equals the first, even though it holds a
		/// different Task.
		/// </summary>
		public bool Equals(SynchronizationFileTask task)
		{
			if (task == null)
				return false;
			if (this.task == task.task)
				return true;
			if (learnedCourse.CourseId == task.learnedCourse.CourseId)
				return true;
			return false;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as SynchronizationFileTask);
		}

		public override int GetHashCode()
		{
			return this.learnedCourse.CourseId.GetHashCode();
		}

		public void Dispose()
		{
			if (this.task != null)
				this.task.Dispose();

			if (this.cancel != null)
				this.cancel.Dispose();
		}

		#endregion IEquatable<SynchronizationFileTask> Members
	}
}
