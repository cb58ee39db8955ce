/*
 * Shows a fixed-size information dialog with an icon, an HTML-capable label and an OK button whose
 * DialogResult is OK. The constructor lays out the controls first and then loads the icon bitmap
 * from a resource assembly. The caller supplies the text through Message before showing the form.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace PellaLor.Exchange.Toolbar.Outlook.UI
{
	[global::System.Runtime.InteropServices.ComVisible(false)]
	public class WaitForInitialisationInfoMessageBox : global::System.Windows.Forms.Form
	{
		private global::System.ComponentModel.IContainer components;
		private global::PellaLor.Common.Windows.Controls.GlassButton _btnOk;
		private global::System.Windows.Forms.PictureBox _picInformation;
		private global::PellaLor.Common.Windows.Controls.HtmlLabel _lblInformation;

		public WaitForInitialisationInfoMessageBox()
		{
			this.InitializeComponent();
            // Must run after InitializeComponent, because _picInformation is only created there.
            _picInformation.Image = global::PellaLor.Common.Resources.ResourceExtractor.LoadBitmap("PellaLor.Common.Windows.Resources.Windows.Images.informationicon.gif", global::PellaLor.Common.Windows.ResourcePathDefinitions.ResourceAssembly);
		}

	    /// <summary>
	    /// Write-only: the text goes straight into the label and cannot be read back through this
	    /// form.
	    /// </summary>
	    internal string Message
	    {
	        set { _lblInformation.Text = value; }
	    }

	    /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && null != this.components )
			{
				this.components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            _btnOk = new PellaLor.Common.Windows.Controls.GlassButton();
            _picInformation = new System.Windows.Forms.PictureBox();
            _lblInformation = new PellaLor.Common.Windows.Controls.HtmlLabel();
            ((System.ComponentModel.ISupportInitialize)(this._picInformation)).BeginInit();
            this.SuspendLayout();
            // 
            // _btnOk
            // 
            this._btnOk.BackColor = System.Drawing.Color.LightGray;
            this._btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btnOk.ForeColor = System.Drawing.Color.Black;
            this._btnOk.Location = new System.Drawing.Point(350, 156);
            this._btnOk.Name = "_btnOk";
            this._btnOk.Size = new System.Drawing.Size(75, 23);
            this._btnOk.TabIndex = 0;
            this._btnOk.Text = "OK";
            // 
            // _picInformation
            // 
            this._picInformation.Location = new System.Drawing.Point(12, 12);
            this._picInformation.Name = "_picInformation";
            this._picInformation.Size = new System.Drawing.Size(32, 32);
            this._picInformation.TabIndex = 1;
            this._picInformation.TabStop = false;
            // 
            // _lblInformation
            // 
            this._lblInformation.Location = new System.Drawing.Point(51, 12);
            this._lblInformation.Name = "_lblInformation";
            this._lblInformation.Size = new System.Drawing.Size(374, 138);
            this._lblInformation.TabIndex = 2;
            // 
            // WaitForInitialisationInfoMessageBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.ClientSize = new System.Drawing.Size(437, 191);
            this.Controls.Add(this._lblInformation);
            this.Controls.Add(this._picInformation);
            this.Controls.Add(this._btnOk);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WaitForInitialisationInfoMessageBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Why am I seeing this?";
            ((System.ComponentModel.ISupportInitialize)(this._picInformation)).EndInit();
            this.ResumeLayout(false);

		}

		#endregion
	}
}
