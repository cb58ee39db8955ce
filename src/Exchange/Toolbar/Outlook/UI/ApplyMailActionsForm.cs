/*
 * A borderless, top-most window centred on its parent that shows a wait label and a progress bar
 * and, once shown, runs an optional work callback on a new thread. The worker reports through
 * SetProgress, StartProgress and StopProgress, each of which hands its update to
 * ControlsHelper.SyncInvoke with the progress bar as the target control. WorkCallback has to be
 * set before the form is shown, because OnShown is the only place it is read.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using PellaLor.Common.Windows.Controls;
using System.ComponentModel;

namespace PellaLor.Exchange.Toolbar.Outlook.UI
{
	/// <summary>
	/// The window applying mail actions (disply a progress bar).
	/// </summary>
	[ComVisible (false)]
	public class ApplyMailActionsForm : Form
	{
		#region Members.
		private ExProgressBar _ctrlProgressBar;
		private Label _lblPleaseWait;
		/// <summary>
		/// When this stays null, showing the form starts no thread and the bar changes only through
		/// direct calls.
		/// </summary>
		private System.Action  _wrkCallback = null;
		/// <summary>
		/// Read only in OnPaint, and the setter does not invalidate, so a change shows on the next
		/// repaint.
		/// </summary>
		private bool _paintBorder = false;
		private IContainer components = null;
		#endregion

		/// <summary>
		/// The ctor.
		/// </summary>
		public ApplyMailActionsForm ()
		{
			InitializeComponent ();
		}

		#region Properties.

		/// <summary>
		/// Allows to paint a border.
		/// </summary>
		public bool PaintBorder
		{
			get
			{
				return _paintBorder;
			}
			set
			{
				_paintBorder = value;
			}
		}

		/// <summary>
		/// Sets a text (aka please wait or sth like this).
		/// </summary>
		internal string WaitText
		{
			set
			{
				// Unlike the progress methods, this writes the label directly, so it must be set
				// on the thread that owns the form.
				_lblPleaseWait.Text = value;
			}
		}
		/// <summary>
		/// Gets a current position.
		/// </summary>
		internal int CurrentPosition
		{
			get
			{
				return _ctrlProgressBar.Position;
			}
		}

		#endregion

		#region Public methods.
		/// <summary>
		/// Allows to set a progress.
		/// </summary>
		/// <param name="min">A minimum value.</param>
		/// <param name="max">A maximum value.</param>
		/// <param name="current">A current position.</param>
		internal void SetProgress (int min, int max, int current)
		{
			// Min and max are set before the position so the new position is applied against the
			// new range.
			ControlsHelper.SyncInvoke (_ctrlProgressBar, delegate ()
			{
				_ctrlProgressBar.PositionMin = min;
				_ctrlProgressBar.PositionMax = max;
				_ctrlProgressBar.Position = current;
			});
		}

		/// <summary>
		/// Allows to start a progress.
		/// </summary>
		/// <param name="fromPos">A start position.</param>
		/// <param name="toPos">An ending position.</param>
		internal void StartProgress (int fromPos, int toPos)
		{
			ControlsHelper.SyncInvoke (_ctrlProgressBar, delegate ()
			{
				_ctrlProgressBar.StartProgress (fromPos, toPos);
			});
		}

		/// <summary>
		/// Allows to stop a progress.
		/// </summary>
		internal void StopProgress ()
		{
			ControlsHelper.SyncInvoke (_ctrlProgressBar, () => _ctrlProgressBar.StopProgress ());
		}

		#endregion

		#region Public properties.
		/// <summary>
		/// A callback to execute inside a form.
		/// </summary>
		internal System.Action WorkCallback
		{
			set
			{
				_wrkCallback = value;
			}
		}
		#endregion

		#region Overriden.
		/// <summary>
		/// OnShown.
		/// </summary>
		/// <param name="e">Event args.</param>
		protected override void OnShown (EventArgs e)
		{
			base.OnShown (e);

			if (_wrkCallback != null)
			{
				// The thread is a foreground thread, and the form neither waits for it nor closes
				// itself when it ends.
				Thread thrd = new Thread (new ThreadStart (_wrkCallback));
				thrd.Start ();
			}
		}

		/// <summary>
		/// OnPaint.
		/// </summary>
		/// <param name="e">Paint event args.</param>
		protected override void OnPaint (PaintEventArgs e)
		{
			base.OnPaint (e);

			if (_paintBorder)
			{
				Pen pen = null;
				try
				{
					pen = new Pen (Color.Black);
					// The one-pixel reduction keeps the right and bottom edges visible: on the
					// 467x96 form the rectangle spans 0,0 to 466,95.
					e.Graphics.DrawRectangle (pen, 0, 0, Width - 1, Height - 1);
				}
				finally
				{
					if (pen != null)
					{
						pen.Dispose();
						pen = null;
					}
				}
			}
		}

		/// <summary>
		/// Dispose.
		/// </summary>
		/// <param name="disposing">True to release managed resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose (disposing);
		}
		#endregion

		#region Designer Code.
		private void InitializeComponent()
		{
            this._ctrlProgressBar = new PellaLor.Common.Windows.Controls.ExProgressBar();
            this._lblPleaseWait = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _ctrlProgressBar
            // 
            this._ctrlProgressBar.ColorBackGround = System.Drawing.Color.White;
            this._ctrlProgressBar.ColorBarBorder = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(240)))), ((int)(((byte)(170)))));
            this._ctrlProgressBar.ColorBarCenter = System.Drawing.Color.FromArgb(((int)(((byte)(10)))), ((int)(((byte)(150)))), ((int)(((byte)(10)))));
            this._ctrlProgressBar.ColorText = System.Drawing.Color.Black;
            this._ctrlProgressBar.Location = new System.Drawing.Point(13, 46);
            this._ctrlProgressBar.Name = "_ctrlProgressBar";
            this._ctrlProgressBar.Position = 0;
            this._ctrlProgressBar.PositionMax = 100;
            this._ctrlProgressBar.PositionMin = 0;
            this._ctrlProgressBar.ProgressText = "{0} %";
            this._ctrlProgressBar.ProgressType = PellaLor.Common.Windows.Controls.ExProgressBar.ProgressTypeEnum.Step;
            this._ctrlProgressBar.Size = new System.Drawing.Size(438, 29);
            this._ctrlProgressBar.SleepPeriod = 500;
            this._ctrlProgressBar.TabIndex = 0;
            this._ctrlProgressBar.Text = "0 %";
            // 
            // _lblPleaseWait
            // 
            this._lblPleaseWait.AutoSize = true;
            this._lblPleaseWait.Location = new System.Drawing.Point(13, 13);
            this._lblPleaseWait.Name = "_lblPleaseWait";
            this._lblPleaseWait.Size = new System.Drawing.Size(35, 13);
            this._lblPleaseWait.TabIndex = 1;
            this._lblPleaseWait.Text = "label1";
            // 
            // ApplyMailActionsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(467, 96);
            this.ControlBox = false;
            this.Controls.Add(this._lblPleaseWait);
            this.Controls.Add(this._ctrlProgressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ApplyMailActionsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ApplyMailActionsForm";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion
	}
}
