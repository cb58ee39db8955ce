namespace PellaLor.Common.Datatypes
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;

    /// <summary>
    /// Implementation type for keeping track of reference counts
    /// </summary>
    [ComVisible(false)]
    public abstract class ReferenceCounter : IReferenceCounter
    {
        /// <summary>
        /// Starts at 1 for the creator's reference, so one Dispose with no AddReference releases
        /// the object.
        /// </summary>
        private long _references = 1;

        protected ReferenceCounter()
        {
        }

        #region IReferenceCounter Members

        /// <summary>
        /// Gets the current reference count
        /// </summary>
        /// <value>The reference count.</value>
        public long ReferenceCount
        {
            get { return this._references; }
        }

        /// <summary>
        /// Adds a reference count
        /// </summary>
        /// <returns></returns>
        public long AddReference()
        {
            return Interlocked.Increment(ref this._references);
        }

        /// <summary>
        /// Releases the reference once.
        /// </summary>
        /// <returns></returns>
        public long ReleaseReference()
        {
            // The CompareExchange with 0 and 0 only reads the count atomically, so the count is
            // not decremented below zero. A release racing between this read and the decrement can
            // still reach -1.
            if (Interlocked.CompareExchange(ref this._references, 0, 0) != 0)
            {
                return Interlocked.Decrement(ref this._references);
            }
            return 0;
        }


        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the reference.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Runs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            // From the finalizer, or when the last reference is released, the object is torn down;
            // otherwise only the count drops.
            if (!disposing || (this.ReleaseReference() == 0))
            {
                this.DisposeReference(disposing);
                GC.SuppressFinalize(this);
            }           
        }

        protected abstract void DisposeReference(bool disposing);

        #endregion
    }
}
