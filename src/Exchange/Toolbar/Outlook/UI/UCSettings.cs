/*
 * Settings page for the add-in, with panels for update mode, Exchange configuration
 * synchronization, display language and public-folder support. The constructor loads the panel
 * icons and flag images, fills every combo through SetTextResources, selects the stored values and
 * then applies the server-side permissions through SetSettings. The synchronization-interval,
 * update-mode and primary-owner combos write each choice straight to AddinConfiguration, and the
 * first two also restart the matching AddinBackgroundWorker handling. Language and public-folder
 * choices are saved only by their Update buttons. Each combo's list positions are a shared
 * contract between the resource entry order, the constructor switches and the SelectedIndexChanged
 * handlers, so all three must change together.
 */
namespace PellaLor.Exchange.Toolbar.Outlook.UI
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;
    using PellaLor.Common.IO;
    using PellaLor.Common.Resources.Text;
    using PellaLor.Common.Windows.Controls;
    using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService;
    using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;
    using PellaLor.Exchange.Toolbar.Outlook.Resources;
    using PellaLor.Exchange.Toolbar.Outlook.Resources.Text;

    #endregion

    /// <summary>
    /// Excluded from COM even though it lives in an Outlook add-in assembly.
    /// </summary>
    [ComVisible(false)]
    public class UCSettings : UIBaseUserControl
    {
        #region Variables

        /// <summary>
        /// Language IDs whose flag image loaded, in the same order as the images in
        /// _cbSettingsLanguages.ImageList. A language's position here is both its combo row and its
        /// image index, so the two lists must only grow together.
        /// </summary>
        readonly List<int> _availableLanguages = new List<int>();

        /// <summary>
        /// Last permission set passed to SetSettings. The parsed-data handler compares against it
        /// to decide whether the controls need refreshing. It may be null when no settings exist
        /// for the active account.
        /// </summary>
        private ToolbarServiceSystemSettings _serviceSystemSettings;

        /// <summary>
        /// Designer container; it also holds the ComponentDisposer added in the constructor, so
        /// disposing it reaches that disposer too.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private PellaLor.Common.Windows.Controls.OutlookGroupBox _grbSettings;
        private PellaLor.Common.Windows.Controls.RoundedPanel _pnlUpdate;
        private System.Windows.Forms.PictureBox _picUpdateIcon;
        private System.Windows.Forms.Label _lblChooseHowYouWantProductNameToUpdate;
        private System.Windows.Forms.ComboBox _cbUpdateType;
        private PellaLor.Common.Windows.Controls.GlassButton _btnUpdate;
        private System.Windows.Forms.Label _lblCurrentVersion;
        private System.Windows.Forms.Label _lblSoftwareUpdateHeader;
        private System.Windows.Forms.Label _lblUpdateDisabledByAdministrator;
        private PellaLor.Common.Windows.Controls.RoundedPanel _panelSynchronization;
        private System.Windows.Forms.Label _lblExchangeConfigurationSynchronization;
        private System.Windows.Forms.PictureBox _picExchangeConfigSynchronization;
        private System.Windows.Forms.ComboBox _cbExchangeConfigurationSynchronizationInterval;
        private System.Windows.Forms.Label _lblExchangeConfigurationSynchronizationHowOften;
        private System.Windows.Forms.Label _lblExchangeConfigurationSynchronizationDescription;
        private System.Windows.Forms.Label _lblExchangeConfigurationSynchronizationDisabledByAdministrator;
        private PellaLor.Common.Windows.Controls.GlassButton _btnSynchronizeNow;
        private System.Windows.Forms.TextBox _txtExchangeConfigurationSynchronizationPrimaryEmailAddress;
        private System.Windows.Forms.Label _lblExchangeConfigurationSynchronizationPrimaryEmailAddress;
        private System.Windows.Forms.TextBox _txtExchangeConfigurationSynchronizationAdministrationModuleAddress;
        private System.Windows.Forms.Label _lblExchangeConfigurationSynchronizationAdministrationModuleAddress;
        private System.Windows.Forms.ComboBox _cbExchangeConfigurationPrimaryOwnerOfSettings;
        private System.Windows.Forms.Label _lblExchangeConfigurationPrimaryOwnerOfSettings;
        private PellaLor.Common.Windows.Controls.RoundedPanel _panelLanguage;
        private PellaLor.Common.Windows.Controls.GlassButton _btnLanguageUpdate;
        private System.Windows.Forms.Label _lblSoftwareLanguageHeader;
        private System.Windows.Forms.PictureBox _picLanguageIcon;
        private ImageCombo _cbSettingsLanguages;
        private System.Windows.Forms.Label _lblSettingsLanguageChooseTheLanguage;
        private PellaLor.Common.Windows.Controls.RoundedPanel roundedPanel1;
        private System.Windows.Forms.ComboBox _cbPublicFolders;
        private System.Windows.Forms.Label _lblSettingsPublicFoldersSupported;
        private PellaLor.Common.Windows.Controls.GlassButton _btnPublicFoldersUpdate;
        private System.Windows.Forms.Label _lblPublicFoldersSupportHeader;
        private System.Windows.Forms.PictureBox _picPublicFoldersIcon;
        private System.Windows.Forms.Label _lblPublicFoldersRequiresRestartOfOutlook;

        #endregion

        #region Constructor

        /// <summary>
        /// Order matters here: designer controls must exist before images and items are assigned,
        /// and the stored choices must be read before SetTextResources fills the combos.
        /// </summary>
        public UCSettings()
        {
            InitializeComponent();

            if (this.components == null)
            {
                this.components = new System.ComponentModel.Container();
            }

            // OnDispose, which removes the OnParsedDataUpdated subscription made below, is handed
            // to a disposer kept in the container. Dispose(bool) disposes that container, which
            // ties the unsubscription to the control's own disposal.
            this.components.Add
                (new ComponentDisposer
                     (OnDispose)
                );

            // The Bitmap constructor reads the file immediately, so each of these four icon paths
            // must resolve to a readable image when the control is built.
            _picUpdateIcon.Image = new Bitmap(ResourcePathDefinitions.GetSolutionSpecificResource(@"Img\Toolbar\Outlook\ConfigurationSettingsUpdateIcon.png"));
            _picExchangeConfigSynchronization.Image = new Bitmap(ResourcePathDefinitions.GetSolutionSpecificResource(@"Img\Toolbar\Outlook\ConfigurationSettingsSynchronizeIcon.png"));
            _picLanguageIcon.Image = new Bitmap(ResourcePathDefinitions.GetSolutionSpecificResource(@"Img\Toolbar\Outlook\ConfigurationSettingsLanguageIcon.png"));
            _picPublicFoldersIcon.Image = new Bitmap(ResourcePathDefinitions.GetSolutionSpecificResource(@"Img\Toolbar\Outlook\ConfigurationSettingsPublicFoldersIcon.png"));

            // Lets the page react when configuration data for an account is parsed again; see
            // AddinConfiguration_OnParsedDataUpdated for which changes actually refresh the view.
            AddinConfiguration.OnParsedDataUpdated += AddinConfiguration_OnParsedDataUpdated;

            // Only languages with both a flag name and an existing flag file are offered. The
            // others are skipped silently and never appear in the language combo.
            foreach (int languageID in TextResource.AvailableLanguages)
            {
                string flagPath = PellaLor.Common.Resources.ResourcePathDefinitions.GetFlagResource(languageID);

                if (string.IsNullOrEmpty(flagPath))
                {
                    continue;
                }

                // The flag name from GetFlagResource is a file name that is joined under the
                // Common/web/img/Flags folder of the toolbar resource path.
                flagPath = Path.Combine(ToolbarEnvironment.ResourcePath, @"Common/web/img/Flags/" + flagPath);

                if (!FileHelper.FileExists(flagPath))
                {
                    continue;
                }

                // An unreadable flag throws in the Bitmap constructor before either list is
                // touched. The language is then dropped and the image indexes stay aligned with
                // _availableLanguages.
                try
                {
                    _cbSettingsLanguages.ImageList.Images.Add
                        (new Bitmap
                             (flagPath
                            )
                        );

                    _availableLanguages.Add(languageID);
                }
                catch (Exception)
                {
                }
            }

            // The stored choices are read first: filling the combos fires their bound handlers,
            // which write the first entries into AddinConfiguration.
            var updateType = AddinConfiguration.UpdateType;
            var synchronizationInterval = AddinConfiguration.SynchronizationInterval;
            var primaryOwnerOfSettings = AddinConfiguration.PrimaryOwnerOfSettings;

            // Fills all combos. Because they start empty, each one ends up at index 0, and the
            // bound handlers fire with that first entry.
            SetTextResources();

            {
                // Row counter for the language search; it matches the combo row because
                // SetTextResources adds one item per _availableLanguages entry in order.
                int curIndex = 0;

                // Defaults to the first offered language when the stored LanguageID has no flag
                // and so is not in the list.
                _cbSettingsLanguages.SelectedIndex = 0;

                foreach (ImageComboItem langItem in _cbSettingsLanguages.Items)
                {
                    // ItemValue holds the language ID as a string, set in SetTextResources, so it
                    // is converted back before comparing.
                    if (Convert.ToInt32(langItem.ItemValue) == AddinConfiguration.LanguageID)
                    {
                        _cbSettingsLanguages.SelectedIndex = curIndex;
                        break;
                    }
                    curIndex++;
                }
            }

            // Restores the stored update mode. A value outside these three cases leaves index 0,
            // so AddinConfiguration keeps the first entry written during SetTextResources.
            switch(updateType)
            {
                case ToolbarClientUpdateTypeEnum.AskFirst:
                    {
                        _cbUpdateType.SelectedIndex = 0;
                        break;
                    }
                case ToolbarClientUpdateTypeEnum.UpdateAutomatically:
                    {
                        _cbUpdateType.SelectedIndex = 1;
                        break;
                    }
                case ToolbarClientUpdateTypeEnum.NeverUpdate:
                    {
                        _cbUpdateType.SelectedIndex = 2;
                        break;
                    }
            }

            // Restores the stored interval using the same index mapping as
            // _cbExchangeConfigurationSynchronizationType_SelectedIndexChanged. Changing the index
            // re-runs that handler, which writes the value back and restarts synchronization
            // handling.
            switch (synchronizationInterval)
            {
                case ToolbarClientSynchronizationTypeEnum.NeverSynchronize:
                    {
                        _cbExchangeConfigurationSynchronizationInterval.SelectedIndex = 0;
                        break;
                    }
                case ToolbarClientSynchronizationTypeEnum.Every_10_Minutes:
                    {
                        _cbExchangeConfigurationSynchronizationInterval.SelectedIndex = 1;
                        break;
                    }
                case ToolbarClientSynchronizationTypeEnum.Every_20_Minutes:
                    {
                        _cbExchangeConfigurationSynchronizationInterval.SelectedIndex = 2;
                        break;
                    }
                case ToolbarClientSynchronizationTypeEnum.Every_30_Minutes:
                    {
                        _cbExchangeConfigurationSynchronizationInterval.SelectedIndex = 3;
                        break;
                    }
                case ToolbarClientSynchronizationTypeEnum.Every_Hour:
                    {
                        _cbExchangeConfigurationSynchronizationInterval.SelectedIndex = 4;
                        break;
                    }
                case ToolbarClientSynchronizationTypeEnum.Every_2_Hours:
                    {
                        _cbExchangeConfigurationSynchronizationInterval.SelectedIndex = 5;
                        break;
                    }
            }


            // Index 0 is Toolbar and 1 is Server, mirroring
            // _cbExchangeConfigurationPrimaryOwnerOfSettings_SelectedIndexChanged.
            switch (primaryOwnerOfSettings)
            {
                case ToolbarClientPrimaryOwnerOfSettingsEnum.Toolbar:
                    {
                        _cbExchangeConfigurationPrimaryOwnerOfSettings.SelectedIndex = 0;
                        break;
                    }
                case ToolbarClientPrimaryOwnerOfSettingsEnum.Server:
                    {
                        _cbExchangeConfigurationPrimaryOwnerOfSettings.SelectedIndex = 1;
                        break;
                    }
            }

            // Row 0 reads Yes (support public folders) and row 1 reads No, so a true disable flag
            // selects row 1. Nothing is saved here; only _btnPublicFoldersUpdate_Click writes the
            // flag back.
            _cbPublicFolders.SelectedIndex = AddinConfiguration.GetDisablePublicFolders() ? 1 : 0;

            var settingsManager =
                PellaLor.Common.Datatypes.ObjectContainer.ResolveSingleton<SettingsManager>
                    (true
                );

            string smtpAddress =
                settingsManager.CurrentSmtpAddress;

            // Permissions are looked up per account, keyed by the current SMTP address, and may
            // come back null.
            _serviceSystemSettings = AddinConfiguration.GetToolbarServiceSystemSettings(smtpAddress);

            // Runs last so that permission-based enabling and the address boxes apply on top of
            // the restored selections.
            SetSettings(_serviceSystemSettings);
        }

        /// <summary>
        /// Refreshes only for the account currently active in SettingsManager. Parsed data for any
        /// other address is ignored.
        /// </summary>
        void AddinConfiguration_OnParsedDataUpdated(string smtpAddress)
        {
            SettingsManager settingsManager =
                PellaLor.Common.Datatypes.ObjectContainer.ResolveSingleton<SettingsManager>
                    (true
                );

            string activeSmtpAddress =
                settingsManager.CurrentSmtpAddress;

            if (smtpAddress == activeSmtpAddress)
            {
                var serviceSystemSettings = AddinConfiguration.GetToolbarServiceSystemSettings(smtpAddress);

                // A null result keeps the previous permissions and controls unchanged.
                if (serviceSystemSettings != null)
                {
                    // Controls are re-applied only when there were no settings yet or
                    // ClientInitiatedUpdateAllowed differs. A change limited to the
                    // synchronization or primary-owner permissions does not refresh the view.
                    if ((_serviceSystemSettings == null) || (_serviceSystemSettings.ClientInitiatedUpdateAllowed != serviceSystemSettings.ClientInitiatedUpdateAllowed))
                    {
                        _serviceSystemSettings = serviceSystemSettings;
                        SetSettings(_serviceSystemSettings);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the permission flags to the controls, then fills the two read-only-looking
        /// address boxes. With null settings the enabled states from the designer stay as they are,
        /// but the address boxes are still refreshed.
        /// </summary>
        void SetSettings(ToolbarServiceSystemSettings serviceSystemSettings)
        {
            if (serviceSystemSettings != null)
            {
                _btnUpdate.Enabled = serviceSystemSettings.ClientInitiatedUpdateAllowed;
                _cbUpdateType.Enabled = serviceSystemSettings.ClientInitiatedUpdateAllowed;
                // The red administrator notice is shown exactly when the matching control is
                // disabled.
                _lblUpdateDisabledByAdministrator.Visible = !serviceSystemSettings.ClientInitiatedUpdateAllowed;

                _cbExchangeConfigurationSynchronizationInterval.Enabled = serviceSystemSettings.ClientSynchronizationTypeChangeAllowed;
                _lblExchangeConfigurationSynchronizationDisabledByAdministrator.Visible = !serviceSystemSettings.ClientSynchronizationTypeChangeAllowed;

                // The primary-owner combo has no administrator notice label, so it is only greyed
                // out.
                _cbExchangeConfigurationPrimaryOwnerOfSettings.Enabled = serviceSystemSettings.ClientPrimaryOwnerOfSettingsChangeAllowed;
            }

            SettingsManager settingsManager =
                PellaLor.Common.Datatypes.ObjectContainer.ResolveSingleton<SettingsManager>
                    (true
                );

            string activeSmtpAddress =
                settingsManager.CurrentSmtpAddress;

            // The primary e-mail box is disabled in the designer and only mirrors the active
            // account. A null or empty address shows as an empty box.
            if (!string.IsNullOrEmpty(activeSmtpAddress))
            {
                _txtExchangeConfigurationSynchronizationPrimaryEmailAddress.Text = activeSmtpAddress;
            }
            else
            {
                _txtExchangeConfigurationSynchronizationPrimaryEmailAddress.Text = string.Empty;
            }

            // Cleared first so that a missing or unparsable stored proxy URL leaves the box empty
            // rather than showing the previous account's value.
            _txtExchangeConfigurationSynchronizationAdministrationModuleAddress.Text = string.Empty;

            string webProxyUrl = AddinConfiguration.GetWebProxyUrl(activeSmtpAddress);

            if (!string.IsNullOrEmpty(webProxyUrl))
            {
                try
                {
                    // Only scheme, host and port are shown; path and query are dropped. Uri.Port
                    // supplies the scheme's default when none is written, so a plain http address
                    // shows with :80.
                    Uri webProxyUri = new Uri(webProxyUrl);

                    // The box is cleared above, so an invalid stored value that makes the Uri
                    // constructor throw leaves it empty.
                    string formattedAddress = string.Format(@"{0}://{1}:{2}", webProxyUri.Scheme, webProxyUri.Host, webProxyUri.Port);

                    _txtExchangeConfigurationSynchronizationAdministrationModuleAddress.Text = formattedAddress;
                }
                    // ReSharper disable EmptyGeneralCatchClause
                catch (Exception)
                    // ReSharper restore EmptyGeneralCatchClause
                {
                }
            }
        }

        #endregion

        #region Eventhandlers

        /// <summary>
        /// UpdateForm is modal to this control and disposed when closed; there is no enable check
        /// here beyond the button being disabled by SetSettings.
        /// </summary>
        private void _btnUpdate_Click(object sender, EventArgs e)
        {
            using (UpdateForm updateForm = new UpdateForm())
            {
                updateForm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Maps the combo row to an update mode, mirroring the constructor switch. An index outside
        /// 0–2, such as -1 when nothing is selected, changes no setting, but the worker call below
        /// still runs.
        /// </summary>
        private void _cbUpdateType_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (_cbUpdateType.SelectedIndex)
            {
                case 0:
                    {
                        AddinConfiguration.UpdateType = ToolbarClientUpdateTypeEnum.AskFirst;
                        break;
                    }
                case 1:
                    {
                        AddinConfiguration.UpdateType = ToolbarClientUpdateTypeEnum.UpdateAutomatically;
                        break;
                    }
                case 2:
                    {
                        AddinConfiguration.UpdateType = ToolbarClientUpdateTypeEnum.NeverUpdate;
                        break;
                    }

            }

            AddinBackgroundWorker worker =
                PellaLor.Common.Datatypes.ObjectContainer.ResolveSingleton<AddinBackgroundWorker>
                    (true
                );

            // Restarts update-check handling so that the new mode takes effect. This also happens
            // during construction and on every language change that refills this combo.
            worker.BeginUpdateCheckHandling();
        }

        /// <summary>
        /// Rows 0–5 map to never, 10, 20 and 30 minutes, one hour and two hours, in the order the
        /// resource entries are listed. Any other index leaves the stored interval unchanged.
        /// </summary>
        private void _cbExchangeConfigurationSynchronizationType_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (_cbExchangeConfigurationSynchronizationInterval.SelectedIndex)
            {
                case 0:
                    {
                        AddinConfiguration.SynchronizationInterval = ToolbarClientSynchronizationTypeEnum.NeverSynchronize;
                        break;
                    }
                case 1:
                    {
                        AddinConfiguration.SynchronizationInterval = ToolbarClientSynchronizationTypeEnum.Every_10_Minutes;
                        break;
                    }
                case 2:
                    {
                        AddinConfiguration.SynchronizationInterval = ToolbarClientSynchronizationTypeEnum.Every_20_Minutes;
                        break;
                    }
                case 3:
                    {
                        AddinConfiguration.SynchronizationInterval = ToolbarClientSynchronizationTypeEnum.Every_30_Minutes;
                        break;
                    }
                case 4:
                    {
                        AddinConfiguration.SynchronizationInterval = ToolbarClientSynchronizationTypeEnum.Every_Hour;
                        break;
                    }
                case 5:
                    {
                        AddinConfiguration.SynchronizationInterval = ToolbarClientSynchronizationTypeEnum.Every_2_Hours;
                        break;
                    }
            }

            AddinBackgroundWorker worker =
                PellaLor.Common.Datatypes.ObjectContainer.ResolveSingleton<AddinBackgroundWorker>
                    (true
                );

            // Restarts periodic synchronization with the interval just stored.
            worker.BeginSettingsSynchronizationHandling();
        }

        /// <summary>
        /// Saves the administration module address for the active account, flags a forced
        /// synchronization and runs it behind a modal busy dialog. The button stays disabled for
        /// the whole run so that the click cannot start a second run.
        /// </summary>
        private void _btnSynchronizeNow_Click(object sender, EventArgs e)
        {
            _btnSynchronizeNow.Enabled = false;

            AddinBackgroundWorker worker =
                PellaLor.Common.Datatypes.ObjectContainer.ResolveSingleton<AddinBackgroundWorker>
                    (true
                );

            using (var busyForm =
                new BusyForm
                ()
                  )
            {
                var settingsManager =
                    PellaLor.Common.Datatypes.ObjectContainer.ResolveSingleton<SettingsManager>
                        (true
                    );

                string activeSmtpAddress =
                    settingsManager.CurrentSmtpAddress;

                // An empty box clears any per-account proxy override by storing null.
                string webProxyUrl = _txtExchangeConfigurationSynchronizationAdministrationModuleAddress.Text.Trim();

                if (string.IsNullOrEmpty(webProxyUrl))
                {
                    AddinConfiguration.SetWebProxyUrl(activeSmtpAddress, null);
                }
                else
                {
                    // The text must parse as an absolute URI; otherwise nothing is stored or
                    // synchronized.
                    Uri webProxyUri;

                    if (!Uri.TryCreate(webProxyUrl, UriKind.Absolute, out webProxyUri))
                    {
                        _btnSynchronizeNow.Enabled = true;
                        return;
                    }

                    // Normalizes the parsed URI before comparing it with the server-provided
                    // value, so that equivalent spellings compare equal.
                    webProxyUrl = UserOutlookToolbarConfigurationMailHandler
                                   .FormatWebProxyUrl
                                   (webProxyUri
                                   );

                    var toolbarServiceSystemSettings = AddinConfiguration.GetToolbarServiceSystemSettings(activeSmtpAddress);

                    // An override is stored only when it differs, ignoring case, from the
                    // ToolbarWebProxyUrl in the server settings, or when no server settings exist.
                    // Entering the server's own address stores null instead of a duplicate.
                    if ((toolbarServiceSystemSettings == null) || !PellaLor.Common.Functions.StringCompareIgnoreCase(webProxyUrl, toolbarServiceSystemSettings.ToolbarWebProxyUrl))
                    {
                        AddinConfiguration.SetWebProxyUrl(activeSmtpAddress, webProxyUrl);
                    }
                    else
                    {
                        AddinConfiguration.SetWebProxyUrl(activeSmtpAddress, null);
                    }
                }

                // Set for the active account before the dialog opens, so that the synchronization
                // run below sees the request.
                AddinConfiguration.SetForcedSynchronization(activeSmtpAddress, true);

                busyForm.PaintBorder = true;

                busyForm.WaitText = AddinModuleTextResources.GetText
                                        (LanguageID,
                                         AddinModuleTextResources.PleaseWait
                                        ) + @"...";

                // The dialog is prepared and its work assigned before ShowDialog, which blocks
                // this handler until the callback closes the form.
                busyForm.Start();
                busyForm.WorkCallback = delegate
                                          {
                                              // Periodic handling is stopped first so that it
                                              // cannot overlap the manual run, and restarted
                                              // afterwards; there is a one-second pause between
                                              // stopping and performing.
                                              worker.EndSettingsSynchronizationHandling();

                                              Thread.Sleep(1000);

                                              worker.PerformSettingsSynchronization();

                                              worker.BeginSettingsSynchronizationHandling();

                                              // The callback touches busyForm only through
                                              // ControlsHelper.SyncInvoke. Closing the form ends
                                              // ShowDialog and lets the button be re-enabled.
                                              ControlsHelper.SyncInvoke
                                                  (busyForm,
                                                   delegate
                                                       {
                                                           busyForm.Stop();
                                                           busyForm.Close();
                                                       }
                                                  );
                                          };

                busyForm.ShowDialog(this);
            }

            _btnSynchronizeNow.Enabled = true;
        }

        /// <summary>
        /// Removes the subscription made in the constructor so that the configuration event no
        /// longer holds a reference to a disposed page. The disposing flag is not consulted.
        /// </summary>
        private void OnDispose(bool disposing)
        {
            AddinConfiguration.OnParsedDataUpdated -= AddinConfiguration_OnParsedDataUpdated;
        }

        /// <summary>
        /// Writes the owner immediately: row 0 is Toolbar and row 1 is Server. No worker handling
        /// is restarted for this setting.
        /// </summary>
        private void _cbExchangeConfigurationPrimaryOwnerOfSettings_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (_cbExchangeConfigurationPrimaryOwnerOfSettings.SelectedIndex)
            {
                case 0:
                    {
                        AddinConfiguration.PrimaryOwnerOfSettings = ToolbarClientPrimaryOwnerOfSettingsEnum.Toolbar;
                        break;
                    }
                case 1:
                    {
                        AddinConfiguration.PrimaryOwnerOfSettings = ToolbarClientPrimaryOwnerOfSettingsEnum.Server;
                        break;
                    }
            }
        }

        /// <summary>
        /// Applies the chosen language both to the stored configuration and to the running
        /// environment. The latter presumably raises OnLanguageIDChanged on open controls, which
        /// relabels this page.
        /// </summary>
        private void _btnLanguageUpdate_Click(object sender, EventArgs e)
        {
            if (_cbSettingsLanguages.SelectedItem is ImageComboItem)
            {
                // ItemValue holds the language ID as text (see SetTextResources), so it is
                // converted back to an int.
                int languageID =
                    Convert.ToInt32
                        ((_cbSettingsLanguages.SelectedItem as ImageComboItem).
                             ItemValue
                        );

                AddinConfiguration.LanguageID = languageID;
                ToolbarEnvironment.LanguageID = languageID;
            }
        }

        /// <summary>
        /// Saves the public-folder flag only when it differs from the stored one. The on-screen
        /// note states the change needs an Outlook restart.
        /// </summary>
        private void _btnPublicFoldersUpdate_Click
            (object sender,
             EventArgs e
            )
        {
            bool disablePublicFolders =
                AddinConfiguration.GetDisablePublicFolders();

            // Row 0 is Yes (support) and row 1 is No, so any row other than 0 means disable.
            bool newDisablePublicFolders =
                (_cbPublicFolders.SelectedIndex == 0 ? false : true);

            if (disablePublicFolders != newDisablePublicFolders)
            {
                AddinConfiguration.SetDisablePublicFolders
                    (newDisablePublicFolders
                    );
            }
        }

        #endregion

        /// <summary>
        /// Layout is suspended across the relabeling and the combo refills so that the page lays
        /// out once.
        /// </summary>
        protected override void OnLanguageIDChanged
            (int newLanguageID)
        {
            SuspendLayout();

            base.OnLanguageIDChanged(newLanguageID);

            // The explicit newLanguageID is passed rather than relying on the LanguageID property
            // having been updated by the base call.
            SetTextResources(newLanguageID);

            ResumeLayout();
        }

        #region Private functions

        private void SetTextResources()
        {
            SetTextResources(LanguageID);
        }

        /// <summary>
        /// Relabels every control in languageID and rebuilds each combo's entries in that language.
        /// Each rebuild keeps the selected row rather than the value, which works because entry
        /// order is the same in every language. Setting the row back can raise
        /// SelectedIndexChanged, so the update and interval handlers may write the same value again
        /// and restart worker handling.
        /// </summary>
        private void SetTextResources(int languageID)
        {
            _grbSettings.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDSettings);

            _lblSoftwareUpdateHeader.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDSoftwareUpdates);
            _lblChooseHowYouWantProductNameToUpdate.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDChooseHowYouWantProductNameToUpdate);
            _lblCurrentVersion.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDCurrentVersion);
            _btnUpdate.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDUpdate);
            _lblUpdateDisabledByAdministrator.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDThisOptionHasBeenDisabledByTheSystemAdministrator);
            // Hidden here; SetSettings is what shows these notices from the permission flags.
            _lblUpdateDisabledByAdministrator.Visible = false;

            _lblExchangeConfigurationSynchronization.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDExchangeConfigurationSynchronization);
            _lblExchangeConfigurationSynchronizationDescription.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDTheProductNamePeriodicallySynchronizesDataWithTheExchangeServer);
            _lblExchangeConfigurationSynchronizationHowOften.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDChooseHowYouWantProductNameToSynchronize);
            _lblExchangeConfigurationSynchronizationDisabledByAdministrator.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDThisOptionHasBeenDisabledByTheSystemAdministrator);
            _lblExchangeConfigurationSynchronizationDisabledByAdministrator.Visible = false;

            _lblExchangeConfigurationPrimaryOwnerOfSettings.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDPrimaryOwnerOfSettings);

            _lblExchangeConfigurationSynchronizationPrimaryEmailAddress.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDPrimaryEmailAddress);
            _lblExchangeConfigurationSynchronizationAdministrationModuleAddress.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDAdministrationModuleAddress);

            _lblSettingsLanguageChooseTheLanguage.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDChooseTheLanguageDisplayedByProductName);
            _lblSoftwareLanguageHeader.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDLanguage);
            _btnLanguageUpdate.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDUpdate);

            _btnSynchronizeNow.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDSynchronizeNow);

            _btnPublicFoldersUpdate.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDUpdate);
            _lblPublicFoldersRequiresRestartOfOutlook.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDRequiresRestartOfOutlookToTakeEffect);

            //First reset the contents of the comboBox and save the
            //previous selected index for reassigning it after repopulation of the combobox
            int selectedIndex = 0;

            // On first fill the combo is empty and the saved row stays 0, which is how
            // construction ends up selecting the first entry.
            if
                (_cbSettingsLanguages.Items.Count != 0
                )
            {
                selectedIndex = _cbSettingsLanguages.SelectedIndex;
                _cbSettingsLanguages.Items.Clear();
            }

            int curPos = 0;

            string translatedEntryString;

            foreach (int langID in _availableLanguages)
            {
                // Each entry pairs the language's name from the first call, which passes langID
                // for both arguments, with its name in the display language in parentheses. For
                // example, with German as the display language, an English row would show its own
                // name followed by the German name for English.
                translatedEntryString = TextResource.GetLanguageNameTranslated(langID, (TextResource.LCIDEnum)langID)
                         + " ("
                         + TextResource.GetLanguageNameTranslated(languageID, (TextResource.LCIDEnum)langID)
                         + ")";

                // curPos is the image index into the combo's ImageList; it equals the position in
                // _availableLanguages because both lists were filled together in the constructor.
                var comboLangEntry =
                    new ImageComboItem
                        (translatedEntryString,
                         curPos
                        );

                comboLangEntry.ItemValue = langID.ToString();

                _cbSettingsLanguages.Items.Add
                    (comboLangEntry
                    );

                curPos++;
            }

            _cbSettingsLanguages.SelectedIndex =
                selectedIndex;

            //First reset the contents of the comboBox and save the
            //previous selected index for reassigning it after repopulation of the combobox
            selectedIndex = 0;

            if
                (_cbUpdateType.Items.Count != 0
                )
            {
                selectedIndex = _cbUpdateType.SelectedIndex;
                _cbUpdateType.Items.Clear();
            }

            // Entry order from this multi-entry resource must match the three update modes in the
            // constructor switch and _cbUpdateType_SelectedIndexChanged.
            foreach
                (string translatedString in
                     AddinModuleTextResources.GetMultipleEntryText
                     (languageID,
                      39
                     )
                )
            {
                _cbUpdateType.Items.Add
                    (translatedString
                    );
            }

            _cbUpdateType.SelectedIndex =
                selectedIndex;

            //First reset the contents of the comboBox and save the
            //previous selected index for reassigning it after repopulation of the combobox
            selectedIndex = 0;

            if
                (_cbExchangeConfigurationSynchronizationInterval.Items.Count != 0
                )
            {
                selectedIndex = _cbExchangeConfigurationSynchronizationInterval.SelectedIndex;
                _cbExchangeConfigurationSynchronizationInterval.Items.Clear();
            }

            // Entry order must match the six intervals in the constructor switch and
            // _cbExchangeConfigurationSynchronizationType_SelectedIndexChanged.
            foreach
                (string translatedString in
                     AddinModuleTextResources.GetMultipleEntryText
                     (languageID,
                      45
                     )
                )
            {
                _cbExchangeConfigurationSynchronizationInterval.Items.Add
                    (translatedString
                    );
            }

            _cbExchangeConfigurationSynchronizationInterval.SelectedIndex =
                selectedIndex;

            //First reset the contents of the comboBox and save the
            //previous selected index for reassigning it after repopulation of the combobox
            selectedIndex = 0;

            if
                (_cbExchangeConfigurationPrimaryOwnerOfSettings.Items.Count != 0
                )
            {
                selectedIndex = _cbExchangeConfigurationPrimaryOwnerOfSettings.SelectedIndex;
                _cbExchangeConfigurationPrimaryOwnerOfSettings.Items.Clear();
            }

            // Entry order must match Toolbar, then Server.
            foreach
                (string translatedString in
                     AddinModuleTextResources.GetMultipleEntryText
                     (languageID,
                      47
                     )
                )
            {
                _cbExchangeConfigurationPrimaryOwnerOfSettings.Items.Add
                    (translatedString
                    );
            }

            _cbExchangeConfigurationPrimaryOwnerOfSettings.SelectedIndex =
                selectedIndex;

            selectedIndex = 0;

            if
                (_cbPublicFolders.Items.Count != 0
                )
            {
                selectedIndex = _cbPublicFolders.SelectedIndex;
                _cbPublicFolders.Items.Clear();
            }

            // Yes must stay first and No second: the constructor and _btnPublicFoldersUpdate_Click
            // treat row 0 as supporting public folders.
            _cbPublicFolders.Items.Add
                (CommonPhrases.GetText(languageID, CommonPhrases.ResourceFields.YesPhrase)
                );

            _cbPublicFolders.Items.Add
                (CommonPhrases.GetText(languageID, CommonPhrases.ResourceFields.NoPhrase)
                );

            _cbPublicFolders.SelectedIndex =
                selectedIndex;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Disposing the container also disposes the ComponentDisposer registered in the
        /// constructor.
        /// </summary>
        protected override void Dispose
            (bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._grbSettings = new PellaLor.Common.Windows.Controls.OutlookGroupBox(this.components);
            this.roundedPanel1 = new PellaLor.Common.Windows.Controls.RoundedPanel();
            this._cbPublicFolders = new System.Windows.Forms.ComboBox();
            this._lblSettingsPublicFoldersSupported = new System.Windows.Forms.Label();
            this._btnPublicFoldersUpdate = new PellaLor.Common.Windows.Controls.GlassButton();
            this._lblPublicFoldersSupportHeader = new System.Windows.Forms.Label();
            this._picPublicFoldersIcon = new System.Windows.Forms.PictureBox();
            this._panelLanguage = new PellaLor.Common.Windows.Controls.RoundedPanel();
            this._lblSettingsLanguageChooseTheLanguage = new System.Windows.Forms.Label();
            this._cbSettingsLanguages = new PellaLor.Exchange.Toolbar.Outlook.UI.ImageCombo();
            this._btnLanguageUpdate = new PellaLor.Common.Windows.Controls.GlassButton();
            this._lblSoftwareLanguageHeader = new System.Windows.Forms.Label();
            this._picLanguageIcon = new System.Windows.Forms.PictureBox();
            this._panelSynchronization = new PellaLor.Common.Windows.Controls.RoundedPanel();
            this._txtExchangeConfigurationSynchronizationAdministrationModuleAddress = new System.Windows.Forms.TextBox();
            this._txtExchangeConfigurationSynchronizationPrimaryEmailAddress = new System.Windows.Forms.TextBox();
            this._lblExchangeConfigurationSynchronizationDisabledByAdministrator = new System.Windows.Forms.Label();
            this._lblExchangeConfigurationSynchronizationAdministrationModuleAddress = new System.Windows.Forms.Label();
            this._cbExchangeConfigurationPrimaryOwnerOfSettings = new System.Windows.Forms.ComboBox();
            this._cbExchangeConfigurationSynchronizationInterval = new System.Windows.Forms.ComboBox();
            this._lblExchangeConfigurationSynchronizationPrimaryEmailAddress = new System.Windows.Forms.Label();
            this._lblExchangeConfigurationPrimaryOwnerOfSettings = new System.Windows.Forms.Label();
            this._lblExchangeConfigurationSynchronizationHowOften = new System.Windows.Forms.Label();
            this._btnSynchronizeNow = new PellaLor.Common.Windows.Controls.GlassButton();
            this._lblExchangeConfigurationSynchronizationDescription = new System.Windows.Forms.Label();
            this._lblExchangeConfigurationSynchronization = new System.Windows.Forms.Label();
            this._picExchangeConfigSynchronization = new System.Windows.Forms.PictureBox();
            this._pnlUpdate = new PellaLor.Common.Windows.Controls.RoundedPanel();
            this._lblUpdateDisabledByAdministrator = new System.Windows.Forms.Label();
            this._lblChooseHowYouWantProductNameToUpdate = new System.Windows.Forms.Label();
            this._cbUpdateType = new System.Windows.Forms.ComboBox();
            this._btnUpdate = new PellaLor.Common.Windows.Controls.GlassButton();
            this._lblCurrentVersion = new System.Windows.Forms.Label();
            this._lblSoftwareUpdateHeader = new System.Windows.Forms.Label();
            this._picUpdateIcon = new System.Windows.Forms.PictureBox();
            this._lblPublicFoldersRequiresRestartOfOutlook = new System.Windows.Forms.Label();
            this._grbSettings.SuspendLayout();
            this.roundedPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._picPublicFoldersIcon)).BeginInit();
            this._panelLanguage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._picLanguageIcon)).BeginInit();
            this._panelSynchronization.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._picExchangeConfigSynchronization)).BeginInit();
            this._pnlUpdate.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._picUpdateIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // _grbSettings
            // 
            this._grbSettings.AutoScrollMinSize = new System.Drawing.Size(600, 345);
            this._grbSettings.BackColor = System.Drawing.Color.Transparent;
            this._grbSettings.Controls.Add(this.roundedPanel1);
            this._grbSettings.Controls.Add(this._panelLanguage);
            this._grbSettings.Controls.Add(this._panelSynchronization);
            this._grbSettings.Controls.Add(this._pnlUpdate);
            this._grbSettings.AutoScroll = true;
            this._grbSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this._grbSettings.Icon = null;
            this._grbSettings.Image = null;
            this._grbSettings.IsTransparent = false;
            this._grbSettings.LineColor = System.Drawing.SystemColors.Highlight;
            this._grbSettings.Location = new System.Drawing.Point(0, 0);
            this._grbSettings.Name = "_grbSettings";
            this._grbSettings.Padding = new System.Windows.Forms.Padding(4, 22, 4, 4);
            this._grbSettings.Size = new System.Drawing.Size(662, 597);
            this._grbSettings.TabIndex = 0;
            this._grbSettings.Text = "Settings";
            // 
            // roundedPanel1
            // 
            this.roundedPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.roundedPanel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(229)))), ((int)(((byte)(216)))));
            this.roundedPanel1.BorderColor = System.Drawing.Color.White;
            this.roundedPanel1.Controls.Add(this._lblPublicFoldersRequiresRestartOfOutlook);
            this.roundedPanel1.Controls.Add(this._cbPublicFolders);
            this.roundedPanel1.Controls.Add(this._lblSettingsPublicFoldersSupported);
            this.roundedPanel1.Controls.Add(this._btnPublicFoldersUpdate);
            this.roundedPanel1.Controls.Add(this._lblPublicFoldersSupportHeader);
            this.roundedPanel1.Controls.Add(this._picPublicFoldersIcon);
            this.roundedPanel1.Edge = 14;
            this.roundedPanel1.Location = new System.Drawing.Point(7, 251);
            this.roundedPanel1.Name = "roundedPanel1";
            this.roundedPanel1.Padding = new System.Windows.Forms.Padding(5);
            this.roundedPanel1.PenWidth = 2F;
            this.roundedPanel1.Size = new System.Drawing.Size(648, 91);
            this.roundedPanel1.TabIndex = 3;
            // 
            // _cbPublicFolders
            // 
            this._cbPublicFolders.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._cbPublicFolders.FormattingEnabled = true;
            this._cbPublicFolders.Location = new System.Drawing.Point(450, 32);
            this._cbPublicFolders.Name = "_cbPublicFolders";
            this._cbPublicFolders.Size = new System.Drawing.Size(190, 21);
            this._cbPublicFolders.TabIndex = 7;
            // 
            // _lblSettingsPublicFoldersSupported
            // 
            this._lblSettingsPublicFoldersSupported.AutoSize = true;
            this._lblSettingsPublicFoldersSupported.Location = new System.Drawing.Point(61, 35);
            this._lblSettingsPublicFoldersSupported.Name = "_lblSettingsPublicFoldersSupported";
            this._lblSettingsPublicFoldersSupported.Size = new System.Drawing.Size(320, 13);
            this._lblSettingsPublicFoldersSupported.TabIndex = 6;
            this._lblSettingsPublicFoldersSupported.Text = "Support Exchange Public Folders (may slow down Outlook startup)";
            // 
            // _btnPublicFoldersUpdate
            // 
            this._btnPublicFoldersUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnPublicFoldersUpdate.BackColor = System.Drawing.Color.LightGray;
            this._btnPublicFoldersUpdate.ForeColor = System.Drawing.Color.Black;
            this._btnPublicFoldersUpdate.Location = new System.Drawing.Point(565, 59);
            this._btnPublicFoldersUpdate.Name = "_btnPublicFoldersUpdate";
            this._btnPublicFoldersUpdate.Size = new System.Drawing.Size(75, 23);
            this._btnPublicFoldersUpdate.TabIndex = 1;
            this._btnPublicFoldersUpdate.Text = "Update";
            this._btnPublicFoldersUpdate.Click += new System.EventHandler(this._btnPublicFoldersUpdate_Click);
            // 
            // _lblPublicFoldersSupportHeader
            // 
            this._lblPublicFoldersSupportHeader.AutoSize = true;
            this._lblPublicFoldersSupportHeader.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblPublicFoldersSupportHeader.Location = new System.Drawing.Point(60, 13);
            this._lblPublicFoldersSupportHeader.Name = "_lblPublicFoldersSupportHeader";
            this._lblPublicFoldersSupportHeader.Size = new System.Drawing.Size(109, 16);
            this._lblPublicFoldersSupportHeader.TabIndex = 1;
            this._lblPublicFoldersSupportHeader.Text = "Public Folders";
            // 
            // _picPublicFoldersIcon
            // 
            this._picPublicFoldersIcon.Location = new System.Drawing.Point(8, 8);
            this._picPublicFoldersIcon.Name = "_picPublicFoldersIcon";
            this._picPublicFoldersIcon.Size = new System.Drawing.Size(45, 45);
            this._picPublicFoldersIcon.TabIndex = 0;
            this._picPublicFoldersIcon.TabStop = false;
            // 
            // _panelLanguage
            // 
            this._panelLanguage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._panelLanguage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(229)))), ((int)(((byte)(216)))));
            this._panelLanguage.BorderColor = System.Drawing.Color.White;
            this._panelLanguage.Controls.Add(this._lblSettingsLanguageChooseTheLanguage);
            this._panelLanguage.Controls.Add(this._cbSettingsLanguages);
            this._panelLanguage.Controls.Add(this._btnLanguageUpdate);
            this._panelLanguage.Controls.Add(this._lblSoftwareLanguageHeader);
            this._panelLanguage.Controls.Add(this._picLanguageIcon);
            this._panelLanguage.Edge = 14;
            this._panelLanguage.Location = new System.Drawing.Point(7, 152);
            this._panelLanguage.Name = "_panelLanguage";
            this._panelLanguage.Padding = new System.Windows.Forms.Padding(5);
            this._panelLanguage.PenWidth = 2F;
            this._panelLanguage.Size = new System.Drawing.Size(648, 91);
            this._panelLanguage.TabIndex = 2;
            // 
            // _lblSettingsLanguageChooseTheLanguage
            // 
            this._lblSettingsLanguageChooseTheLanguage.AutoSize = true;
            this._lblSettingsLanguageChooseTheLanguage.Location = new System.Drawing.Point(61, 35);
            this._lblSettingsLanguageChooseTheLanguage.Name = "_lblSettingsLanguageChooseTheLanguage";
            this._lblSettingsLanguageChooseTheLanguage.Size = new System.Drawing.Size(260, 13);
            this._lblSettingsLanguageChooseTheLanguage.TabIndex = 6;
            this._lblSettingsLanguageChooseTheLanguage.Text = "Choose the language displayed by |PRODUCTNAME|";
            // 
            // _cbSettingsLanguages
            // 
            this._cbSettingsLanguages.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._cbSettingsLanguages.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this._cbSettingsLanguages.FormattingEnabled = true;
            this._cbSettingsLanguages.Location = new System.Drawing.Point(450, 32);
            this._cbSettingsLanguages.Name = "_cbSettingsLanguages";
            this._cbSettingsLanguages.Size = new System.Drawing.Size(190, 21);
            this._cbSettingsLanguages.TabIndex = 2;
            // 
            // _btnLanguageUpdate
            // 
            this._btnLanguageUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnLanguageUpdate.BackColor = System.Drawing.Color.LightGray;
            this._btnLanguageUpdate.ForeColor = System.Drawing.Color.Black;
            this._btnLanguageUpdate.Location = new System.Drawing.Point(565, 59);
            this._btnLanguageUpdate.Name = "_btnLanguageUpdate";
            this._btnLanguageUpdate.Size = new System.Drawing.Size(75, 23);
            this._btnLanguageUpdate.TabIndex = 1;
            this._btnLanguageUpdate.Text = "Update";
            this._btnLanguageUpdate.Click += new System.EventHandler(this._btnLanguageUpdate_Click);
            // 
            // _lblSoftwareLanguageHeader
            // 
            this._lblSoftwareLanguageHeader.AutoSize = true;
            this._lblSoftwareLanguageHeader.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblSoftwareLanguageHeader.Location = new System.Drawing.Point(60, 13);
            this._lblSoftwareLanguageHeader.Name = "_lblSoftwareLanguageHeader";
            this._lblSoftwareLanguageHeader.Size = new System.Drawing.Size(79, 16);
            this._lblSoftwareLanguageHeader.TabIndex = 1;
            this._lblSoftwareLanguageHeader.Text = "Language";
            // 
            // _picLanguageIcon
            // 
            this._picLanguageIcon.Location = new System.Drawing.Point(8, 8);
            this._picLanguageIcon.Name = "_picLanguageIcon";
            this._picLanguageIcon.Size = new System.Drawing.Size(45, 45);
            this._picLanguageIcon.TabIndex = 0;
            this._picLanguageIcon.TabStop = false;
            // 
            // _panelSynchronization
            // 
            this._panelSynchronization.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._panelSynchronization.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(229)))), ((int)(((byte)(216)))));
            this._panelSynchronization.BorderColor = System.Drawing.Color.White;
            this._panelSynchronization.Controls.Add(this._txtExchangeConfigurationSynchronizationAdministrationModuleAddress);
            this._panelSynchronization.Controls.Add(this._txtExchangeConfigurationSynchronizationPrimaryEmailAddress);
            this._panelSynchronization.Controls.Add(this._lblExchangeConfigurationSynchronizationDisabledByAdministrator);
            this._panelSynchronization.Controls.Add(this._lblExchangeConfigurationSynchronizationAdministrationModuleAddress);
            this._panelSynchronization.Controls.Add(this._cbExchangeConfigurationPrimaryOwnerOfSettings);
            this._panelSynchronization.Controls.Add(this._cbExchangeConfigurationSynchronizationInterval);
            this._panelSynchronization.Controls.Add(this._lblExchangeConfigurationSynchronizationPrimaryEmailAddress);
            this._panelSynchronization.Controls.Add(this._lblExchangeConfigurationPrimaryOwnerOfSettings);
            this._panelSynchronization.Controls.Add(this._lblExchangeConfigurationSynchronizationHowOften);
            this._panelSynchronization.Controls.Add(this._btnSynchronizeNow);
            this._panelSynchronization.Controls.Add(this._lblExchangeConfigurationSynchronizationDescription);
            this._panelSynchronization.Controls.Add(this._lblExchangeConfigurationSynchronization);
            this._panelSynchronization.Controls.Add(this._picExchangeConfigSynchronization);
            this._panelSynchronization.Edge = 14;
            this._panelSynchronization.Location = new System.Drawing.Point(7, 351);
            this._panelSynchronization.Name = "_panelSynchronization";
            this._panelSynchronization.Padding = new System.Windows.Forms.Padding(5);
            this._panelSynchronization.PenWidth = 2F;
            this._panelSynchronization.Size = new System.Drawing.Size(648, 234);
            this._panelSynchronization.TabIndex = 1;
            // 
            // _txtExchangeConfigurationSynchronizationAdministrationModuleAddress
            // 
            this._txtExchangeConfigurationSynchronizationAdministrationModuleAddress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._txtExchangeConfigurationSynchronizationAdministrationModuleAddress.Location = new System.Drawing.Point(450, 95);
            this._txtExchangeConfigurationSynchronizationAdministrationModuleAddress.Name = "_txtExchangeConfigurationSynchronizationAdministrationModuleAddress";
            this._txtExchangeConfigurationSynchronizationAdministrationModuleAddress.Size = new System.Drawing.Size(190, 20);
            this._txtExchangeConfigurationSynchronizationAdministrationModuleAddress.TabIndex = 7;
            // 
            // _txtExchangeConfigurationSynchronizationPrimaryEmailAddress
            // 
            this._txtExchangeConfigurationSynchronizationPrimaryEmailAddress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._txtExchangeConfigurationSynchronizationPrimaryEmailAddress.Enabled = false;
            this._txtExchangeConfigurationSynchronizationPrimaryEmailAddress.Location = new System.Drawing.Point(450, 63);
            this._txtExchangeConfigurationSynchronizationPrimaryEmailAddress.Name = "_txtExchangeConfigurationSynchronizationPrimaryEmailAddress";
            this._txtExchangeConfigurationSynchronizationPrimaryEmailAddress.Size = new System.Drawing.Size(190, 20);
            this._txtExchangeConfigurationSynchronizationPrimaryEmailAddress.TabIndex = 7;
            // 
            // _lblExchangeConfigurationSynchronizationDisabledByAdministrator
            // 
            this._lblExchangeConfigurationSynchronizationDisabledByAdministrator.AutoSize = true;
            this._lblExchangeConfigurationSynchronizationDisabledByAdministrator.ForeColor = System.Drawing.Color.Firebrick;
            this._lblExchangeConfigurationSynchronizationDisabledByAdministrator.Location = new System.Drawing.Point(63, 198);
            this._lblExchangeConfigurationSynchronizationDisabledByAdministrator.Name = "_lblExchangeConfigurationSynchronizationDisabledByAdministrator";
            this._lblExchangeConfigurationSynchronizationDisabledByAdministrator.Size = new System.Drawing.Size(277, 13);
            this._lblExchangeConfigurationSynchronizationDisabledByAdministrator.TabIndex = 6;
            this._lblExchangeConfigurationSynchronizationDisabledByAdministrator.Text = "This option has been disabled by the system administrator";
            // 
            // _lblExchangeConfigurationSynchronizationAdministrationModuleAddress
            // 
            this._lblExchangeConfigurationSynchronizationAdministrationModuleAddress.AutoSize = true;
            this._lblExchangeConfigurationSynchronizationAdministrationModuleAddress.Location = new System.Drawing.Point(63, 95);
            this._lblExchangeConfigurationSynchronizationAdministrationModuleAddress.Name = "_lblExchangeConfigurationSynchronizationAdministrationModuleAddress";
            this._lblExchangeConfigurationSynchronizationAdministrationModuleAddress.Size = new System.Drawing.Size(150, 13);
            this._lblExchangeConfigurationSynchronizationAdministrationModuleAddress.TabIndex = 3;
            this._lblExchangeConfigurationSynchronizationAdministrationModuleAddress.Text = "Administration Module address";
            // 
            // _cbExchangeConfigurationPrimaryOwnerOfSettings
            // 
            this._cbExchangeConfigurationPrimaryOwnerOfSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._cbExchangeConfigurationPrimaryOwnerOfSettings.FormattingEnabled = true;
            this._cbExchangeConfigurationPrimaryOwnerOfSettings.Location = new System.Drawing.Point(450, 160);
            this._cbExchangeConfigurationPrimaryOwnerOfSettings.Name = "_cbExchangeConfigurationPrimaryOwnerOfSettings";
            this._cbExchangeConfigurationPrimaryOwnerOfSettings.Size = new System.Drawing.Size(190, 21);
            this._cbExchangeConfigurationPrimaryOwnerOfSettings.TabIndex = 0;
            this._cbExchangeConfigurationPrimaryOwnerOfSettings.SelectedIndexChanged += new System.EventHandler(this._cbExchangeConfigurationPrimaryOwnerOfSettings_SelectedIndexChanged);
            // 
            // _cbExchangeConfigurationSynchronizationInterval
            // 
            this._cbExchangeConfigurationSynchronizationInterval.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._cbExchangeConfigurationSynchronizationInterval.FormattingEnabled = true;
            this._cbExchangeConfigurationSynchronizationInterval.Location = new System.Drawing.Point(450, 127);
            this._cbExchangeConfigurationSynchronizationInterval.Name = "_cbExchangeConfigurationSynchronizationInterval";
            this._cbExchangeConfigurationSynchronizationInterval.Size = new System.Drawing.Size(190, 21);
            this._cbExchangeConfigurationSynchronizationInterval.TabIndex = 0;
            this._cbExchangeConfigurationSynchronizationInterval.SelectedIndexChanged += new System.EventHandler(this._cbExchangeConfigurationSynchronizationType_SelectedIndexChanged);
            // 
            // _lblExchangeConfigurationSynchronizationPrimaryEmailAddress
            // 
            this._lblExchangeConfigurationSynchronizationPrimaryEmailAddress.AutoSize = true;
            this._lblExchangeConfigurationSynchronizationPrimaryEmailAddress.Location = new System.Drawing.Point(63, 63);
            this._lblExchangeConfigurationSynchronizationPrimaryEmailAddress.Name = "_lblExchangeConfigurationSynchronizationPrimaryEmailAddress";
            this._lblExchangeConfigurationSynchronizationPrimaryEmailAddress.Size = new System.Drawing.Size(111, 13);
            this._lblExchangeConfigurationSynchronizationPrimaryEmailAddress.TabIndex = 3;
            this._lblExchangeConfigurationSynchronizationPrimaryEmailAddress.Text = "Primary e-mail address";
            // 
            // _lblExchangeConfigurationPrimaryOwnerOfSettings
            // 
            this._lblExchangeConfigurationPrimaryOwnerOfSettings.AutoSize = true;
            this._lblExchangeConfigurationPrimaryOwnerOfSettings.Location = new System.Drawing.Point(63, 164);
            this._lblExchangeConfigurationPrimaryOwnerOfSettings.Name = "_lblExchangeConfigurationPrimaryOwnerOfSettings";
            this._lblExchangeConfigurationPrimaryOwnerOfSettings.Size = new System.Drawing.Size(124, 13);
            this._lblExchangeConfigurationPrimaryOwnerOfSettings.TabIndex = 3;
            this._lblExchangeConfigurationPrimaryOwnerOfSettings.Text = "Primary owner of settings";
            // 
            // _lblExchangeConfigurationSynchronizationHowOften
            // 
            this._lblExchangeConfigurationSynchronizationHowOften.AutoSize = true;
            this._lblExchangeConfigurationSynchronizationHowOften.Location = new System.Drawing.Point(63, 130);
            this._lblExchangeConfigurationSynchronizationHowOften.Name = "_lblExchangeConfigurationSynchronizationHowOften";
            this._lblExchangeConfigurationSynchronizationHowOften.Size = new System.Drawing.Size(274, 13);
            this._lblExchangeConfigurationSynchronizationHowOften.TabIndex = 3;
            this._lblExchangeConfigurationSynchronizationHowOften.Text = "Choose how you want |PRODUCTNAME| to synchronize";
            // 
            // _btnSynchronizeNow
            // 
            this._btnSynchronizeNow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnSynchronizeNow.BackColor = System.Drawing.Color.LightGray;
            this._btnSynchronizeNow.ForeColor = System.Drawing.Color.Black;
            this._btnSynchronizeNow.Location = new System.Drawing.Point(532, 190);
            this._btnSynchronizeNow.Name = "_btnSynchronizeNow";
            this._btnSynchronizeNow.Size = new System.Drawing.Size(108, 23);
            this._btnSynchronizeNow.TabIndex = 1;
            this._btnSynchronizeNow.Text = "Synchronize now";
            this._btnSynchronizeNow.Click += new System.EventHandler(this._btnSynchronizeNow_Click);
            // 
            // _lblExchangeConfigurationSynchronizationDescription
            // 
            this._lblExchangeConfigurationSynchronizationDescription.AutoSize = true;
            this._lblExchangeConfigurationSynchronizationDescription.Location = new System.Drawing.Point(60, 31);
            this._lblExchangeConfigurationSynchronizationDescription.Name = "_lblExchangeConfigurationSynchronizationDescription";
            this._lblExchangeConfigurationSynchronizationDescription.Size = new System.Drawing.Size(386, 13);
            this._lblExchangeConfigurationSynchronizationDescription.TabIndex = 2;
            this._lblExchangeConfigurationSynchronizationDescription.Text = "The |PRODUCTNAME| periodically synchronizes data with the Exchange server.";
            // 
            // _lblExchangeConfigurationSynchronization
            // 
            this._lblExchangeConfigurationSynchronization.AutoSize = true;
            this._lblExchangeConfigurationSynchronization.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblExchangeConfigurationSynchronization.Location = new System.Drawing.Point(60, 13);
            this._lblExchangeConfigurationSynchronization.Name = "_lblExchangeConfigurationSynchronization";
            this._lblExchangeConfigurationSynchronization.Size = new System.Drawing.Size(299, 16);
            this._lblExchangeConfigurationSynchronization.TabIndex = 1;
            this._lblExchangeConfigurationSynchronization.Text = "Exchange configuration synchronization";
            // 
            // _picExchangeConfigSynchronization
            // 
            this._picExchangeConfigSynchronization.Location = new System.Drawing.Point(8, 8);
            this._picExchangeConfigSynchronization.Name = "_picExchangeConfigSynchronization";
            this._picExchangeConfigSynchronization.Size = new System.Drawing.Size(45, 45);
            this._picExchangeConfigSynchronization.TabIndex = 0;
            this._picExchangeConfigSynchronization.TabStop = false;
            // 
            // _pnlUpdate
            // 
            this._pnlUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._pnlUpdate.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(229)))), ((int)(((byte)(216)))));
            this._pnlUpdate.BorderColor = System.Drawing.Color.White;
            this._pnlUpdate.Controls.Add(this._lblUpdateDisabledByAdministrator);
            this._pnlUpdate.Controls.Add(this._lblChooseHowYouWantProductNameToUpdate);
            this._pnlUpdate.Controls.Add(this._cbUpdateType);
            this._pnlUpdate.Controls.Add(this._btnUpdate);
            this._pnlUpdate.Controls.Add(this._lblCurrentVersion);
            this._pnlUpdate.Controls.Add(this._lblSoftwareUpdateHeader);
            this._pnlUpdate.Controls.Add(this._picUpdateIcon);
            this._pnlUpdate.Edge = 14;
            this._pnlUpdate.Location = new System.Drawing.Point(7, 25);
            this._pnlUpdate.Name = "_pnlUpdate";
            this._pnlUpdate.Padding = new System.Windows.Forms.Padding(5);
            this._pnlUpdate.PenWidth = 2F;
            this._pnlUpdate.Size = new System.Drawing.Size(648, 121);
            this._pnlUpdate.TabIndex = 0;
            // 
            // _lblUpdateDisabledByAdministrator
            // 
            this._lblUpdateDisabledByAdministrator.AutoSize = true;
            this._lblUpdateDisabledByAdministrator.ForeColor = System.Drawing.Color.Firebrick;
            this._lblUpdateDisabledByAdministrator.Location = new System.Drawing.Point(63, 99);
            this._lblUpdateDisabledByAdministrator.Name = "_lblUpdateDisabledByAdministrator";
            this._lblUpdateDisabledByAdministrator.Size = new System.Drawing.Size(277, 13);
            this._lblUpdateDisabledByAdministrator.TabIndex = 6;
            this._lblUpdateDisabledByAdministrator.Text = "This option has been disabled by the system administrator";
            // 
            // _lblChooseHowYouWantProductNameToUpdate
            // 
            this._lblChooseHowYouWantProductNameToUpdate.AutoSize = true;
            this._lblChooseHowYouWantProductNameToUpdate.Location = new System.Drawing.Point(63, 66);
            this._lblChooseHowYouWantProductNameToUpdate.Name = "_lblChooseHowYouWantProductNameToUpdate";
            this._lblChooseHowYouWantProductNameToUpdate.Size = new System.Drawing.Size(251, 13);
            this._lblChooseHowYouWantProductNameToUpdate.TabIndex = 5;
            this._lblChooseHowYouWantProductNameToUpdate.Text = "Choose how you want |PRODUCTNAME| to update";
            // 
            // _cbUpdateType
            // 
            this._cbUpdateType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._cbUpdateType.FormattingEnabled = true;
            this._cbUpdateType.Location = new System.Drawing.Point(450, 63);
            this._cbUpdateType.Name = "_cbUpdateType";
            this._cbUpdateType.Size = new System.Drawing.Size(190, 21);
            this._cbUpdateType.TabIndex = 0;
            this._cbUpdateType.SelectedIndexChanged += new System.EventHandler(this._cbUpdateType_SelectedIndexChanged);
            // 
            // _btnUpdate
            // 
            this._btnUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnUpdate.BackColor = System.Drawing.Color.LightGray;
            this._btnUpdate.ForeColor = System.Drawing.Color.Black;
            this._btnUpdate.Location = new System.Drawing.Point(565, 90);
            this._btnUpdate.Name = "_btnUpdate";
            this._btnUpdate.Size = new System.Drawing.Size(75, 23);
            this._btnUpdate.TabIndex = 1;
            this._btnUpdate.Text = "Update";
            this._btnUpdate.Click += new System.EventHandler(this._btnUpdate_Click);
            // 
            // _lblCurrentVersion
            // 
            this._lblCurrentVersion.AutoSize = true;
            this._lblCurrentVersion.Location = new System.Drawing.Point(60, 31);
            this._lblCurrentVersion.Name = "_lblCurrentVersion";
            this._lblCurrentVersion.Size = new System.Drawing.Size(183, 13);
            this._lblCurrentVersion.TabIndex = 2;
            this._lblCurrentVersion.Text = "Current version: |VERSIONNUMBER|";
            // 
            // _lblSoftwareUpdateHeader
            // 
            this._lblSoftwareUpdateHeader.AutoSize = true;
            this._lblSoftwareUpdateHeader.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblSoftwareUpdateHeader.Location = new System.Drawing.Point(60, 13);
            this._lblSoftwareUpdateHeader.Name = "_lblSoftwareUpdateHeader";
            this._lblSoftwareUpdateHeader.Size = new System.Drawing.Size(128, 16);
            this._lblSoftwareUpdateHeader.TabIndex = 1;
            this._lblSoftwareUpdateHeader.Text = "Software update";
            // 
            // _picUpdateIcon
            // 
            this._picUpdateIcon.Location = new System.Drawing.Point(8, 8);
            this._picUpdateIcon.Name = "_picUpdateIcon";
            this._picUpdateIcon.Size = new System.Drawing.Size(45, 45);
            this._picUpdateIcon.TabIndex = 0;
            this._picUpdateIcon.TabStop = false;
            // 
            // _lblPublicFoldersRequiresRestartOfOutlook
            // 
            this._lblPublicFoldersRequiresRestartOfOutlook.AutoSize = true;
            this._lblPublicFoldersRequiresRestartOfOutlook.ForeColor = System.Drawing.Color.Firebrick;
            this._lblPublicFoldersRequiresRestartOfOutlook.Location = new System.Drawing.Point(61, 69);
            this._lblPublicFoldersRequiresRestartOfOutlook.Name = "_lblPublicFoldersRequiresRestartOfOutlook";
            this._lblPublicFoldersRequiresRestartOfOutlook.Size = new System.Drawing.Size(199, 13);
            this._lblPublicFoldersRequiresRestartOfOutlook.TabIndex = 8;
            this._lblPublicFoldersRequiresRestartOfOutlook.Text = "Requires restart of Outlook to take effect";
            //
            // UCSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._grbSettings);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "UCSettings";
            this.Size = new System.Drawing.Size(662, 597);
            this._grbSettings.ResumeLayout(false);
            this.roundedPanel1.ResumeLayout(false);
            this.roundedPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._picPublicFoldersIcon)).EndInit();
            this._panelLanguage.ResumeLayout(false);
            this._panelLanguage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._picLanguageIcon)).EndInit();
            this._panelSynchronization.ResumeLayout(false);
            this._panelSynchronization.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._picExchangeConfigSynchronization)).EndInit();
            this._pnlUpdate.ResumeLayout(false);
            this._pnlUpdate.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._picUpdateIcon)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion        
    }
}
