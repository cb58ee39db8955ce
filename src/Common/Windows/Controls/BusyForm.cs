/*
 * Shows a borderless dialog, centered on its parent, holding a text label and a BusyIndicator.
 * Callers set WaitText, PaintBorder and WorkCallback before showing it. Once the form is shown,
 * the callback runs on a new thread, and Start and Stop drive only the indicator.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace PellaLor.Common.Windows.Controls
{
    [System.Runtime.InteropServices.ComVisible(false)]
	public class BusyForm : Form
    {
		private System.Action _wrkCallback = null;
		private bool _paintBorder =false;
		private IContainer components = null;
		private Label _lblBusyText;
		private BusyIndicator _busyCtrl;

        public BusyForm()
        {
            InitializeComponent();
        }

		public string WaitText
		{
			set
			{
				_lblBusyText.Text = value;
			}
		}
		public void Start()
		{
			_busyCtrl.Start();
		}

		public bool PaintBorder
		{
			set
			{
				_paintBorder = value;
			}
		}

		protected override void OnShown(EventArgs e)
		{
 			base.OnShown(e);
			if (_wrkCallback != null)
			{
				// The callback runs off the UI thread, so it must marshal any control access back.
				// The thread is a foreground thread, so it keeps the process alive until it
				// returns.
				Thread t = new Thread(_wrkCallback.Invoke);
				t.Start();
			}
			
		}

		public void Stop()
		{
			_busyCtrl.Stop();
		}

		public System.Action WorkCallback
		{
			set
			{
				_wrkCallback = value;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (_paintBorder)
			{
				Pen p = null;
				try
				{
					p = new Pen(Color.Black);
					// Width - 1 and Height - 1 keep the one-pixel outline inside the form, because
					// DrawRectangle spans width + 1 pixels; a 167-wide form draws x from 0 to 166.
					e.Graphics.DrawRectangle(p, 0, 0, this.Width - 1, this.Height - 1);
				}
				finally
				{
					if(p!=null)
					{
						p.Dispose();
						p = null;
					}
				}

			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this._lblBusyText = new Label();
			this._busyCtrl = new BusyIndicator();
			this.SuspendLayout();
			// 
			// _lblBusyText
			// 
			this._lblBusyText.AutoSize = true;
			this._lblBusyText.Location = new Point(12, 9);
			this._lblBusyText.Name = "_lblBusyText";
			this._lblBusyText.Size = new Size(64, 13);
			this._lblBusyText.TabIndex = 0;
			this._lblBusyText.Text = "BUSYTEXT";
			// 
			// _busyCtrl
			// 
			this._busyCtrl.CircleColor = SystemColors.ActiveCaption;
			this._busyCtrl.Location = new Point(39, 34);
			this._busyCtrl.Name = "_busyCtrl";
			this._busyCtrl.Size = new Size(89, 89);
			this._busyCtrl.TabIndex = 0;
			// 
			// BusyForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(167, 135);
			this.ControlBox = false;
			this.Controls.Add(this._busyCtrl);
			this.Controls.Add(this._lblBusyText);
			this.FormBorderStyle = FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BusyForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "BusyForm";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
    }
}
