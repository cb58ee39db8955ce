/*
 * Base user control for Outlook plugin administration pages. It keeps each page subscribed to the
 * shared ToolbarEnvironment singleton's language-change event from construction until disposal,
 * and forwards changes to the overridable OnLanguageIDChanged.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls
{
    [ComVisible(false)]
    public class BasePluginOutlookAdministration : System.Windows.Forms.UserControl
    {
        private string _title = string.Empty;

        protected internal BasePluginOutlookAdministration()
        {
            // No subscription is made when the singleton is not resolved at construction, so
            // OnLanguageIDChanged then never fires for this control.
            if (ToolbarEnvironment != null)
            {
                ToolbarEnvironment.OnLanguageIDChanged += OnLanguageIDChanged;
            }
        }

        /// <summary>
        /// Called with the new ID after the environment has stored it; the base version does
        /// nothing.
        /// </summary>
        protected virtual void OnLanguageIDChanged(int newLanguageID)
        {
        }

        /// <summary>
        /// Resolved anew on every access rather than cached.
        /// </summary>
        protected ToolbarEnvironment ToolbarEnvironment
        {
            get
            {
                return ObjectContainer.ResolveSingleton<ToolbarEnvironment>(true);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing keeps the long-lived singleton from holding disposed controls; it
                // is skipped when the singleton does not resolve at dispose time.
                if (ToolbarEnvironment != null)
                {
                    ToolbarEnvironment.OnLanguageIDChanged -= OnLanguageIDChanged;
                }
            }
            base.Dispose(disposing);
        }
    }
}
