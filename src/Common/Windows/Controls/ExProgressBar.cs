using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PellaLor.Common.Windows.Controls
{
	/// <summary>
	/// A progress bar that can also run on its own: StartProgress moves Position from one value
	/// towards another, one step every SleepPeriod milliseconds, until it gets there or
	/// StopProgress is called. ProgressText is a format for the text drawn over the bar, with
	/// {0} the percentage reached.
	/// </summary>
	[ComVisible(false)]
	public class ExProgressBar : Control
	{
		/// <summary>
		/// How the bar moves while it runs on its own.
		/// </summary>
		public enum ProgressTypeEnum
		{
			/// <summary>
			/// One unit per SleepPeriod.
			/// </summary>
			Step
		}

		private readonly Timer _timer;
		private int _position;
		private int _positionMin;
		private int _positionMax = 100;
		private int _progressTo;
		private string _progressText;
		private Color _colorBackGround = Color.White;
		private Color _colorBarBorder = Color.DarkGray;
		private Color _colorBarCenter = SystemColors.Highlight;
		private Color _colorText = Color.Black;
		private ProgressTypeEnum _progressType = ProgressTypeEnum.Step;

		public ExProgressBar()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			_timer = new Timer();
			_timer.Interval = 100;
			_timer.Tick += OnTick;
		}

		public int Position
		{
			get
			{
				return _position;
			}
			set
			{
				_position = value;
				Invalidate();
			}
		}

		public int PositionMin
		{
			get
			{
				return _positionMin;
			}
			set
			{
				_positionMin = value;
				Invalidate();
			}
		}

		public int PositionMax
		{
			get
			{
				return _positionMax;
			}
			set
			{
				_positionMax = value;
				Invalidate();
			}
		}

		public Color ColorBackGround
		{
			get
			{
				return _colorBackGround;
			}
			set
			{
				_colorBackGround = value;
				Invalidate();
			}
		}

		public Color ColorBarBorder
		{
			get
			{
				return _colorBarBorder;
			}
			set
			{
				_colorBarBorder = value;
				Invalidate();
			}
		}

		public Color ColorBarCenter
		{
			get
			{
				return _colorBarCenter;
			}
			set
			{
				_colorBarCenter = value;
				Invalidate();
			}
		}

		public Color ColorText
		{
			get
			{
				return _colorText;
			}
			set
			{
				_colorText = value;
				Invalidate();
			}
		}

		public string ProgressText
		{
			get
			{
				return _progressText;
			}
			set
			{
				_progressText = value;
				Invalidate();
			}
		}

		public ProgressTypeEnum ProgressType
		{
			get
			{
				return _progressType;
			}
			set
			{
				_progressType = value;
			}
		}

		/// <summary>
		/// Milliseconds between two steps while the bar runs on its own.
		/// </summary>
		public int SleepPeriod
		{
			get
			{
				return _timer.Interval;
			}
			set
			{
				_timer.Interval = value;
			}
		}

		/// <summary>
		/// Sets Position to fromPos and moves it on towards toPos on the timer.
		/// </summary>
		public void StartProgress(int fromPos, int toPos)
		{
			_timer.Stop();
			_progressTo = toPos;
			Position = fromPos;
			_timer.Start();
		}

		public void StopProgress()
		{
			_timer.Stop();
		}

		private void OnTick(object sender, EventArgs e)
		{
			if (_position >= _progressTo)
			{
				_timer.Stop();
				return;
			}
			Position = _position + 1;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Rectangle bounds = ClientRectangle;
			using (SolidBrush back = new SolidBrush(_colorBackGround))
			{
				e.Graphics.FillRectangle(back, bounds);
			}

			int range = _positionMax - _positionMin;
			int percent = range > 0 ? (int)((long)(_position - _positionMin) * 100 / range) : 0;
			percent = Math.Max(0, Math.Min(100, percent));

			int barWidth = (bounds.Width - 2) * percent / 100;
			if (barWidth > 0)
			{
				Rectangle bar = new Rectangle(bounds.X + 1, bounds.Y + 1, barWidth, bounds.Height - 2);
				using (SolidBrush fill = new SolidBrush(_colorBarCenter))
				using (Pen border = new Pen(_colorBarBorder))
				{
					e.Graphics.FillRectangle(fill, bar);
					e.Graphics.DrawRectangle(border, bar.X, bar.Y, bar.Width - 1, bar.Height - 1);
				}
			}
			using (Pen frame = new Pen(_colorBarBorder))
			{
				e.Graphics.DrawRectangle(frame, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
			}

			if (_progressText != null)
			{
				TextRenderer.DrawText(e.Graphics, string.Format(_progressText, percent), Font, bounds, _colorText,
					TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_timer.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
