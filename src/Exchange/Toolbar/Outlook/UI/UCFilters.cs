namespace PellaLor.Exchange.Toolbar.Outlook.UI
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
    using PellaLor.Exchange.Toolbar.Outlook.Resources.Text;

    #endregion

    /// <summary>
    /// Filters page: lists the filters the current mailbox has settings for, hosts the
    /// administration of the one chosen with "Configure filter", and on Close sends every changed
    /// administration's settings to the server.
    /// </summary>
    [ComVisible(false)]
    public class UCFilters : UIBaseUserControl
    {
        #region Variables

        /// <summary>
        /// One administration per listed filter, created when the list is loaded; the list items
        /// carry the same objects in their Tag.
        /// </summary>
        private readonly List<KeyValuePair<Guid, IMailFilterUserSettingsOutlookAdministration>> _administrations = new List<KeyValuePair<Guid, IMailFilterUserSettingsOutlookAdministration>>();

        /// <summary>
        /// The address the list was loaded for; Close saves for the same address.
        /// </summary>
        private string _smtpAddress;

        private bool _filtersLoaded;

        private System.ComponentModel.IContainer components;
        private PellaLor.Common.Windows.Controls.OutlookGroupBox _grbFilters;
        private System.Windows.Forms.ListView _lvFilters;
        private System.Windows.Forms.ColumnHeader _colFilterTitle;
        private System.Windows.Forms.ColumnHeader _colFilterDescription;
        private PellaLor.Common.Windows.Controls.GlassButton _btnConfigureFilter;
        private System.Windows.Forms.Panel _pnlAdministration;

        #endregion

        #region Constructor

        public UCFilters()
        {
            InitializeComponent();

            SetTextResources();
        }

        #endregion

        #region Eventhandlers

        /// <summary>
        /// The list is loaded the first time the page is shown. While the toolbar still waits for
        /// the server's answer the wait dialog is shown first; closing it before the answer
        /// leaves the list empty until the page is shown again.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (Visible && !_filtersLoaded)
            {
                OutlookToolbarEnvironment environment = ToolbarEnvironment as OutlookToolbarEnvironment;

                if (environment != null && environment.ToolbarEnabled == TriState.Unknown)
                {
                    using (var waitForm = new WaitForInitialisationForm())
                    {
                        if (waitForm.ShowDialog(this) != DialogResult.OK)
                        {
                            return;
                        }
                    }
                }

                LoadFilters();
            }
        }

        private void _btnConfigureFilter_Click(object sender, EventArgs e)
        {
            if (_lvFilters.SelectedItems.Count == 0)
            {
                return;
            }

            Control administration = (Control)_lvFilters.SelectedItems[0].Tag;

            // Only one administration is hosted at a time; the one taken out keeps its changes
            // until Close saves them.
            _pnlAdministration.Controls.Clear();
            administration.Location = new System.Drawing.Point(0, 0);
            _pnlAdministration.Controls.Add(administration);
        }

        #endregion

        #region Private functions

        private void LoadFilters()
        {
            _filtersLoaded = true;

            SettingsManager settingsManager =
                ObjectContainer.ResolveSingleton<SettingsManager>
                    (true
                );

            _smtpAddress = settingsManager.CurrentSmtpAddress;

            foreach (Guid filterGuid in settingsManager.GetAvailableFilterConfigurations(_smtpAddress))
            {
                IMailFilterUserSettingsOutlookAdministration administration = settingsManager.GetAdministration(filterGuid, _smtpAddress);

                if (administration == null)
                {
                    continue;
                }

                _administrations.Add(new KeyValuePair<Guid, IMailFilterUserSettingsOutlookAdministration>(filterGuid, administration));

                var item = new ListViewItem(new[] { administration.ModuleFullName, administration.ModuleDescription });
                item.Tag = administration;
                _lvFilters.Items.Add(item);
            }

            if (_lvFilters.Items.Count > 0)
            {
                _lvFilters.Items[0].Selected = true;
            }
        }

        /// <summary>
        /// Called by ConfigurationForm's Close button: sends the settings of every administration
        /// whose data changed.
        /// </summary>
        internal override void Close()
        {
            if (_administrations.Count == 0)
            {
                return;
            }

            SettingsManager settingsManager =
                ObjectContainer.ResolveSingleton<SettingsManager>
                    (true
                );

            foreach (KeyValuePair<Guid, IMailFilterUserSettingsOutlookAdministration> administration in _administrations)
            {
                if (administration.Value.DataChanged)
                {
                    settingsManager.SetMailFilterUserSettings(administration.Key, administration.Value.FilterSettings, true, _smtpAddress);
                }
            }
        }

        protected override void OnLanguageIDChanged
            (int newLanguageID)
        {
            SuspendLayout();

            base.OnLanguageIDChanged(newLanguageID);

            SetTextResources(newLanguageID);

            // The administrations re-text themselves; their names and descriptions in the list
            // are read again.
            foreach (ListViewItem item in _lvFilters.Items)
            {
                var administration = (IMailFilterUserSettingsOutlookAdministration)item.Tag;
                item.SubItems[0].Text = administration.ModuleFullName;
                item.SubItems[1].Text = administration.ModuleDescription;
            }

            ResumeLayout();
        }

        private void SetTextResources()
        {
            SetTextResources(LanguageID);
        }

        private void SetTextResources(int languageID)
        {
            _grbFilters.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.Filters);
            _colFilterTitle.Text = AddinModuleTextResources.GetText(languageID, 17);
            _colFilterDescription.Text = AddinModuleTextResources.GetText(languageID, 16);
            _btnConfigureFilter.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.ConfigureFilter);
        }

        #endregion

        #region Dispose

        /// <summary>
        /// The administrations not hosted in the panel at that moment are disposed here too.
        /// </summary>
        protected override void Dispose
            (bool disposing)
        {
            if (disposing)
            {
                foreach (KeyValuePair<Guid, IMailFilterUserSettingsOutlookAdministration> administration in _administrations)
                {
                    administration.Value.Dispose();
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._grbFilters = new PellaLor.Common.Windows.Controls.OutlookGroupBox(this.components);
            this._lvFilters = new System.Windows.Forms.ListView();
            this._colFilterTitle = new System.Windows.Forms.ColumnHeader();
            this._colFilterDescription = new System.Windows.Forms.ColumnHeader();
            this._btnConfigureFilter = new PellaLor.Common.Windows.Controls.GlassButton();
            this._pnlAdministration = new System.Windows.Forms.Panel();
            this._grbFilters.SuspendLayout();
            this.SuspendLayout();
            // 
            // _grbFilters
            // 
            this._grbFilters.BackColor = System.Drawing.Color.Transparent;
            this._grbFilters.Controls.Add(this._pnlAdministration);
            this._grbFilters.Controls.Add(this._btnConfigureFilter);
            this._grbFilters.Controls.Add(this._lvFilters);
            this._grbFilters.Dock = System.Windows.Forms.DockStyle.Fill;
            this._grbFilters.Icon = null;
            this._grbFilters.Image = null;
            this._grbFilters.IsTransparent = false;
            this._grbFilters.LineColor = System.Drawing.SystemColors.Highlight;
            this._grbFilters.Location = new System.Drawing.Point(0, 0);
            this._grbFilters.Name = "_grbFilters";
            this._grbFilters.Padding = new System.Windows.Forms.Padding(4, 22, 4, 4);
            this._grbFilters.Size = new System.Drawing.Size(662, 381);
            this._grbFilters.TabIndex = 0;
            this._grbFilters.Text = "Filters";
            // 
            // _lvFilters
            // 
            this._lvFilters.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._lvFilters.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._colFilterTitle,
            this._colFilterDescription});
            this._lvFilters.FullRowSelect = true;
            this._lvFilters.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._lvFilters.HideSelection = false;
            this._lvFilters.Location = new System.Drawing.Point(7, 25);
            this._lvFilters.MultiSelect = false;
            this._lvFilters.Name = "_lvFilters";
            this._lvFilters.Size = new System.Drawing.Size(536, 70);
            this._lvFilters.TabIndex = 0;
            this._lvFilters.View = System.Windows.Forms.View.Details;
            this._lvFilters.ItemActivate += new System.EventHandler(this._btnConfigureFilter_Click);
            // 
            // _colFilterTitle
            // 
            this._colFilterTitle.Text = "Filter Title";
            this._colFilterTitle.Width = 180;
            // 
            // _colFilterDescription
            // 
            this._colFilterDescription.Text = "Filter Description";
            this._colFilterDescription.Width = 350;
            // 
            // _btnConfigureFilter
            // 
            this._btnConfigureFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnConfigureFilter.BackColor = System.Drawing.Color.LightGray;
            this._btnConfigureFilter.ForeColor = System.Drawing.Color.Black;
            this._btnConfigureFilter.Location = new System.Drawing.Point(549, 25);
            this._btnConfigureFilter.Name = "_btnConfigureFilter";
            this._btnConfigureFilter.Size = new System.Drawing.Size(106, 23);
            this._btnConfigureFilter.TabIndex = 1;
            this._btnConfigureFilter.Text = "Configure filter";
            this._btnConfigureFilter.Click += new System.EventHandler(this._btnConfigureFilter_Click);
            // 
            // _pnlAdministration
            // 
            this._pnlAdministration.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._pnlAdministration.AutoScroll = true;
            this._pnlAdministration.Location = new System.Drawing.Point(7, 101);
            this._pnlAdministration.Name = "_pnlAdministration";
            this._pnlAdministration.Size = new System.Drawing.Size(648, 276);
            this._pnlAdministration.TabIndex = 2;
            // 
            // UCFilters
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._grbFilters);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "UCFilters";
            this.Size = new System.Drawing.Size(662, 381);
            this._grbFilters.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
