/*
 * Shows the server's statistics for the active mailbox as a grid of four counter rows by three
 * columns of right-aligned labels, built in code inside InitializeComponent. The constructor
 * builds the grid, loads the texts, subscribes to AddinConfiguration.OnParsedDataUpdated and fills
 * the values for the current SMTP address. Later updates refill the grid only when they concern
 * that same address. A ComponentDisposer in the components container removes the subscription when
 * Dispose disposes the container. Language changes reload every header and row name.
 */
namespace PellaLor.Exchange.Toolbar.Outlook.UI
{
    #region Using directives

    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using PellaLor.Common.Windows.Controls;
    using PellaLor.Enterprise.Data;
    using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;
    using PellaLor.Exchange.Toolbar.Outlook.Resources;
    using PellaLor.Exchange.Toolbar.Outlook.Resources.Text;

    #endregion

    /// <summary>
    /// Overview page: the statistics the server sends for the current mailbox, one row per
    /// counter and one column each for the server, the user and the global community.
    /// </summary>
    [ComVisible(false)]
    public class UCOverview : UIBaseUserControl
    {
        #region Variables

        /// <summary>
        /// Rows in display order: processed, blocked, ignored, spam ratio. Each row holds one
        /// value label per column (server, user, global).
        /// </summary>
        private static readonly int[] RowTextIDs = { AddinModuleTextResources.TextIDProcessedEmails, AddinModuleTextResources.TextIDBlockedEmails, AddinModuleTextResources.TextIDIgnoredEmails, AddinModuleTextResources.TextIDSpamRatio };
        /// <summary>
        /// Parallel to RowTextIDs: index row picks both the icon and the name, so both arrays need
        /// one entry per row of _lblRows, or the row loops throw IndexOutOfRangeException.
        /// </summary>
        private static readonly string[] RowIcons = { ResourcePathDefinitions.STATISTICS_PROCESSED_24x24, ResourcePathDefinitions.STATISTICS_BLOCKED_24x24, ResourcePathDefinitions.STATISTICS_IGNORED_24x24, ResourcePathDefinitions.STATISTICS_SPAMRATIO_24x24 };

        private System.ComponentModel.IContainer components;
        private PellaLor.Common.Windows.Controls.OutlookGroupBox _grbStatistics;
        private PellaLor.Common.Windows.Controls.RoundedPanel _pnlStatistics;
        private System.Windows.Forms.PictureBox _picStatisticsIcon;
        private System.Windows.Forms.Label _lblStatisticsHeader;
        private readonly Label[] _lblColumns = new Label[3];
        private readonly Label[] _lblRows = new Label[4];
        /// <summary>
        /// Indexed [row, column], where the row follows RowTextIDs and the column follows the order
        /// SetStatistics passes to SetColumn.
        /// </summary>
        private readonly Label[,] _lblValues = new Label[4, 3];

        #endregion

        #region Constructor

        public UCOverview()
        {
            // Must run first: it creates components and every label that the lines below and
            // SetTextResources and SetStatistics write to.
            InitializeComponent();

            // Removes the handler from the AddinConfiguration event when the container is
            // disposed, as UCSettings does.
            this.components.Add
                (new ComponentDisposer
                     (OnDispose)
                );

            _picStatisticsIcon.Image = new Bitmap(ResourcePathDefinitions.GetSolutionSpecificResource(ResourcePathDefinitions.CONFIGURATION_OVERVIEW_STATISTICS_ICON));

            AddinConfiguration.OnParsedDataUpdated += AddinConfiguration_OnParsedDataUpdated;

            SetTextResources();

            var settingsManager =
                PellaLor.Common.Datatypes.ObjectContainer.ResolveSingleton<SettingsManager>
                    (true
                );

            // Fills the grid at once, so the page does not stay empty until the next update; a
            // null result falls back to a new statistics container.
            SetStatistics(AddinConfiguration.GetToolbarServiceSystemSettings(settingsManager.CurrentSmtpAddress));
        }

        #endregion

        #region Eventhandlers

        /// <summary>
        /// Raised for any mailbox. Only data for the currently active SMTP address is shown.
        /// </summary>
        void AddinConfiguration_OnParsedDataUpdated(string smtpAddress)
        {
            SettingsManager settingsManager =
                PellaLor.Common.Datatypes.ObjectContainer.ResolveSingleton<SettingsManager>
                    (true
                );

            // String == compares ordinally and case-sensitively, so an update whose address
            // differs from the current one only in letter case is ignored.
            if (smtpAddress == settingsManager.CurrentSmtpAddress)
            {
                SetStatistics(AddinConfiguration.GetToolbarServiceSystemSettings(smtpAddress));
            }
        }

