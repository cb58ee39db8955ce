using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common
{
    /// <summary>
    ///     Exceptions safe version of the .NET IDisposable interface.
    ///     Ensures better implementation of the disposal pattern.
    /// </summary>
    [ComVisible(false)]
    public abstract class ExDisposable : IExDisposable
    {
        /// <summary>
        /// Defaults to true, so subclasses using the parameterless constructor get Dispose(false)
        /// from the finalizer.
        /// </summary>
        private readonly bool _callDisposeInFinalizer = true;

        /// <summary>
        ///     Indicates if the object disposed.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        ///     Constructs new instance.
        /// </summary>
        protected ExDisposable()
        {
        }

        /// <summary>
        ///     Constructs new instance.
        /// </summary>
        /// <param name="callDisposeInFinalizer">
        ///     The object will call Dispose in the
        ///     finalizer method, if this variable is set to true.
        /// </param>
        protected ExDisposable(bool callDisposeInFinalizer)
        {
            _callDisposeInFinalizer = callDisposeInFinalizer;
        }

        /// <summary>
        ///     Destructor.
        /// </summary>
        ~ExDisposable()
        {
            if (_callDisposeInFinalizer)
            {
                Dispose(false);
            }
            // Marks the object disposed even when the finalizer skips Dispose(false).
            _isDisposed = true;
        }

        /// <summary>
        ///     Disposes resources.
        /// </summary>
        public virtual void Dispose()
        {
            if (!_isDisposed)
            {
                // The flag is set before Dispose(true) runs, so if it throws, later calls do not
                // retry. Finalization is still suppressed only after Dispose(true) succeeds.
                _isDisposed = true;
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        ///     Disposes resources.
        /// </summary>
        /// <param name="disposing">
        ///     Indicates if managed and unmanaged resources should be disposed or
        ///     just only unmanaged resources. True - managed resources should be disposed.
        /// </param>
        protected abstract void Dispose(bool disposing);
    }
}
