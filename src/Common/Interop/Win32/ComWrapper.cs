using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Interop.Win32
{
    /// <summary>
    ///     A class wrapping COM-objects's reference counter in .NET.
    /// </summary>
    [ComVisible(false)]
    public sealed class ComWrapper<T> : ReferenceCounter
    {
        private T _instance;

        /// <summary>
        ///     Wrapper constructor.
        /// </summary>
        /// <param name="instance">COM-object reference.</param>
        public ComWrapper(T instance)
        {
            _instance = instance;
        }

        /// <summary>
        ///     Gets the wrapped object.
        /// </summary>
        public T Ptr
        {
            get { return _instance; }
        }

        /// <summary>
        ///     Releases the COM-object.
        /// </summary>
        protected override void DisposeReference(bool disposing)
        {
            if (disposing)
            {
                // A default T means never set or already released, so the release runs at most
                // once per wrapper.
                if (!EqualityComparer<T>.Default.Equals(_instance, default(T)))
                {
                    // Releases only the runtime wrapper reference held here; the returned
                    // remaining count is ignored.
                    if (Marshal.IsComObject(_instance)) Marshal.ReleaseComObject(_instance);
                    _instance = default(T);
                }
            }
        }
    }
}
