/*
 * Shows a waiting message with a busy indicator until the toolbar environment's ToolbarEnabled
 * state is known, then closes itself with DialogResult.OK. A 500 ms timer polls that state; the
 * Close button and, through the base form, the Escape key end the wait with Cancel instead. The
 * "Why" link opens an explanatory message box and pauses polling while it is shown.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls;
using PellaLor.Exchange.Toolbar.Outlook.Resources.Text;

namespace PellaLor.Exchange.Toolbar.Outlook.UI
{
    /// <summary>
    ///   Represents the wait for initialization form
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class WaitForInitialisationForm : UIBaseForm
    {
        private readonly OutlookToolbarEnvironment _environment;

        /// <summary>
        ///   Required designer variable.
        /// </summary>
        private IContainer components;

        /*** Controls ***/

        private PellaLor.Common.Windows.Controls.BusyIndicator busyIndicator1;

        private PellaLor.Common.Windows.Controls.GlassButton _btnClose;

        private PellaLor.Common.Windows.Controls.HtmlLabel _lblHtml;

        private LinkLabel _btnWhy;

        private Timer _timer;

        /// <summary>
        ///   Creates a new instance of the class.
        /// </summary>
        public WaitForInitialisationForm()
        {
            InitializeComponent();
            // A direct cast, unlike the base class's as-cast, so a singleton of another type
            // throws here, and a null one fails on the next line.
            _environment = (OutlookToolbarEnvironment) ObjectContainer.ResolveSingleton<ToolbarEnvironment>(true);
            _lblHtml.Text = AddinModuleTextResources.GetText(_environment.LanguageID, TextIds.SW_000404);
            busyIndicator1.Start();
            // Polling starts only after the message and indicator are set up.
            _timer.Enabled = true;
        }

        private void _btnWhy_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (var f = new WaitForInitialisationInfoMessageBox())
            {
                // Paused because the timer still ticks while the modal box runs, and a tick could
                // close this form underneath it.
                _timer.Enabled = false;
                f.Message = AddinModuleTextResources.GetText(_environment.LanguageID, TextIds.SW_000406);
                f.Text = AddinModuleTextResources.GetText(_environment.LanguageID, TextIds.SW_000405);
                f.ShowDialog(this);
                _timer.Enabled = true;
            }
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            // Either True or False ends the wait; only Unknown keeps the form open.
            if (_environment.ToolbarEnabled != TriState.Unknown)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        ///   Clean up any used resources
        /// </summary>
        /// <param name="disposing">
        ///   True if managed resources should be disposed, otherwise false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // components holds the timer, so disposing it also stops polling.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The timer is created in components and left disabled here; the constructor enables it.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            busyIndicator1 = new PellaLor.Common.Windows.Controls.BusyIndicator();
            _btnClose = new PellaLor.Common.Windows.Controls.GlassButton();
            _lblHtml = new PellaLor.Common.Windows.Controls.HtmlLabel();
            _btnWhy = new System.Windows.Forms.LinkLabel();
            _timer = new System.Windows.Forms.Timer(components);
            SuspendLayout();
            // 
            // busyIndicator1
            // 
            busyIndicator1.Location = new System.Drawing.Point(12, 12);
            busyIndicator1.Name = "busyIndicator1";
            busyIndicator1.Size = new System.Drawing.Size(43, 43);
            busyIndicator1.TabIndex = 0;
            busyIndicator1.Text = "busyIndicator1";
            // 
            // _btnClose
            // 
            _btnClose.BackColor = System.Drawing.Color.LightGray;
            _btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            _btnClose.ForeColor = System.Drawing.Color.Black;
            _btnClose.Location = new System.Drawing.Point(399, 92);
            _btnClose.Name = "_btnClose";
            _btnClose.Size = new System.Drawing.Size(75, 23);
            _btnClose.TabIndex = 1;
            _btnClose.Text = "Close";
            // 
            // _lblHtml
            // 
            _lblHtml.Location = new System.Drawing.Point(64, 12);
            _lblHtml.Name = "_lblHtml";
            _lblHtml.Size = new System.Drawing.Size(410, 64);
            _lblHtml.TabIndex = 3;
            // 
            // _btnWhy
            // 
            _btnWhy.AutoSize = true;
            _btnWhy.Location = new System.Drawing.Point(61, 92);
            _btnWhy.Name = "_btnWhy";
            _btnWhy.Size = new System.Drawing.Size(140, 13);
            _btnWhy.TabIndex = 4;
            _btnWhy.TabStop = true;
            _btnWhy.Text = "Why do I see this message?";
            _btnWhy.LinkClicked += _btnWhy_LinkClicked;
            // 
            // _timer
            // 
            _timer.Interval = 500;
            _timer.Tick += _timer_Tick;
            // 
            // WaitForInitialisationForm
            // 
            BackColor = System.Drawing.SystemColors.ControlLight;
            ClientSize = new System.Drawing.Size(486, 137);
            Controls.Add(_btnWhy);
            Controls.Add(_lblHtml);
            Controls.Add(_btnClose);
            Controls.Add(busyIndicator1);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "WaitForInitialisationForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Please wait... Initializing filter settings";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
