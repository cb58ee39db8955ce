/*
 * Runs an update check and, if the user asks, the update itself for the add-in, keeping the form
 * responsive by doing the slow work on one background thread at a time held in _wrkThread. The
 * constructor starts CheckForUpdate, whose result decides whether the Update button is enabled and
 * whether release notes or an "already latest" message is shown. Clicking Update starts RunUpdate,
 * which closes the form on success or shows a failure message otherwise. Both workers report
 * through OnUpdateProgressCallback and touch controls only via SyncInvoke. Update-check handling
 * in AddinBackgroundWorker is ended when the form is built and begun again when it is disposed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Threading;
using PellaLor.Common.Windows.Controls;
using PellaLor.Exchange.Toolbar.Outlook.Resources.Text;
using PellaLor.Exchange.Toolbar.Outlook.Update;

namespace PellaLor.Exchange.Toolbar.Outlook.UI
{
    /// <summary>
    ///   Represents the update form for the addin
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class UpdateForm : UIBaseForm
    { 
        /// <summary>
        ///   The wrk thread
        /// </summary>
        private Thread _wrkThread;

        /// <summary>
        ///   Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        ///   The button update
        /// </summary>
        private GlassButton _btnUpdate;

        /// <summary>
        ///   the _btn close
        /// </summary>
        private GlassButton _btnClose;

        /// <summary>
        ///   The label progress text
        /// </summary>
        private HtmlLabel _lblProgressText;

        /// <summary>
        ///   The groupbox release notes
        /// </summary>
        private OutlookGroupBox _grpReleaseNotes;

        /// <summary>
        ///   the text release notes
        /// </summary>
        private TextBox _txtReleaseNotes;

        public UpdateForm()
        {
            InitializeComponent();

            // InitializeComponent already creates the container, so this only matters if that ever
            // stops doing so.
            if (components == null)
            {
                components = new Container();
            }

            // Wraps OnDispose in a ComponentDisposer held by components, so it is disposed along
            // with the form's other components in Dispose.
            components.Add(new ComponentDisposer(OnDispose));

            // Paired with the BeginUpdateCheckHandling call in OnDispose.
            ObjectContainer.ResolveSingleton<AddinBackgroundWorker>(true).EndUpdateCheckHandling();

            // Replaces the designer's placeholder title with a localized one formatted with the
            // product's short name.
            Text = String.Format(AddinModuleTextResources.GetText(LanguageID, AddinModuleTextResources.TextIDUpdateProductName), AddinConfiguration.ProductShortName(LanguageID));
            // A background thread does not keep the process alive if the form is left open at
            // shutdown.
            _wrkThread = new Thread(CheckForUpdate) { IsBackground = true, Name = "ThreadCheckForUpdate" };
            _wrkThread.Start();
        }

        /// <summary>
        /// Clicked Update button
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void _btnUpdate_Click(object sender, EventArgs e)
        {
            // The Update button is only enabled once CheckForUpdate has found updates, so this
            // runs after that check has finished its UI work.
            _wrkThread = new Thread(RunUpdate) { IsBackground = true, Name = "ThreadRunUpdate" };
            _wrkThread.Start();
        }

        /// <summary>
        /// Clicked Close button
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void _btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        ///   Checks for update
        /// </summary>
        private void CheckForUpdate()
        {
            bool haveUpdates;
            string description;
            try
            {
                // Shows the starting message at 0 of 100 before the manager reports its own
                // progress.
                OnUpdateProgressCallback(0, 100, AddinModuleTextResources.GetText(ToolbarEnvironment.LanguageID, AddinModuleTextResources.TextIDRetrievingUpdateInformation));
                Thread.Sleep(500);
                UpdateManager.Initialize();
                // A failed check and a successful check with no updates both fall to the else
                // branch and show the "already latest" message.
                if (UpdateManager.CheckForUpdate(ToolbarEnvironment.LanguageID, false, OnUpdateProgressCallback, out haveUpdates, out description) && haveUpdates)
                {
                    this.SyncInvoke(() =>
                                            {
                                                _btnClose.Enabled = true;
                                                _btnUpdate.Enabled = true;
                                                _txtReleaseNotes.Text = description;
                                            });
                }
                else
                {
                    this.SyncInvoke(() =>
                                            {
                                                _btnClose.Enabled = true;
                                                _btnUpdate.Enabled = false;
                                                _lblProgressText.Text = "<html><body>" + String.Format(AddinModuleTextResources.GetText(ToolbarEnvironment.LanguageID, AddinModuleTextResources.TextIDAlreadyLatestVersion), AddinConfiguration.ProductName,
                                                                                                       AddinConfiguration.ProductVersion) + "</body></html>";
                                            });
                }
            }
            catch (ThreadAbortException)
            {
            }
            finally
            {
                // Cleared so that Dispose does not try to abort a thread that has already
                // finished.
                _wrkThread = null;
            }
        }

        /// <summary>
        ///   Runs the update
        /// </summary>
        private void RunUpdate()
        {
            try
            {
                // Both buttons are disabled while the update runs so it cannot be started twice or
                // the form closed midway.
                this.SyncInvoke(() =>
                                        {
                                            _btnClose.Enabled = false;
                                            _btnUpdate.Enabled = false;
                                        });
                UpdateManager.Initialize();
                if (UpdateManager.RunUpdate(ToolbarEnvironment.LanguageID, false, OnUpdateProgressCallback))
                {
                    // Cleared before closing so that a Dispose reached from this Close finds no
                    // thread to abort, which would be this same thread.
                    _wrkThread = null;
                    this.SyncInvoke(() => Close());
                }
                else
                {
                    this.SyncInvoke(() =>
                                            {
                                                _btnClose.Enabled = true;
                                                // Update stays disabled after a failed download;
                                                // only Close is offered.
                                                _btnUpdate.Enabled = false;
                                                _lblProgressText.Text =
                                                    "<html><body>" + AddinModuleTextResources.GetText(ToolbarEnvironment.LanguageID, AddinModuleTextResources.TextIDFailedToDownloadUpdate) + "</body></html>";
                                            });
                }
            }
            catch (ThreadAbortException)
            {
            }
            finally
            {
                _wrkThread = null;
            }
        }

        /// <summary>
        ///   Called to display update progress
        /// </summary>
        /// <param name="progress">Process reached</param>
        /// <param name="max">Max possible</param>
        /// <param name="message">A description</param>
        private void OnUpdateProgressCallback(int progress, int max, string message)
        {
            // Invoked from worker threads, so the label is changed on its own UI thread.
            _lblProgressText.SyncInvoke(() =>
                   {
                       _lblProgressText.Text = "<html><body>" + message + "</body></html>";
                       // Invalidate followed by Update repaints the label at once instead of
                       // waiting for the next idle paint.
                       _lblProgressText.Invalidate();
                       _lblProgressText.Update();
                   });
        }

        /// <summary>
        ///   Clean up any used resources
        /// </summary>
        /// <param name="disposing">
        ///   True if managed resources should be disposed, otherwise false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The worker is stopped first so it cannot update controls that are about to be
            // disposed.
            if (disposing && _wrkThread != null)
            {
                ThreadHelper.AbortThread(_wrkThread);
                _wrkThread = null;
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        ///   Fired on dispose
        /// </summary>
        /// <param name="disposing">Are form being disposed</param>
        private static void OnDispose(bool disposing)
        {
            // Only a real dispose, not a finalizer pass, resumes update-check handling.
            if (disposing)
            {
                ObjectContainer.ResolveSingleton<AddinBackgroundWorker>(true).BeginUpdateCheckHandling();
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Both buttons start disabled and are enabled by the workers; the Close button also
        /// carries DialogResult.Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._btnUpdate = new PellaLor.Common.Windows.Controls.GlassButton();
            this._btnClose = new PellaLor.Common.Windows.Controls.GlassButton();
            this._lblProgressText = new PellaLor.Common.Windows.Controls.HtmlLabel();
            this._grpReleaseNotes = new PellaLor.Common.Windows.Controls.OutlookGroupBox(this.components);
            this._txtReleaseNotes = new System.Windows.Forms.TextBox();
            this._grpReleaseNotes.SuspendLayout();
            this.SuspendLayout();
            // 
            // _btnUpdate
            // 
            this._btnUpdate.BackColor = System.Drawing.Color.LightGray;
            this._btnUpdate.Enabled = false;
            this._btnUpdate.ForeColor = System.Drawing.Color.Black;
            this._btnUpdate.Location = new System.Drawing.Point(363, 12);
            this._btnUpdate.Name = "_btnUpdate";
            this._btnUpdate.Size = new System.Drawing.Size(75, 23);
            this._btnUpdate.TabIndex = 0;
            this._btnUpdate.Text = "Update";
            this._btnUpdate.Click += new System.EventHandler(this._btnUpdate_Click);
            // 
            // _btnClose
            // 
            this._btnClose.BackColor = System.Drawing.Color.LightGray;
            this._btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnClose.Enabled = false;
            this._btnClose.ForeColor = System.Drawing.Color.Black;
            this._btnClose.Location = new System.Drawing.Point(363, 41);
            this._btnClose.Name = "_btnClose";
            this._btnClose.Size = new System.Drawing.Size(75, 23);
            this._btnClose.TabIndex = 1;
            this._btnClose.Text = "Close";
            this._btnClose.Click += new System.EventHandler(this._btnClose_Click);
            // 
            // _lblProgressText
            // 
            this._lblProgressText.Location = new System.Drawing.Point(13, 12);
            this._lblProgressText.Name = "_lblProgressText";
            this._lblProgressText.Size = new System.Drawing.Size(344, 52);
            this._lblProgressText.TabIndex = 3;
            // 
            // _grpReleaseNotes
            // 
            this._grpReleaseNotes.Controls.Add(this._txtReleaseNotes);
            this._grpReleaseNotes.Icon = null;
            this._grpReleaseNotes.Image = null;
            this._grpReleaseNotes.IsTransparent = false;
            this._grpReleaseNotes.LineColor = System.Drawing.SystemColors.Highlight;
            this._grpReleaseNotes.Location = new System.Drawing.Point(13, 80);
            this._grpReleaseNotes.Name = "_grpReleaseNotes";
            this._grpReleaseNotes.Padding = new System.Windows.Forms.Padding(7, 20, 7, 7);
            this._grpReleaseNotes.Size = new System.Drawing.Size(425, 124);
            this._grpReleaseNotes.TabIndex = 4;
            this._grpReleaseNotes.Text = "Release notes";
            // 
            // _txtReleaseNotes
            // 
            this._txtReleaseNotes.Dock = System.Windows.Forms.DockStyle.Fill;
            this._txtReleaseNotes.Location = new System.Drawing.Point(7, 20);
            this._txtReleaseNotes.Multiline = true;
            this._txtReleaseNotes.Name = "_txtReleaseNotes";
            this._txtReleaseNotes.ReadOnly = true;
            this._txtReleaseNotes.Size = new System.Drawing.Size(411, 97);
            this._txtReleaseNotes.TabIndex = 0;
            // 
            // UpdateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(450, 216);
            this.Controls.Add(this._grpReleaseNotes);
            this.Controls.Add(this._lblProgressText);
            this.Controls.Add(this._btnClose);
            this.Controls.Add(this._btnUpdate);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Update |PRODUCTNAME|";
            this._grpReleaseNotes.ResumeLayout(false);
            this._grpReleaseNotes.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
