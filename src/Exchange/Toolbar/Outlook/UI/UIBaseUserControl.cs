using System.Windows.Forms;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls;

namespace PellaLor.Exchange.Toolbar.Outlook.UI
{
    /// <summary>
    ///   Base class for usercontrols
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class UIBaseUserControl : UserControl
    {
        /// <summary>
        ///   the language id
        /// </summary>
        private int _languageID = 2057;

        /// <summary>
        ///   Constructs a new instance of the class.
        /// </summary>
        protected UIBaseUserControl()
        {
            // The language is copied once here and then only changes through OnLanguageIDChanged.
            // If no environment resolves, it stays 2057 and no handler is attached.
            ToolbarEnvironment toolbarEnv = ToolbarEnvironment;
            if (toolbarEnv != null)
            {
                _languageID = toolbarEnv.LanguageID;
                toolbarEnv.OnLanguageIDChanged += OnLanguageIDChanged;
            }
        }

        /// <summary>
        /// This is resolved on every access rather than cached. Dispose unsubscribes only if the
        /// same singleton is still registered then.
        /// </summary>
        protected ToolbarEnvironment ToolbarEnvironment
        {
            get
            {
                return ObjectContainer.ResolveSingleton<ToolbarEnvironment>(true);
            }
        }

        /// <summary>
        ///   Raised when a control needs to update its content. For example, when the user selects a different language
        ///   in the toolbar. The appropriate languageID is passed and the implementation of UIBaseControl should take
        ///   care of updating the content of the control.
        /// </summary>
        /// <remarks>
        ///   This method is virtual and can be overridden in derived classes
        /// </remarks>
        /// <param name="newLanguageID">The new language id of the control</param>
        protected virtual void OnLanguageIDChanged(int newLanguageID)
        {
            // Overrides must call this base method, or LanguageID keeps returning the old value.
            _languageID = newLanguageID;
        }

        protected int LanguageID
        {
            get
            {
                return _languageID;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ToolbarEnvironment toolbarEnv = ToolbarEnvironment;
                if (toolbarEnv != null)
                {
                    toolbarEnv.OnLanguageIDChanged -= OnLanguageIDChanged;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// This does nothing here. Derived controls override it.
        /// </summary>
        internal virtual void Close()
        {
        }
    }
}
