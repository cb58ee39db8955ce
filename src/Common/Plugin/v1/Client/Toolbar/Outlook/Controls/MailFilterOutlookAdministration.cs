/*
 * Base administration control for one mail filter. It holds the filter's settings object, sizes
 * itself from an overridable preferred size, and notifies listeners through SettingsChanged
 * whenever DataChanged is set to true.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using PellaLor.Common.Platform;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls
{
    [ComVisible(false)]
    public class MailFilterOutlookAdministration : BasePluginOutlookAdministration, IMailFilterUserSettingsOutlookAdministration, IDisposable
    {
        private bool _dataChanged;

        public event EventHandler SettingsChanged;

        protected MailFilterOutlookAdministration(IMailFilterUserSettingsOutlookToolbar settings)
        {
            FilterSettings = settings;
            // The virtual size is read inside the base constructor, so a subclass override runs
            // before the subclass constructor body.
            Size = OutlookAdministrationPreferredSize;
        }

        public bool DataChanged
        {
            get
            {
                return _dataChanged;
            }
            // Setting true raises SettingsChanged every time, even if the value was already true;
            // setting false raises nothing.
            set
            {
                _dataChanged = value;
                if (_dataChanged && SettingsChanged != null)
                {
                    SettingsChanged(this, EventArgs.Empty);
                }
            }
        }

        virtual public IMailFilterUserSettingsOutlookToolbar FilterSettings { get; set; }
        
        /// <summary>
        /// The placeholder texts and the 300 by 300 size apply unless a subclass overrides them.
        /// </summary>
        virtual public string ModuleFullName
        {
            get
            {
                return "NO FULL NAME";
            }
        }

        virtual public string ModuleDescription
        {
            get
            {
                return "NO DESCRIPTION";
            }
        }

        virtual public Size OutlookAdministrationPreferredSize
        {
            get
            {
                return new Size(300, 300);
            }
        }

    }
}
