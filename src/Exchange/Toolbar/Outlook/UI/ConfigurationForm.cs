/*
 * Hosts the configuration window, where three side buttons switch between overview, filters and
 * settings panels stacked in one rounded panel, and a Close button ends the dialog with OK. The
 * constructor applies whitelabel colours, images and product names and shows the overview. It then
 * disables the filters button while the toolbar is not enabled, and sets localized button texts.
 * When the form becomes visible while the toolbar is still not enabled, a not-initialised warning
 * is shown after a short delay, at most once across all instances. Language changes re-apply the
 * button texts inside a suspended layout.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Windows;
using PellaLor.Common.Drawing;
using PellaLor.Common.Reflection;
using PellaLor.Common.Windows.Controls;
using PellaLor.Exchange.Toolbar.Outlook.Resources.Text;
using PellaLor.Common.Resources.Text;


namespace PellaLor.Exchange.Toolbar.Outlook.UI
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ConfigurationForm : UIBaseForm
    {
        #region Member declaration Enums
        /// <summary>
        /// One value per stacked panel; SetCurrentView maps each value to exactly one visible user
        /// control.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        private enum ViewTypeEnum
        {
            Overview,
            Filters,
            Settings
        };


        #endregion

        #region Member declaration Fields
        /// <summary>
        /// Static, so it is shared by every ConfigurationForm instance; it is never cleared here,
        /// so once one form has shown the warning, later forms skip it.
        /// </summary>
        private static bool _initialisationWarningShown;
        private ViewTypeEnum _currentView;
        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private GlassButton _btnFilterConfiguration;
        private RoundedPanel _pnlMainRounded;
        private PictureBox _picHeaderLeft;
        private GlassButton _btnClose;
        private GlassButton _btnOverview;
        private GlassButton _btnSettings;
        private UCOverview _ucOverview;
        private UCFilters _ucFilters;
        private UCSettings _ucSettings;
        private Panel _pnlHeaderRight;
        private TransparentLabel _lblHeaderSolutionName;
        private TransparentLabel _lblOutlookToolbarProductName;
        #endregion

        #region Constructor and Special Methods

        public ConfigurationForm()
        {
            InitializeComponent();

            // Replaces the designer's fixed BackColor with the whitelabel hex colour.
            BackColor = ColorHelper.FromHex(WhitelabelConfiguration.NotificationEmailBackgroundColor);

            //icons
            _btnFilterConfiguration.Image = new Bitmap(Resources.ResourcePathDefinitions.GetSolutionSpecificResource("Img\\Toolbar\\Outlook\\ConfigurationButtonFilters.png"));
            _btnSettings.Image = new Bitmap(Resources.ResourcePathDefinitions.GetSolutionSpecificResource("Img\\Toolbar\\Outlook\\ConfigurationButtonSettings.png"));
            _btnOverview.Image = new Bitmap(Resources.ResourcePathDefinitions.GetSolutionSpecificResource("Img\\Toolbar\\Outlook\\ConfigurationButtonOverview.png"));

            //header image
            _picHeaderLeft.ImageLocation = Resources.ResourcePathDefinitions.GetSolutionSpecificResource("Img\\Toolbar\\Outlook\\ConfigurationHeader.bmp");
            // The left header loads its image from a path through ImageLocation, while the right
            // part is a background bitmap on a panel anchored top-right, so it stays at the right
            // edge when the form is resized.
            _pnlHeaderRight.BackgroundImage = new Bitmap(Resources.ResourcePathDefinitions.GetSolutionSpecificResource("Img\\Toolbar\\Outlook\\ConfigurationHeaderCurves.bmp"));  

            
            _lblHeaderSolutionName.Caption = WhitelabelConfiguration.ProductName;
            _lblHeaderSolutionName.ForeColor = ColorHelper.FromHex(WhitelabelConfiguration.ProductNameHeaderTextColor);
            _lblHeaderSolutionName.DimmedColor = ColorHelper.FromHex(WhitelabelConfiguration.ProductNameHeaderTextColor);

            // The version comes from AddinConfiguration at run time and replaces the caption set
            // in the designer.
            _lblOutlookToolbarProductName.Caption = "Outlook Toolbar v" + AddinConfiguration.ProductVersion;
            _lblOutlookToolbarProductName.ForeColor = ColorHelper.FromHex(WhitelabelConfiguration.ProductNameHeaderTextColor);
            _lblOutlookToolbarProductName.DimmedColor = ColorHelper.FromHex(WhitelabelConfiguration.ProductNameHeaderTextColor);

            //set view
            SetCurrentView(ViewTypeEnum.Overview);

            OutlookToolbarEnvironment te = ToolbarEnvironment;
            // A null environment leaves the filters button enabled; only a non-null environment
            // whose ToolbarEnabled is False or another non-True value disables it.
            if (te != null && te.ToolbarEnabled != TriState.True)
            {
                _btnFilterConfiguration.Enabled = false;
            }
            SetTextResources();
        }

        #endregion

        #region Events

        /// <summary>
        /// VisibleChanged fires on both show and hide; the Visible check limits the warning to
        /// showing.
        /// </summary>
        private void ConfigurationForm_VisibleChanged(object sender, EventArgs e)
        {

            //if load domain takes more than the form show, then toolbar has to be initialised when showing the form

            if (ToolbarEnvironment != null && ToolbarEnvironment.ToolbarEnabled != TriState.True && _initialisationWarningShown == false && Visible)
            {
                // The flag is set before dispatching, so another visibility change does not queue
                // a second warning while the first is still pending.
                _initialisationWarningShown = true;
                AsynchroniousInvoke.FireAndForget(ShowWarningNotInitialised);
            }

        }
        #endregion

        #region Methods
        private void ShowWarningNotInitialised()
        {
            //needed due to the settings form showing by defaults and load of domains too long
            try
            {
                // Waits 500 ms, then re-checks Visible, so a form closed during the wait shows no
                // warning.
                System.Threading.Thread.Sleep(500);

                if (Visible)
                {
                    // The warning is modal with this form as owner, and the using block disposes
                    // it once ShowDialog returns.
                    using (var warningForm = new WarningNotInitialisedForm())
                    {
                        warningForm.ShowDialog(this);
                    }
                }
            }
            catch (Exception)
            {
                //call from another thread --> springs under .NET 3.0. Ignore exception in this case since not specific to the configuration form
            }
        }
        /// <summary>
        /// Layout is suspended while the base class and the button texts change, so it is
        /// recalculated once on ResumeLayout instead of after every caption.
        /// </summary>
        protected override void OnLanguageIDChanged(int newLanguageID)
        {
            SuspendLayout();
            base.OnLanguageIDChanged(newLanguageID);
            SetTextResources(newLanguageID);
            ResumeLayout();
        }
        private void SetTextResources()
        {
            SetTextResources(LanguageID);
        }
        /// <summary>
        /// Sets captions for the side buttons and the Close button; it is called from the
        /// constructor with the current LanguageID and from OnLanguageIDChanged with the new one.
        /// </summary>
        private void SetTextResources(int languageID)
        {
            _btnClose.Text = CommonPhrases.GetText(LanguageID,
                                                   CommonPhrases.ResourceFields.CloseButtonText);
            _btnSettings.Text = AddinModuleTextResources.GetText(languageID,
                                                                 AddinModuleTextResources.ResourceFields.ConfigurationFormSettingsViewButton);
            _btnOverview.Text = AddinModuleTextResources.GetText(languageID,
                                                                 AddinModuleTextResources.ResourceFields.ConfigurationFormOverviewViewButton);
            _btnFilterConfiguration.Text = AddinModuleTextResources.GetText(languageID,
                                                                 AddinModuleTextResources.ResourceFields.ConfigurationFormFiltersViewButton);

        }
        /// <summary>
        /// All three user controls are docked Fill in the same panel, so the one made visible here
        /// fills the area. For example, Filters hides the overview and settings controls and shows
        /// only the filters control.
        /// </summary>
        private void SetCurrentView(ViewTypeEnum view)
        {
            _currentView = view;
            _ucOverview.Visible = view == ViewTypeEnum.Overview;
            _ucFilters.Visible = view == ViewTypeEnum.Filters;
            _ucSettings.Visible = view == ViewTypeEnum.Settings;
        }
        private void _btnOverview_Click(object sender, EventArgs e)
        {
            SetCurrentView(ViewTypeEnum.Overview);
        }

        private void _btnFilterConfiguration_Click(object sender, EventArgs e)
        {
            SetCurrentView(ViewTypeEnum.Filters);
        }

        private void _btnSettings_Click(object sender, EventArgs e)
        {
            SetCurrentView(ViewTypeEnum.Settings);
        }


        #endregion

        #region Clean Up and Disposal
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        private void _btnClose_Click(object sender, EventArgs e)
        {
            // DialogResult is OK before any panel is closed. All three panels are closed, not only
            // the visible one, and the form closes last.
            DialogResult = DialogResult.OK;

            //trigger save
            _ucFilters.Close();
            _ucOverview.Close();
            _ucSettings.Close();

            Close();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - the contents of this method may not be modified and Form Editor might not be able to load this designer code.
        /// </summary>
        private void InitializeComponent()
        {
            this._picHeaderLeft = new PictureBox();
            this._btnClose = new GlassButton();
            this._pnlMainRounded = new RoundedPanel();
            this._ucOverview = new UCOverview();
            this._ucFilters = new UCFilters();
            this._ucSettings = new UCSettings();
            this._btnSettings = new GlassButton();
            this._btnOverview = new GlassButton();
            this._btnFilterConfiguration = new GlassButton();
            this._pnlHeaderRight = new Panel();
            this._lblOutlookToolbarProductName = new TransparentLabel();
            this._lblHeaderSolutionName = new TransparentLabel();
            ((System.ComponentModel.ISupportInitialize)(this._picHeaderLeft)).BeginInit();
            this._pnlMainRounded.SuspendLayout();
            this._pnlHeaderRight.SuspendLayout();
            this.SuspendLayout();
            // 
            // _picHeaderLeft
            // 
            this._picHeaderLeft.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this._picHeaderLeft.BackgroundImageLayout = ImageLayout.None;
            this._picHeaderLeft.Location = new System.Drawing.Point(0, 0);
            this._picHeaderLeft.Name = "_picHeaderLeft";
            this._picHeaderLeft.Size = new System.Drawing.Size(784, 60);
            this._picHeaderLeft.TabIndex = 2;
            this._picHeaderLeft.TabStop = false;
            // 
            // _btnClose
            // 
            this._btnClose.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this._btnClose.BackColor = Color.LightGray;
            this._btnClose.ForeColor = Color.Black;
            this._btnClose.Location = new System.Drawing.Point(697, 476);
            this._btnClose.Name = "_btnClose";
            this._btnClose.Size = new System.Drawing.Size(75, 23);
            this._btnClose.TabIndex = 3;
            this._btnClose.Text = "Close";
            this._btnClose.Click += new System.EventHandler(this._btnClose_Click);
            // 
            // _pnlMainRounded
            // 
            this._pnlMainRounded.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this._pnlMainRounded.AutoSize = true;
            this._pnlMainRounded.BackColor = Color.White;
            this._pnlMainRounded.BorderColor = Color.White;
            this._pnlMainRounded.Controls.Add(this._ucOverview);
            this._pnlMainRounded.Controls.Add(this._ucFilters);
            this._pnlMainRounded.Controls.Add(this._ucSettings);
            this._pnlMainRounded.Edge = 14;
            this._pnlMainRounded.Location = new System.Drawing.Point(98, 77);
            this._pnlMainRounded.Name = "_pnlMainRounded";
            this._pnlMainRounded.Padding = new Padding(6);
            this._pnlMainRounded.PenWidth = ((float)(2F));
            this._pnlMainRounded.Size = new System.Drawing.Size(674, 393);
            this._pnlMainRounded.TabIndex = 1;
            // 
            // _ucOverview
            // 
            this._ucOverview.Dock = DockStyle.Fill;
            this._ucOverview.Location = new System.Drawing.Point(6, 6);
            this._ucOverview.Margin = new Padding(0);
            this._ucOverview.Name = "_ucOverview";
            this._ucOverview.Size = new System.Drawing.Size(662, 381);
            this._ucOverview.TabIndex = 1;
            // 
            // _ucFilters
            // 
            this._ucFilters.BackColor = Color.Transparent;
            this._ucFilters.Dock = DockStyle.Fill;
            this._ucFilters.Location = new System.Drawing.Point(6, 6);
            this._ucFilters.Name = "_ucFilters";
            this._ucFilters.Size = new System.Drawing.Size(662, 381);
            this._ucFilters.TabIndex = 0;
            // 
            // _ucSettings
            // 
            this._ucSettings.BackColor = Color.Transparent;
            this._ucSettings.Dock = DockStyle.Fill;
            this._ucSettings.Location = new System.Drawing.Point(6, 6);
            this._ucSettings.Margin = new Padding(0);
            this._ucSettings.Name = "_ucSettings";
            this._ucSettings.Size = new System.Drawing.Size(662, 381);
            this._ucSettings.TabIndex = 0;
            // 
            // _btnSettings
            // 
            this._btnSettings.BackColor = Color.LightGray;
            this._btnSettings.ForeColor = Color.Black;
            this._btnSettings.ImageAlign = ContentAlignment.TopCenter;
            this._btnSettings.Location = new System.Drawing.Point(10, 247);
            this._btnSettings.Name = "_btnSettings";
            this._btnSettings.Size = new System.Drawing.Size(80, 64);
            this._btnSettings.TabIndex = 2;
            this._btnSettings.Text = "Settings";
            this._btnSettings.TextAlign = ContentAlignment.BottomCenter;
            this._btnSettings.Click += new System.EventHandler(this._btnSettings_Click);
            // 
            // _btnOverview
            // 
            this._btnOverview.BackColor = Color.LightGray;
            this._btnOverview.ForeColor = Color.Black;
            this._btnOverview.ImageAlign = ContentAlignment.TopCenter;
            this._btnOverview.Location = new System.Drawing.Point(10, 77);
            this._btnOverview.Name = "_btnOverview";
            this._btnOverview.Size = new System.Drawing.Size(80, 64);
            this._btnOverview.TabIndex = 0;
            this._btnOverview.Text = "Overview";
            this._btnOverview.TextAlign = ContentAlignment.BottomCenter;
            this._btnOverview.Click += new System.EventHandler(this._btnOverview_Click);
            // 
            // _btnFilterConfiguration
            // 
            this._btnFilterConfiguration.BackColor = Color.LightGray;
            this._btnFilterConfiguration.ForeColor = Color.Black;
            this._btnFilterConfiguration.ImageAlign = ContentAlignment.TopCenter;
            this._btnFilterConfiguration.Location = new System.Drawing.Point(10, 161);
            this._btnFilterConfiguration.Name = "_btnFilterConfiguration";
            this._btnFilterConfiguration.Size = new System.Drawing.Size(80, 64);
            this._btnFilterConfiguration.TabIndex = 0;
            this._btnFilterConfiguration.Text = "Filters";
            this._btnFilterConfiguration.TextAlign = ContentAlignment.BottomCenter;
            this._btnFilterConfiguration.Click += new System.EventHandler(this._btnFilterConfiguration_Click);
            // 
            // _pnlHeaderRight
            // 
            this._pnlHeaderRight.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this._pnlHeaderRight.BackgroundImageLayout = ImageLayout.None;
            this._pnlHeaderRight.Controls.Add(this._lblOutlookToolbarProductName);
            this._pnlHeaderRight.Controls.Add(this._lblHeaderSolutionName);
            this._pnlHeaderRight.Location = new System.Drawing.Point(565, 0);
            this._pnlHeaderRight.Name = "_pnlHeaderRight";
            this._pnlHeaderRight.Size = new System.Drawing.Size(219, 60);
            this._pnlHeaderRight.TabIndex = 4;
            // 
            // _lblOutlookToolbarProductName
            // 
            this._lblOutlookToolbarProductName.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this._lblOutlookToolbarProductName.Caption = "Outlook Toolbar v3.0.0";
            this._lblOutlookToolbarProductName.DimmedColor = Color.White;
            this._lblOutlookToolbarProductName.ForeColor = Color.White;
            this._lblOutlookToolbarProductName.Location = new System.Drawing.Point(0, 21);
            this._lblOutlookToolbarProductName.Name = "_lblOutlookToolbarProductName";
            this._lblOutlookToolbarProductName.Opacity = 0;
            this._lblOutlookToolbarProductName.Size = new System.Drawing.Size(219, 16);
            this._lblOutlookToolbarProductName.TabIndex = 1;
            this._lblOutlookToolbarProductName.TextAlign = PellaLor.Common.Windows.Controls.TransparentLabel.TextAlignment.Right;
            // 
            // _lblHeaderSolutionName
            // 
            this._lblHeaderSolutionName.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this._lblHeaderSolutionName.Caption = "PellaLor Exchange Module";
            this._lblHeaderSolutionName.DimmedColor = Color.White;
            this._lblHeaderSolutionName.ForeColor = Color.White;
            this._lblHeaderSolutionName.Location = new System.Drawing.Point(0, 3);
            this._lblHeaderSolutionName.Name = "_lblHeaderSolutionName";
            this._lblHeaderSolutionName.Opacity = 0;
            this._lblHeaderSolutionName.Size = new System.Drawing.Size(219, 16);
            this._lblHeaderSolutionName.TabIndex = 0;
            this._lblHeaderSolutionName.TextAlign = PellaLor.Common.Windows.Controls.TransparentLabel.TextAlignment.Right;
            // 
            // ConfigurationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(229)))), ((int)(((byte)(216)))));
            this.ClientSize = new System.Drawing.Size(784, 502);
            this.Controls.Add(this._pnlHeaderRight);
            this.Controls.Add(this._btnClose);
            this.Controls.Add(this._picHeaderLeft);
            this.Controls.Add(this._pnlMainRounded);
            this.Controls.Add(this._btnSettings);
            this.Controls.Add(this._btnOverview);
            this.Controls.Add(this._btnFilterConfiguration);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(400, 400);
            this.Name = "ConfigurationForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PellaLor :: Configuration";
            this.VisibleChanged += new System.EventHandler(this.ConfigurationForm_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this._picHeaderLeft)).EndInit();
            this._pnlMainRounded.ResumeLayout(false);
            this._pnlHeaderRight.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion


    }
}
