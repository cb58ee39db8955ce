namespace PellaLor.Common.Datatypes
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using PellaLor.Common.Diagnostics;
    using PellaLor.Common.Platform;
    using PellaLor.Common.Threading;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Represents a simple consumer/queue consumer.
    /// </summary>
    [ComVisible(false)]
    public abstract class QueueProcessor<T> : IDisposable where T : class
    {
        /// <summary>
        /// Worker threads are created and run by derived classes; the base only stops them.
        /// </summary>
        protected Thread[] _wrkThread;
        private bool _disposed;
        private bool _isStopped;
        protected readonly object SyncObject = new object();
        /// <summary>
        /// The count is kept next to the queue because the items are dequeued under the same lock,
        /// and Count reads it without locking.
        /// </summary>
        private int _enqueuedCount;
        protected Queue<T> _enqueued;

        /// <summary>
        /// Destroys this instance.
        /// </summary>
        ~QueueProcessor()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get { return this._enqueuedCount; }
        }

        /// <summary>
        /// Stops this instance of the queue consumer
        /// </summary>
        public virtual void StopQueue()
        {
            try
            {
                // The flag is set before waking the workers so they see the stop request once they
                // wake.
                this._isStopped = true;

                if (this._wrkThread != null)
                {
                    lock (this.SyncObject)
                    {
                        Monitor.PulseAll(this.SyncObject);
                    }
                    // A short pause, in milliseconds, of one less than the processor count, so
                    // woken workers get a chance to exit.
                    Thread.Sleep(EnvironmentEx.ProcessorCount - 1);

                    foreach (Thread thread in this._wrkThread)
                    {
                        if (thread != null)
                        {
                            // Each worker gets up to five seconds to finish; any still alive
                            // afterwards is aborted.
                            thread.Join(new TimeSpan(0, 0, 5));
                        }
                    }

                    foreach (Thread thread in this._wrkThread)
                    {
                        if ((thread != null) && thread.IsAlive)
                        {
                            ThreadHelper.AbortThread(thread);
                        }
                    }

                    this._wrkThread = null;
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
        }

        /// <summary>
        /// Every item is counted, including null ones, so Count matches the number of queued items.
        /// </summary>
        private void Enqueue(T item, bool pulse)
        {
            lock (this.SyncObject)
            {
                this._enqueued.Enqueue(item);
                this._enqueuedCount++;

                if (pulse)
                {
                    // Pulse wakes one waiting worker, which is enough for a single item.
                    Monitor.Pulse(this.SyncObject);
                }
            }
        }

        /// <summary>
        /// Enqueues the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public virtual void Enqueue(T item)
        {
            this.Enqueue(item, true);
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes this instance
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                // Set before stopping so a second Dispose or the finalizer does not stop the queue
                // twice.
                this._disposed = true;
                this.StopQueue();
            }
        }

        /// <summary>
        /// Processes the queue object.
        /// </summary>
        /// <param name="item">The item.</param>
        protected abstract void ProcessQueueObject(ref T item);

        #endregion
    }
}
