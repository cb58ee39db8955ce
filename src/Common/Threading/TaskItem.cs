/*
 * Scheduled task that hands its callback to AsynchroniousInvoke.FireAndForget instead of calling
 * it directly; disposing drops the callback reference.
 */
using System;
using System.Runtime.InteropServices;
using PellaLor.Common.Reflection;

namespace PellaLor.Common.Threading
{
	
	[ComVisible(false)]
	public sealed class TaskItem : TaskItemBase
	{
		private Action _callback;

		public TaskItem(DateTime executeTime, Action callback)
			: base(executeTime)
		{
			_callback = callback;
		}

		internal override void InvokeCallback()
		{
			AsynchroniousInvoke.FireAndForget(_callback);
		}

		protected override void Dispose(bool disposing)
		{
			_callback = null;
		}
	}
}