        /// <summary>
        /// Runs for either value of disposing, because the ComponentDisposer is disposed only
        /// through components.Dispose.
        /// </summary>
        private void OnDispose(bool disposing)
        {
            AddinConfiguration.OnParsedDataUpdated -= AddinConfiguration_OnParsedDataUpdated;
        }

        #endregion

        protected override void OnLanguageIDChanged
            (int newLanguageID)
        {
            // Suspending layout lets the base change and all label text changes lay out once, in
            // ResumeLayout.
            SuspendLayout();

            base.OnLanguageIDChanged(newLanguageID);

            SetTextResources(newLanguageID);

            ResumeLayout();
        }

        #region Private functions

        /// <summary>
        /// Fills the value labels. Without system settings (nothing received yet) the page shows
        /// the container's zero counters.
        /// </summary>
        private void SetStatistics(ToolbarServiceSystemSettings serviceSystemSettings)
        {
            ToolbarUserStatisticsContainer statistics = serviceSystemSettings != null ? serviceSystemSettings.StatisticsContainer : new ToolbarUserStatisticsContainer();

            // Ignored is formatted here rather than in SetColumn because column 2 passes an empty
            // string. N0 uses group separators from the current culture, so 1234567 shows as
            // "1,234,567" under en-US.
            SetColumn(0, statistics.GlobalProcessed, statistics.GlobalBlocked, statistics.GlobalIgnored.ToString("N0"));
            SetColumn(1, statistics.UserProcessed, statistics.UserBlocked, statistics.UserIgnored.ToString("N0"));
            // The server sends no ignored counter for the community.
            SetColumn(2, statistics.CommunityProcessed, statistics.CommunityBlocked, string.Empty);
        }

        /// <summary>
        /// The spam ratio is the share of blocked mails in the processed mails, in percent.
        /// </summary>
        private void SetColumn(int column, ulong processed, ulong blocked, string ignored)
        {
            _lblValues[0, column].Text = processed.ToString("N0");
            _lblValues[1, column].Text = blocked.ToString("N0");
            _lblValues[2, column].Text = ignored;
            // Multiplying by 100D turns the product into a double, so a large blocked count cannot
            // overflow ulong. For example, processed 200 and blocked 37 give 3700 / 200 = 18.5,
            // shown as "18.5 %". Zero processed shows "0.0 %" instead of dividing by zero.
            _lblValues[3, column].Text = (processed == 0 ? 0D : blocked * 100D / processed).ToString("0.0") + " %";
        }

        private void SetTextResources()
        {
            SetTextResources(LanguageID);
        }

        private void SetTextResources(int languageID)
        {
            _grbStatistics.Text = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDStatistics);
            _lblStatisticsHeader.Text = string.Format(AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDProductnameStatistics), AddinConfiguration.ProductShortName(languageID));

