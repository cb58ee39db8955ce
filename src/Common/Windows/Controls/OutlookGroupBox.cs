/*
 * Draws a titled panel header: the Text at the top left, a horizontal rule from just after the
 * text to near the right edge, and one optional image or icon at the padding origin. Each setter
 * stores its value in a private field and calls Invalidate, and the Paint handler wired in
 * InitializeComponent reads those fields on every repaint. The top padding of 22 leaves room for
 * the header.
 */
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Windows.Controls
{
    [ComVisibleAttribute(false)]
    public class OutlookGroupBox : System.Windows.Forms.Panel
    {
        private Image _image;
        private Icon _icon;
        private Color _lineColor = SystemColors.Highlight;
        private bool _isTransparent;
        private System.ComponentModel.IContainer components;

        public OutlookGroupBox(System.ComponentModel.IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);

            //
            // This call is required by the Windows.Forms Designer.
            //
            this.InitializeComponent();
            this.SetStyles();
        }

        /// <summary>
        /// Hides the base Text so that a change also repaints the header, which reads Text at paint
        /// time.
        /// </summary>
        [Browsable(true)]
        public new string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
                this.Invalidate();
            }
        }

        [Browsable(true)]
        [Category("Appearance")]
        public Color LineColor
        {
            set
            {
                _lineColor = value;
                this.Invalidate();
            }
        }

        [Browsable(true)]
        [Category("Appearance")]
        public Image Image
        {
            set
            {
                // A null value is ignored and the current image stays. Setting an image clears any
                // icon, so only one of them is drawn.
                if (value != null)
                {
                    _image = value;
                    _icon = null;
                    this.Invalidate();
                }
            }
        }

        [Browsable(true)]
        [Category("Appearance")]
        public Icon Icon
        {
            set
            {
                if (value != null)
                {
                    _icon = value;
                    _image = null;
                    this.Invalidate();
                }
            }
        }

        [Browsable(true)]
        [Category("Appearance")]
        public bool IsTransparent
        {
            set
            {
                _isTransparent = value;
                // Only true changes the style and BackColor. False just records the flag and
                // repaints.
                if (_isTransparent)
                {
                    this.SetStyle(System.Windows.Forms.ControlStyles.SupportsTransparentBackColor, true);
                    this.BackColor = System.Drawing.Color.Transparent;
                }
                this.Invalidate();
            }
        }

        private void SetStyles()
        {
            // With double buffering, all painting in WM_PAINT and user painting, the Paint handler
            // draws the whole header without flicker. ResizeRedraw repaints after a resize so the
            // rule stretches to the new width.
            this.SetStyle(System.Windows.Forms.ControlStyles.DoubleBuffer, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.ResizeRedraw, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.SupportsTransparentBackColor, true);
        }

        private void OutlookGroupBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            var f = this.Font;
            var size = e.Graphics.MeasureString(this.Text, f);
            e.Graphics.DrawString(this.Text, f, new System.Drawing.SolidBrush(this.ForeColor), 1, 1);
            // The rule starts 3 pixels after the measured text and sits at half of the text height
            // plus 3. For text measured 50 by 14, it runs from x 53 to Width - 5 at y 8.5.
            e.Graphics.DrawLine(new System.Drawing.Pen(_lineColor), size.Width + 3, (size.Height + 3) / 2, this.Width - 5, (size.Height + 3) / 2);
            // Both are drawn unscaled at the padding's left and top, which is 4 and 22 unless
            // Padding is changed.
            if (_image != null)
            {
                e.Graphics.DrawImageUnscaled(_image, this.Padding.Left, this.Padding.Top);
            }
            else if (_icon != null)
            {
                e.Graphics.DrawIconUnstretched(_icon, new System.Drawing.Rectangle(this.Padding.Left, this.Padding.Top, _icon.Width, _icon.Height));
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            //
            // OutlookGroupBox
            //
            this.SuspendLayout();
            this.Padding = new System.Windows.Forms.Padding(4, 22, 4, 4);
            this.Paint += new System.Windows.Forms.PaintEventHandler(OutlookGroupBox_Paint);
            this.ResumeLayout(false);
        }
    }
}
