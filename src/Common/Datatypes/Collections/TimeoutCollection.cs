/*
 * Base for collections that periodically expire entries by scheduling a one-shot TaskItem on the
 * shared TaskTimer. Start schedules CheckCacheTimeout a fixed number of seconds ahead. When it
 * fires, it unschedules itself, runs the subclass's CheckCacheTimeoutCallback, and schedules again
 * if ShouldRestart is true. Scheduling and removal are skipped during shutdown or when no
 * TaskTimer is current, and all of it runs under the writer lock exposed by SyncObject.
 */
using System;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Datatypes.Collections
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class TimeoutCollection : IDisposable
    {
        private IReaderWriterLock _syncObject = new SpinReaderWriterLock();
        private readonly int _timeoutSeconds;

        /// <summary>
        /// Set while a check is scheduled; Start will not add a second item while it is non-null.
        /// </summary>
        private TaskItem _taskItem;

        protected TimeoutCollection(int timeoutSeconds)
        {
            _timeoutSeconds = timeoutSeconds;
        }

        ~TimeoutCollection()
        {
            Dispose(false);
        }

        public IReaderWriterLock SyncObject
        {
            get
            {
                return _syncObject;
            }
        }

        /// <summary>
        /// For example, with a 30-second timeout this is 30 seconds after the current UTC time.
        /// </summary>
        protected DateTime NewTimeout
        {
            get
            {
                return DateTime.UtcNow.AddSeconds(_timeoutSeconds);
            }
        }

        protected void Start()
        {
            using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				if (_taskItem == null && Configuration.ShutdownFlag == false && TaskTimer.Current != null)
				{
					_taskItem = 
                        new TaskItem(DateTime.UtcNow.AddSeconds(_timeoutSeconds), CheckCacheTimeout);
					TaskTimer.Current.AddTaskItem(_taskItem);
				}
			}
        }

        protected void Stop()
        {
            using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                if (_taskItem != null && Configuration.ShutdownFlag == false && TaskTimer.Current != null)
                {
                    TaskTimer.Current.RemoveTaskItem(ref _taskItem, true);
                }
            }
        }

        protected void CheckCacheTimeout()
        {
            using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                Stop();
                try
                {
                    // Exceptions from the subclass are swallowed, so a failing check still reaches
                    // the restart decision below.
                    CheckCacheTimeoutCallback();
                }
                catch (Exception)
                {
                    #region intentionally left empty
                    #endregion
                }
                if (ShouldRestart)
                {
                    Start();
                }
            }
        }

        protected abstract void CheckCacheTimeoutCallback();

        protected abstract bool ShouldRestart { get; }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The lock is disposed before the task item is removed. The finalizer passes false and so
        /// releases nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_syncObject != null)
                {
                    _syncObject.Dispose();
                    _syncObject = null;
                }

                if (_taskItem != null && Configuration.ShutdownFlag == false && TaskTimer.Current != null)
                {
                    TaskTimer.Current.RemoveTaskItem(ref _taskItem, true);
                }
            }
        }

        #endregion
    }
}
