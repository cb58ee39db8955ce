/*
 * Singleton scheduler with one background worker thread that runs tasks when their UTC time
 * arrives. AddTaskItem and RemoveTaskItem change a list kept sorted by ExecuteTime under
 * SyncObject and pulse the worker. The worker checks the first item and runs it if it is due.
 * Otherwise it waits until the item is due or the list changes. It loops until the timer is
 * disposed or Configuration.ShutdownFlag is set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Threading
{
	[ComVisible(false)]
	public sealed class TaskTimer : ExDisposable, ISingleton
	{

		private readonly object SyncObject;
		/// <summary>
		/// Sorted earliest first; the worker only ever examines index 0.
		/// </summary>
		private readonly List<TaskItemBase> _workList = new List<TaskItemBase>();
		private Thread _thrWorker;
		private bool _disposed;

		private TaskTimer()
		{
			SyncObject = new object();
			_thrWorker = new Thread(WaitForWork);
			_thrWorker.Name = "TaskTimer";
			_thrWorker.IsBackground = true;
			_thrWorker.Start();
		}

		#region ISingleton Members

		/// <summary>
		/// The static initializer creates the instance and so starts the worker thread before
		/// Current is first read.
		/// </summary>
		private static TaskTimer _instance = new TaskTimer();

		public static TaskTimer Current
		{
			get { return _instance; }
		}

		public SingletonDisposeStrategyEnum DisposeStrategy
		{
			get { return SingletonDisposeStrategyEnum.SelfMaintained; }
		}

		#endregion

		#region Methods/Functions

		~TaskTimer()
		{
			Dispose(false);
		}

		private static void CheckCalendarChange(TimeSpan waited)
		{
		}

		private void WaitForWork()
		{
			TaskItemBase currentItem = null;
			TimeSpan waitTime = TimeSpan.MinValue;

			while (!_disposed && !Configuration.ShutdownFlag)
			{
				try
				{
					lock (SyncObject)
					{
						//If the Queue is empty sleep the thread
						if (_workList.Count == 0)
						{
							// With an empty list the worker waits without a timeout until
							// AddTaskItem or RemoveTaskItem pulses.
							Monitor.Wait(SyncObject);
						}
						else
						{
							currentItem = _workList[0];
							waitTime = currentItem.ExecuteTime - DateTime.UtcNow;
							
							if (waitTime.TotalMilliseconds <= 0)
							{
								_workList.RemoveAt(0);
								
								try
								{
									// Callbacks run while SyncObject is held, so Add and Remove
									// wait until InvokeCallback returns; exceptions it throws are
									// discarded.
									currentItem.InvokeCallback();
								}
								catch (Exception)
								{
								}
							}
							else
							{
								currentItem = null;
								// The wait is capped at int.MaxValue milliseconds, about 24.8
								// days, and the next pass re-computes the remaining time.
								if (waitTime.TotalMilliseconds > int.MaxValue)
									waitTime = TimeSpan.FromMilliseconds(int.MaxValue);
								// Any pulse ends the wait early, and the next pass re-reads index
								// 0, so a newly added earlier task is picked up.
								Monitor.Wait(SyncObject, waitTime);
								CheckCalendarChange(waitTime);
							}
						}
					}
				}
				catch (ThreadAbortException)
				{
					// The abort from Dispose ends the loop; the break leaves it before the runtime
					// re-raises the abort.
					break;
				}
				catch (Exception eExcept)
				{
					PellaLor.Common.Diagnostics.ExceptionLog.Publish(
						new Exception("TaskTimer :: " + (currentItem == null ? "null" : currentItem.ToString()) + " :: " + waitTime, eExcept),
						PellaLor.Common.Diagnostics.ExceptionLevelEnum.Important);
				}
			}
		}

		public void AddTaskItem(TaskItemBase task)
		{
			Monitor.Enter(SyncObject);
			try
			{
				_workList.Add(task);
				// Sorting after each add keeps the earliest task at index 0; tasks with equal
				// times can end up in any order because List.Sort is not stable.
				_workList.Sort();
				Monitor.PulseAll(SyncObject);
			}
			finally
			{
				Monitor.Exit(SyncObject);
			}
		}

		public void AddTaskItem(TaskItem task)
		{
			AddTaskItem((TaskItemBase)task);
		}

		public void RemoveTaskItem(TaskItemBase task)
		{
			Monitor.Enter(SyncObject);
			try
			{
				_workList.Remove(task);
				_workList.Sort();
				Monitor.PulseAll(SyncObject);
			}
			finally
			{
				Monitor.Exit(SyncObject);
			}
		}

		/// <summary>
		/// When disposeTask is true, the caller's variable is also set to null through the ref
		/// parameter.
		/// </summary>
		public void RemoveTaskItem(ref TaskItem task, bool disposeTask)
		{
			RemoveTaskItem((TaskItemBase)task);

			if (disposeTask)
			{
				task.Dispose();
				task = null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			bool isLocked = false;
			try
			{
				System.Threading.Monitor.Enter(SyncObject, ref isLocked);

				// The flag makes a second Dispose do nothing, and clearing _instance makes Current
				// return null afterward.
				if (!_disposed)
				{
					_disposed = true;

					// Stop worker thread
					if (_thrWorker != null)
					{
						ThreadHelper.AbortThread(_thrWorker);
						_thrWorker = null;
					}

					_instance = null;
				}
			}
			finally
			{
				if (isLocked)
				{
					System.Threading.Monitor.Exit(SyncObject);
				}
			}
		}

		#endregion

	}
}
