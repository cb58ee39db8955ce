/*
 * Holds one process-wide registry that maps a requested interface type to a concrete type and its
 * instance, guarded by a spin reader/writer lock. RegisterSingleton stores an instance under
 * typeof(T) and disposes any instance it replaces. ResolveSingleton returns the stored instance,
 * creating one from the stored type when the stored instance is null, and logs a failure when
 * nothing is registered. The single private instance registers itself with SingletonDisposer for
 * that disposer's last phase. Its Dispose tears down stored singletons in two passes by
 * DisposeStrategy.
 */
namespace PellaLor.Common.Datatypes
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using PellaLor.Common.Diagnostics;
    using PellaLor.Common.Threading;

    /// <summary>
    /// Container for singleton- and ambient instances
    /// </summary>
    [ComVisible(false)]
    public sealed class ObjectContainer : IDisposable
    {
        /// <summary>
        /// Key is typeof(T) from the caller; First is the concrete type and Second the instance,
        /// and ResolveSingleton treats a null Second as a request to create an instance of First.
        /// </summary>
        private Dictionary<Type, Pair<Type, ISingleton>> _singletonDictionary = new Dictionary<Type, Pair<Type, ISingleton>>();
        private readonly IReaderWriterLock SyncObject = new SpinReaderWriterLock();

        private ObjectContainer()
        {
            // Passing disposeLast as true puts the container in SingletonDisposer's second phase,
            // after everything registered without that flag.
            SingletonDisposer.Current.Register(this, true);
        }

        private static readonly ObjectContainer _instance = new ObjectContainer();

        /// <summary>
        /// Destroys this instance.
        /// </summary>
        ~ObjectContainer()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Registers a singleton instance on the specified interface type
        /// </summary>
        /// <param name="obj"></param>
        public static void RegisterSingleton<T>(ISingleton obj)
            where T : ISingleton
        {
            try
            {
                // The writer lock spans both Remove and Add, so no reader sees the key absent
                // during a replacement.
                _instance.SyncObject.AcquireWriterLock();
                Type interfaceType = typeof (T);
                Pair<Type, ISingleton> singleInstance;
                if (_instance._singletonDictionary.TryGetValue(interfaceType, out singleInstance))
                {
                    if (singleInstance.Second != null)
                    {
                        // A replaced instance is disposed at once, whatever its DisposeStrategy.
                        singleInstance.Second.Dispose();
                    }
                    _instance._singletonDictionary.Remove(interfaceType);
                }
                // Stored under T, not the object's runtime type: RegisterSingleton<IFoo>(new
                // Foo()) stores IFoo -> (Foo, instance), and resolving by Foo finds nothing.
                _instance._singletonDictionary.Add(interfaceType, new Pair<Type, ISingleton>(obj.GetType(), obj));
            }
            finally
            {
                _instance.SyncObject.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Resolves a singleton instance by interface type
        /// </summary>
        /// <param name="logError"></param>
        /// <returns></returns>
        public static T ResolveSingleton<T>(bool logError = true)
            where T : ISingleton
        {
            try
            {
                _instance.SyncObject.AcquireReaderLock();
                T returnObject = default (T);
                Pair<Type, ISingleton> singleInstance;
                if (_instance._singletonDictionary.TryGetValue(typeof (T), out singleInstance))
                {
                    if (singleInstance.Second == null)
                    {
                        // Activator.CreateInstance needs a public parameterless constructor on the
                        // stored type; the cast throws InvalidCastException if the result is not a
                        // T.
                        returnObject = (T) Activator.CreateInstance(singleInstance.First);

                        // Caching the new instance makes later resolves of T return the same
                        // object.
                        _instance._singletonDictionary[typeof (T)]
                            = new Pair<Type, ISingleton>(singleInstance.First, returnObject);
                    }
                    else
                    {
                        returnObject = (T) singleInstance.Second;
                    }
                }
                else if (logError && ExceptionLog.Enabled)
                {
                    // An unregistered type returns default(T); the error is logged only when
                    // logError is true and the exception log is enabled.
                    ExceptionLog.Publish("Failed to resolve singleton (" + typeof (T) + ")",
                                         ExceptionLevelEnum.Important, true);
                }

                return returnObject;
            }
            finally
            {
                _instance.SyncObject.ReleaseReaderLock();
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Runs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                using (ReaderWriterLockManager readerWriterLocker = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
                {
                    if (_singletonDictionary != null)
                    {
                        //First dispose all normal Singletons
                        foreach (Pair<Type, ISingleton> singleInstance in _singletonDictionary.Values)
                        {
                            // Normal instances go first and DisposeAsLast ones follow in the
                            // second loop; an instance with any other strategy is not disposed
                            // here.
                            if ((singleInstance.Second != null) &&
                                (singleInstance.Second.DisposeStrategy == SingletonDisposeStrategyEnum.Normal))
                            {
                                singleInstance.Second.Dispose();
                            }
                        }

                        //Now dispose all Singletons that need last dispose strategy
                        foreach (Pair<Type, ISingleton> singleInstance in _singletonDictionary.Values)
                        {
                            if ((singleInstance.Second != null) &&
                                (singleInstance.Second.DisposeStrategy ==
                                 SingletonDisposeStrategyEnum.DisposeAsLast))
                            {
                                singleInstance.Second.Dispose();
                            }
                        }

                        _singletonDictionary.Clear();
                        // A null dictionary marks the container disposed, so a repeated Dispose
                        // skips this block.
                        _singletonDictionary = null;
                    }
                }
            }
        }

        #endregion
    }
}
