/*
 * Shows a modal yes/no warning with an icon and a localized description, and reports the user's
 * choice through DialogResult. The constructor builds the controls, then replaces the designer's
 * fixed English captions with texts for the form's LanguageID. Each of the three buttons sets
 * DialogResult and closes the form. The third button also sets
 * AddinConfiguration.DoNotShowCacheModeWarning to true before returning No.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using PellaLor.Common.Windows;
using PellaLor.Common.Resources;
using PellaLor.Common.Windows.Controls;
using PellaLor.Common.Resources.Text;
using PellaLor.Exchange.Toolbar.Outlook.Resources.Text;

namespace PellaLor.Exchange.Toolbar.Outlook.UI
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CacheModeWarning : UIBaseForm
    {
        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private PictureBox _picWarningIcon;
        private HtmlLabel _lblCacheModeWarningDescription;
        private GlassButton _btnYes;
        private GlassButton _btnNo;
        private GlassButton _btnNoDontAskAgain;
        #endregion


        #region Constructor and Special Methods
        public CacheModeWarning()
        {
            InitializeComponent();

            // The icon is a bitmap embedded in the common Windows resource assembly, not set by
            // the designer, so the picture box stays empty until this line runs.
            _picWarningIcon.Image = (Image)ResourceExtractor.LoadBitmap(
                "PellaLor.Common.Windows.Resources.Windows.Images.warningIcon.gif",
                global::PellaLor.Common.Windows.ResourcePathDefinitions.ResourceAssembly);

            // Texts are looked up after InitializeComponent so they overwrite the designer
            // captions such as "Yes" and "No, don't ask again".
            _btnNoDontAskAgain.Text = AddinModuleTextResources.GetText(LanguageID,
                AddinModuleTextResources.ResourceFields.CacheModeWarningDontAskAgainButton);
            _lblCacheModeWarningDescription.Text = AddinModuleTextResources.GetText(LanguageID,
                AddinModuleTextResources.ResourceFields.CacheModeWarningDescription);
            _btnYes.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.ResourceFields.YesPhrase);
            _btnNo.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.ResourceFields.NoPhrase);
            Text = AddinModuleTextResources.GetText(LanguageID, AddinModuleTextResources.ResourceFields.CacheModeWarningTitle);
        }
        #endregion


        #region Events
        private void _btnNo_Click(object sender, EventArgs e)
        {
            // Setting DialogResult before Close makes a ShowDialog caller receive No.
            DialogResult = DialogResult.No;
            Close();
        }

        private void _btnYes_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Yes;
            Close();
        }

        private void _btnNoDontAskAgain_Click(object sender, EventArgs e)
        {
            // The flag is stored before closing, but the dialog still returns No. A caller
            // therefore gets the same result as from the plain No button and can only tell the two
            // apart through this configuration flag.
            AddinConfiguration.DoNotShowCacheModeWarning = true;
            DialogResult = DialogResult.No;
            Close();
        }
        #endregion

        #region Methods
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

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._picWarningIcon = new System.Windows.Forms.PictureBox();
            this._lblCacheModeWarningDescription = new PellaLor.Common.Windows.Controls.HtmlLabel();
            this._btnYes = new PellaLor.Common.Windows.Controls.GlassButton();
            this._btnNo = new PellaLor.Common.Windows.Controls.GlassButton();
            this._btnNoDontAskAgain = new PellaLor.Common.Windows.Controls.GlassButton();
            ((System.ComponentModel.ISupportInitialize)(this._picWarningIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // _picWarningIcon
            // 
            this._picWarningIcon.Location = new System.Drawing.Point(13, 13);
            this._picWarningIcon.Name = "_picWarningIcon";
            this._picWarningIcon.Size = new System.Drawing.Size(32, 32);
            this._picWarningIcon.TabIndex = 0;
            this._picWarningIcon.TabStop = false;
            // 
            // _lblCacheModeWarningDescription
            // 
            this._lblCacheModeWarningDescription.Location = new System.Drawing.Point(52, 13);
            this._lblCacheModeWarningDescription.Name = "_lblCacheModeWarningDescription";
            this._lblCacheModeWarningDescription.Size = new System.Drawing.Size(431, 187);
            this._lblCacheModeWarningDescription.TabIndex = 1;
            // 
            // _btnYes
            // 
            this._btnYes.BackColor = System.Drawing.Color.LightGray;
            this._btnYes.ForeColor = System.Drawing.Color.Black;
            this._btnYes.Location = new System.Drawing.Point(190, 177);
            this._btnYes.Name = "_btnYes";
            this._btnYes.Size = new System.Drawing.Size(75, 23);
            this._btnYes.TabIndex = 3;
            this._btnYes.Text = "Yes";
            this._btnYes.Click += new System.EventHandler(this._btnYes_Click);
            // 
            // _btnNo
            // 
            this._btnNo.BackColor = System.Drawing.Color.LightGray;
            this._btnNo.ForeColor = System.Drawing.Color.Black;
            this._btnNo.Location = new System.Drawing.Point(271, 177);
            this._btnNo.Name = "_btnNo";
            this._btnNo.Size = new System.Drawing.Size(75, 23);
            this._btnNo.TabIndex = 3;
            this._btnNo.Text = "No";
            this._btnNo.Click += new System.EventHandler(this._btnNo_Click);
            // 
            // _btnNoDontAskAgain
            // 
            this._btnNoDontAskAgain.BackColor = System.Drawing.Color.LightGray;
            this._btnNoDontAskAgain.ForeColor = System.Drawing.Color.Black;
            this._btnNoDontAskAgain.Location = new System.Drawing.Point(352, 177);
            this._btnNoDontAskAgain.Name = "_btnNoDontAskAgain";
            this._btnNoDontAskAgain.Size = new System.Drawing.Size(131, 23);
            this._btnNoDontAskAgain.TabIndex = 3;
            this._btnNoDontAskAgain.Text = "No, don\'t ask again";
            this._btnNoDontAskAgain.Click += new System.EventHandler(this._btnNoDontAskAgain_Click);
            // 
            // CacheModeWarning
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(499, 241);
            this.Controls.Add(this._btnNoDontAskAgain);
            this.Controls.Add(this._btnNo);
            this.Controls.Add(this._btnYes);
            this.Controls.Add(this._lblCacheModeWarningDescription);
            this.Controls.Add(this._picWarningIcon);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CacheModeWarning";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "CacheModeWarning";
            ((System.ComponentModel.ISupportInitialize)(this._picWarningIcon)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
        #endregion
    }
}