            // Text 57 names the three columns, separated by ':'.
            string[] columns = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDServerUserGlobal).Split(':');
            for (int column = 0; column < _lblColumns.Length; column++)
            {
                // A text with fewer than three ':'-separated parts leaves the remaining headers
                // blank, and extra parts are ignored.
                _lblColumns[column].Text = column < columns.Length ? columns[column] : string.Empty;
            }

            for (int row = 0; row < _lblRows.Length; row++)
            {
                _lblRows[row].Text = AddinModuleTextResources.GetText(languageID, RowTextIDs[row]);
            }
        }

        #endregion

        #region Dispose

        protected override void Dispose
            (bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    // Also disposes the ComponentDisposer added in the constructor, which calls
                    // OnDispose and unsubscribes from OnParsedDataUpdated.
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Values sit at x = 300 + column * 115 and y = 71 + row * 32, so row 2, column 1 lands at
        /// (415, 135). Row icons sit 5 px higher than their labels. The last row ends at y = 167 +
        /// 16 = 183, inside the panel's height of 200.
        /// </summary>
        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._grbStatistics = new PellaLor.Common.Windows.Controls.OutlookGroupBox(this.components);
            this._pnlStatistics = new PellaLor.Common.Windows.Controls.RoundedPanel();
            this._picStatisticsIcon = new System.Windows.Forms.PictureBox();
            this._lblStatisticsHeader = new System.Windows.Forms.Label();
            this._grbStatistics.SuspendLayout();
            this._pnlStatistics.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._picStatisticsIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // _grbStatistics
            // 
            this._grbStatistics.BackColor = System.Drawing.Color.Transparent;
            this._grbStatistics.Controls.Add(this._pnlStatistics);
            this._grbStatistics.AutoScroll = true;
            this._grbStatistics.Dock = System.Windows.Forms.DockStyle.Fill;
            this._grbStatistics.Icon = null;
            this._grbStatistics.Image = null;
            this._grbStatistics.IsTransparent = false;
            this._grbStatistics.LineColor = System.Drawing.SystemColors.Highlight;
            this._grbStatistics.Location = new System.Drawing.Point(0, 0);
            this._grbStatistics.Name = "_grbStatistics";
            this._grbStatistics.Padding = new System.Windows.Forms.Padding(4, 22, 4, 4);
            this._grbStatistics.Size = new System.Drawing.Size(662, 381);
            this._grbStatistics.TabIndex = 0;
            this._grbStatistics.Text = "Statistics";
            // 
            // _pnlStatistics
            // 
            this._pnlStatistics.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._pnlStatistics.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(229)))), ((int)(((byte)(216)))));
            this._pnlStatistics.BorderColor = System.Drawing.Color.White;
            this._pnlStatistics.Controls.Add(this._lblStatisticsHeader);
            this._pnlStatistics.Controls.Add(this._picStatisticsIcon);
            this._pnlStatistics.Edge = 14;
            this._pnlStatistics.Location = new System.Drawing.Point(7, 25);
            this._pnlStatistics.Name = "_pnlStatistics";
            this._pnlStatistics.Padding = new System.Windows.Forms.Padding(5);
            this._pnlStatistics.PenWidth = 2F;
            this._pnlStatistics.Size = new System.Drawing.Size(648, 200);
            this._pnlStatistics.TabIndex = 0;
            // 
            // _picStatisticsIcon
            // 
            this._picStatisticsIcon.Location = new System.Drawing.Point(8, 8);
            this._picStatisticsIcon.Name = "_picStatisticsIcon";
            this._picStatisticsIcon.Size = new System.Drawing.Size(45, 45);
            this._picStatisticsIcon.TabIndex = 0;
            this._picStatisticsIcon.TabStop = false;
            // 
            // _lblStatisticsHeader
            // 
            this._lblStatisticsHeader.AutoSize = true;
            this._lblStatisticsHeader.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblStatisticsHeader.Location = new System.Drawing.Point(60, 13);
            this._lblStatisticsHeader.Name = "_lblStatisticsHeader";
            this._lblStatisticsHeader.TabIndex = 1;
            this._lblStatisticsHeader.Text = "|PRODUCTNAME| statistics";
            // 
            // column headers (server, user, global), right-aligned over their values
            // 
            for (int column = 0; column < _lblColumns.Length; column++)
            {
                _lblColumns[column] = new System.Windows.Forms.Label();
                _lblColumns[column].Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
                _lblColumns[column].Location = new System.Drawing.Point(300 + column * 115, 45);
                _lblColumns[column].Size = new System.Drawing.Size(110, 16);
                _lblColumns[column].TextAlign = System.Drawing.ContentAlignment.MiddleRight;
                this._pnlStatistics.Controls.Add(_lblColumns[column]);
            }
            // 
            // one row per counter: icon, name and the three values
            // 
            for (int row = 0; row < _lblRows.Length; row++)
            {
                var picRowIcon = new System.Windows.Forms.PictureBox();
                picRowIcon.Location = new System.Drawing.Point(60, 66 + row * 32);
                picRowIcon.Size = new System.Drawing.Size(24, 24);
                picRowIcon.Image = new Bitmap(ResourcePathDefinitions.GetSolutionSpecificResource(RowIcons[row]));
                this._pnlStatistics.Controls.Add(picRowIcon);

                _lblRows[row] = new System.Windows.Forms.Label();
                _lblRows[row].AutoSize = true;
                _lblRows[row].Location = new System.Drawing.Point(92, 71 + row * 32);
                this._pnlStatistics.Controls.Add(_lblRows[row]);

                for (int column = 0; column < _lblColumns.Length; column++)
                {
                    _lblValues[row, column] = new System.Windows.Forms.Label();
                    _lblValues[row, column].Location = new System.Drawing.Point(300 + column * 115, 71 + row * 32);
                    _lblValues[row, column].Size = new System.Drawing.Size(110, 16);
                    _lblValues[row, column].TextAlign = System.Drawing.ContentAlignment.MiddleRight;
                    this._pnlStatistics.Controls.Add(_lblValues[row, column]);
                }
            }
            // 
            // UCOverview
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._grbStatistics);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "UCOverview";
            this.Size = new System.Drawing.Size(662, 381);
            this._grbStatistics.ResumeLayout(false);
            this._pnlStatistics.ResumeLayout(false);
            this._pnlStatistics.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._picStatisticsIcon)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
