using System.Windows.Forms;

namespace PellaLor.Exchange.Toolbar.Outlook.UI
{
    /// <summary>
    ///   Base class for forms
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class UIBaseForm : Form
    {
        /// <summary>
        /// The toolbar environment instance
        /// </summary>
        private readonly OutlookToolbarEnvironment _toolbarEnvironment;

        private bool _closeOnESC = true;

        /// <summary>
        ///   Constructs a new instance of the class.
        /// </summary>
        protected UIBaseForm()
        {
            // The "as" cast leaves this null when the registered environment is not an
            // OutlookToolbarEnvironment. The form still works then, but it gets no language events
            // and LanguageID stays at 2057.
            _toolbarEnvironment = Common.Datatypes.ObjectContainer.ResolveSingleton<Common.Plugin.v1.Client.Toolbar.Outlook.Controls.ToolbarEnvironment>(true) as OutlookToolbarEnvironment;
            if (_toolbarEnvironment != null)
            {
                // Dispose removes this handler. Without that, the environment singleton keeps the
                // form reachable and keeps calling a disposed form.
                _toolbarEnvironment.OnLanguageIDChanged += OnLanguageIDChanged;
            }
        }

        protected bool CloseOnESC
        {
            get
            {
                return _closeOnESC;
            }

            set
            {
                _closeOnESC = value;
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // DialogResult is set before Close so that ShowDialog callers see Cancel. Derived
            // forms that need Escape themselves set CloseOnESC to false.
            if (_closeOnESC && keyData == Keys.Escape)
            {
                DialogResult = DialogResult.Cancel;
                Close();
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        ///   The Toolbar environment for accessing the Toolbar
        /// </summary>
        internal OutlookToolbarEnvironment ToolbarEnvironment
        {
            get
            {
                return _toolbarEnvironment;
            }
        }

        /// <summary>
        ///   Sets or returns the current language id
        /// </summary>
        protected int LanguageID
        {
            get
            {
                // With no Outlook environment this always returns 2057, and the setter discards
                // writes. A value just assigned may therefore not read back.
                return _toolbarEnvironment == null ? 2057 : _toolbarEnvironment.LanguageID;
            }

            set
            {
                if (_toolbarEnvironment != null)
                {
                    _toolbarEnvironment.LanguageID = value;
                }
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
        /// <param name="newLanguageID">The new language id of the form</param>
        protected virtual void OnLanguageIDChanged(int newLanguageID)
        {
        }

        /// <summary>
        ///   Clean up any used resources
        /// </summary>
        /// <param name="disposing"><b>True</b> if managed resources should be disposed, otherwise <b>false</b>.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_toolbarEnvironment != null)
                {
                    _toolbarEnvironment.OnLanguageIDChanged -= OnLanguageIDChanged;
                }
            }

            base.Dispose(disposing);
        }
    }
}
