/*
 * Shows a warning dialog with localized text: the constructor resolves the shared
 * ToolbarEnvironment, takes its LanguageID and looks up the not-initialised message for that
 * language. The label is anchored on all four sides and the OK button to the bottom-right, so if
 * the form is resized, the button stays in the corner while the text area stretches.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls;
using PellaLor.Exchange.Toolbar.Outlook.Resources.Text;

namespace PellaLor.Exchange.Toolbar.Outlook.UI
{
	[global::System.Runtime.InteropServices.ComVisible(false)]
	public class WarningNotInitialisedForm : global::System.Windows.Forms.Form
	{
		private global::System.ComponentModel.IContainer components;
		private global::System.Windows.Forms.PictureBox _picWarning;
		private global::PellaLor.Common.Windows.Controls.HtmlLabel _lblWarning;
		private global::PellaLor.Common.Windows.Controls.GlassButton _btnOk;

		public WarningNotInitialisedForm()
		{
			this.InitializeComponent();
            _picWarning.Image = global::PellaLor.Common.Resources.ResourceExtractor.LoadBitmap("PellaLor.Common.Windows.Resources.Windows.Images.warningIcon.gif", global::PellaLor.Common.Windows.ResourcePathDefinitions.ResourceAssembly);

		    // Needs a ToolbarEnvironment that ObjectContainer can resolve when the form is built.
		    // The lookup happens only once, so a later language change does not update an open
		    // dialog.
		    _lblWarning.Text = AddinModuleTextResources.GetText(ObjectContainer.ResolveSingleton<ToolbarEnvironment>(true).LanguageID, AddinModuleTextId.NotInitialisedDialogText);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && null != this.components )
				this.components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            _picWarning = new System.Windows.Forms.PictureBox();
            _lblWarning = new PellaLor.Common.Windows.Controls.HtmlLabel();
            _btnOk = new PellaLor.Common.Windows.Controls.GlassButton();
            ((System.ComponentModel.ISupportInitialize)(this._picWarning)).BeginInit();
            this.SuspendLayout();
            // 
            // _picWarning
            // 
            this._picWarning.Location = new System.Drawing.Point(12, 12);
            this._picWarning.Name = "_picWarning";
            this._picWarning.Size = new System.Drawing.Size(32, 32);
            this._picWarning.TabIndex = 0;
            this._picWarning.TabStop = false;
            // 
            // _lblWarning
            // 
            this._lblWarning.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this._lblWarning.Location = new System.Drawing.Point(51, 12);
            this._lblWarning.Name = "_lblWarning";
            this._lblWarning.Size = new System.Drawing.Size(471, 234);
            this._lblWarning.TabIndex = 1;
            // 
            // _btnOk
            // 
            this._btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnOk.BackColor = System.Drawing.Color.LightGray;
            this._btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btnOk.ForeColor = System.Drawing.Color.Black;
            this._btnOk.Location = new System.Drawing.Point(447, 252);
            this._btnOk.Name = "_btnOk";
            this._btnOk.Size = new System.Drawing.Size(75, 23);
            this._btnOk.TabIndex = 2;
            this._btnOk.Text = "Ok";
            // 
            // WarningNotInitialisedForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.ClientSize = new System.Drawing.Size(534, 287);
            this.Controls.Add(this._btnOk);
            this.Controls.Add(this._lblWarning);
            this.Controls.Add(this._picWarning);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WarningNotInitialisedForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Warning - toolbar not initialized";
            ((System.ComponentModel.ISupportInitialize)(this._picWarning)).EndInit();
            this.ResumeLayout(false);
		}
		#endregion
	}
}
