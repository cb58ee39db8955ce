using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PellaLor.Common.Windows.Controls
{
	/// <summary>
	/// A one-line label drawn over its parent's background. Caption is the text, drawn in
	/// ForeColor, or in DimmedColor while the label is disabled. Opacity (0 to 100 percent) is
	/// how much of BackColor covers the parent's background; 0 leaves it fully visible.
	/// </summary>
	[ComVisible(false)]
	public class TransparentLabel : Control
	{
		public enum TextAlignment
		{
			Left,
			Center,
			Right
		}

		private string _caption = string.Empty;
		private Color _dimmedColor = SystemColors.GrayText;
		private int _opacity;
		private TextAlignment _textAlign = TextAlignment.Left;

		public TransparentLabel()
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			BackColor = Color.Transparent;
		}

		public string Caption
		{
			get
			{
				return _caption;
			}
			set
			{
				_caption = value;
				Invalidate();
			}
		}

		public Color DimmedColor
		{
			get
			{
				return _dimmedColor;
			}
			set
			{
				_dimmedColor = value;
				Invalidate();
			}
		}

		public int Opacity
		{
			get
			{
				return _opacity;
			}
			set
			{
				_opacity = value;
				Invalidate();
			}
		}

		public TextAlignment TextAlign
		{
			get
			{
				return _textAlign;
			}
			set
			{
				_textAlign = value;
				Invalidate();
			}
		}

		protected override void OnEnabledChanged(System.EventArgs e)
		{
			base.OnEnabledChanged(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (_opacity > 0)
			{
				Color back = BackColor;
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(_opacity * 255 / 100, back.R, back.G, back.B)))
				{
					e.Graphics.FillRectangle(brush, ClientRectangle);
				}
			}
			TextFormatFlags flags = TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis;
			switch (_textAlign)
			{
				case TextAlignment.Center:
					flags |= TextFormatFlags.HorizontalCenter;
					break;
				case TextAlignment.Right:
					flags |= TextFormatFlags.Right;
					break;
			}
			TextRenderer.DrawText(e.Graphics, _caption, Font, ClientRectangle, Enabled ? ForeColor : _dimmedColor, flags);
		}
	}
}
