namespace PellaLor.Exchange.Toolbar.Outlook.UI
{
    partial class FirstTimeSendReceiveInformationMessageBox
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox _picInformation;
        private PellaLor.Common.Windows.Controls.GlassButton _btnOk;
        private PellaLor.Common.Windows.Controls.HtmlLabel _lblHtmlText;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            _picInformation = new System.Windows.Forms.PictureBox();
            _btnOk = new PellaLor.Common.Windows.Controls.GlassButton();
            _lblHtmlText = new PellaLor.Common.Windows.Controls.HtmlLabel();
            ((System.ComponentModel.ISupportInitialize)_picInformation).BeginInit();
            SuspendLayout();
            // 
            // _picInformation
            // 
            _picInformation.Location = new System.Drawing.Point(13, 13);
            _picInformation.Name = "_picInformation";
            _picInformation.Size = new System.Drawing.Size(32, 32);
            _picInformation.TabIndex = 0;
            _picInformation.TabStop = false;
            // 
            // _btnOk
            // 
            _btnOk.BackColor = System.Drawing.Color.LightGray;
            _btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            _btnOk.ForeColor = System.Drawing.Color.Black;
            _btnOk.Location = new System.Drawing.Point(400, 158);
            _btnOk.Name = "_btnOk";
            _btnOk.Size = new System.Drawing.Size(75, 23);
            _btnOk.TabIndex = 1;
            _btnOk.Text = "Ok";
            // 
            // _lblHtmlText
            // 
            _lblHtmlText.Location = new System.Drawing.Point(62, 13);
            _lblHtmlText.Name = "_lblHtmlText";
            _lblHtmlText.Size = new System.Drawing.Size(413, 130);
            _lblHtmlText.TabIndex = 2;
            // 
            // FirstTimeSendReceiveInformationMessageBox
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(487, 193);
            Controls.Add(_lblHtmlText);
            Controls.Add(_btnOk);
            Controls.Add(_picInformation);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FirstTimeSendReceiveInformationMessageBox";
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "FirstTimeSendReceiveInformationMessageBox";
            ((System.ComponentModel.ISupportInitialize)_picInformation).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
