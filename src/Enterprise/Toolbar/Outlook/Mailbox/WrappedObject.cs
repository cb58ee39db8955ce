/*
 * Base class for the mailbox adapters. It holds one ComWrapper and exposes it through BaseObject,
 * so subclasses can cast its Ptr to the Redemption interface they need. On explicit disposal it
 * disposes that wrapper and sets it to null.
 */
using System;
using PellaLor.Common.Interop.Win32;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Enterprise.Toolbar.Outlook.Mailbox {
    [System.Runtime.InteropServices.ComVisible(false)]
    public class WrappedObject<T>
        : Common.ExDisposable, IBaseObject {
        #region Attribute(s)
        private ComWrapper<T> _wrappedObject;
        #endregion
        #region Constructor(s)
        protected WrappedObject(ComWrapper<T> wrappedObject)
            : base(false) {
            this._wrappedObject = wrappedObject;
        }
        #endregion
        #region ExDisposable override
        protected override void Dispose(bool disposing) {
            if (disposing) {
                // The null check means disposing twice does no harm; afterwards BaseObject is null
                // and IsValidObject is false.
                if (this._wrappedObject != null) {
                    this._wrappedObject.Dispose();
                    this._wrappedObject = null;
                }
            }
        }
        #endregion
        #region IBaseObject implementation
        public bool IsValidObject {
            get {
                return this._wrappedObject != null && this._wrappedObject.Ptr != null;
            }
        }
        public ComWrapper<T> BaseObject {
            get {
                return this._wrappedObject;
            }
            // Replaces the held wrapper without disposing the previous one.
            set {
                this._wrappedObject = value;
            }
        }
        #endregion
    }
}
