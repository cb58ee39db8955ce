/*
 * Collects IDisposable objects in two lists and disposes them at teardown in a fixed order. Every
 * object registered without disposeLast goes first, then every object registered with it, with
 * each list kept in registration order. An exception from one Dispose is logged when the exception
 * log is enabled, and the loop moves on. The class is itself a single static instance reached
 * through Current, and it declares the DisposeAsLast strategy.
 */
namespace PellaLor.Common.Datatypes
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using PellaLor.Common.Diagnostics;
    using PellaLor.Common.Threading;

    /// <summary>
    /// Disposer for singleton objects (maintains order)
    /// </summary>
    [ComVisible(false)]
    public sealed class SingletonDisposer : ExDisposable, ISingleton
    {
        private List<IDisposable> _instanceList = new List<IDisposable>();
        /// <summary>
        /// Objects here are disposed only after every object in _instanceList.
        /// </summary>
        private List<IDisposable> _instanceListLastToDispose = new List<IDisposable>();
        private readonly IReaderWriterLock SyncObject = new SpinReaderWriterLock();

        private SingletonDisposer()
        {
        }

        private static readonly SingletonDisposer _instance = new SingletonDisposer();
        public static SingletonDisposer Current
        {
            get { return _instance;}
        }

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.DisposeAsLast; }
        }

        /// <summary>
        /// Destroys this instance.
        /// </summary>
        ~SingletonDisposer()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// There is no duplicate check, so an object registered twice is disposed twice.
        /// </summary>
        public void Register(IDisposable singleton, bool disposeLast)
        {
            using (ReaderWriterLockManager readerWriterLocker = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                if (disposeLast)
                {
                    _instanceListLastToDispose.Add(singleton);
                }
                else
                {
                    _instanceList.Add(singleton);
                }
            }
        }

        /// <summary>
        /// Finalization passes false and does nothing here, so registered objects are not disposed
        /// from the finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The writer lock keeps Register from changing the lists while they are being
                // disposed.
                using (ReaderWriterLockManager readerLocker = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
                {
                    if (_instanceList != null)
                    {
                        foreach (IDisposable disposable in this._instanceList)
                        {
                            // Each Dispose has its own try, so one failing object does not stop
                            // the rest.
                            try
                            {
                                disposable.Dispose();
                            }
                            catch (Exception ex)
                            {
                                if (ExceptionLog.Enabled)
                                {
                                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Medium);
                                }
                            }
                        }
                    }

                    if (_instanceListLastToDispose != null)
                    {
                        foreach (IDisposable disposable in _instanceListLastToDispose)
                        {
                            try
                            {
                                disposable.Dispose();
                            }
                            catch (Exception ex)
                            {
                                if (ExceptionLog.Enabled)
                                {
                                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Medium);
                                }
                            }
                        }
                    }

                    // Null lists mark the disposer disposed, so a repeated Dispose(true) disposes
                    // nothing again.
                    _instanceList = null;
                    _instanceListLastToDispose = null;
                }
            }
        }
    }
}
