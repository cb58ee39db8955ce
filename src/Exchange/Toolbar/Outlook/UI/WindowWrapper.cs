using System;
using System.Windows.Forms;

namespace PellaLor.Exchange.Toolbar.Outlook.UI
{
    /// <summary>
    ///   A wrapper for a window
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class WindowWrapper : IWin32Window
    {
        private readonly IntPtr _hwnd;

        /// <summary>
        ///   Creates a new instance of the class.
        /// </summary>
        /// <param name="handle">
        ///   The handle to the Win32 window
        /// </param>
        public WindowWrapper(IntPtr handle)
        {
            // The handle is stored unchecked and not owned. The wrapper never destroys the window,
            // and it lets a native handle serve as an IWin32Window dialog owner.
            _hwnd = handle;
        }

        /// <summary>
        ///   Returns the handle to the window.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return _hwnd;
            }
        }
    }
}
