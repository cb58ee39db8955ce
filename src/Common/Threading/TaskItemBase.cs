/*
 * Base for tasks held by TaskTimer: it stores the run time in UTC and orders tasks by that time.
 * The timer sorts its list by this ordering, which keeps the earliest task first.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Threading
{
	[ComVisible(false)]
	public abstract class TaskItemBase : IComparable<TaskItemBase>, IDisposable
	{

		internal readonly DateTime ExecuteTime;

		internal abstract void InvokeCallback();
		protected abstract void Dispose(bool disposing);

		protected TaskItemBase(DateTime executeTime)
		{
			// Local and Unspecified kinds both go through ToUniversalTime, which treats an
			// Unspecified time as local.
			ExecuteTime = (executeTime.Kind == DateTimeKind.Utc ? executeTime : executeTime.ToUniversalTime());
		}

		public void Dispose()
		{
			Dispose(true);
		}

		public int CompareTo(TaskItemBase other)
		{
			return ExecuteTime.CompareTo(other.ExecuteTime);
		}

	}
}
