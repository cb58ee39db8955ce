using System.Drawing;
using System.Windows.Forms;

namespace PellaLor.Exchange.Toolbar.Outlook.UI
{
    /// <summary>
    ///   A drop-down list that draws each ImageComboItem with its image from ImageList in front of
    ///   its text. Other items are drawn as text only.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ImageCombo : ComboBox
    {
        private ImageList _imageList = new ImageList();

        public ImageCombo()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
            DropDownStyle = ComboBoxStyle.DropDownList;
        }

        public ImageList ImageList
        {
            get { return _imageList; }
            set { _imageList = value; }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            e.DrawFocusRectangle();

            if (e.Index < 0 || e.Index >= Items.Count)
            {
                return;
            }

            object item = Items[e.Index];
            Rectangle bounds = e.Bounds;
            int textLeft = bounds.Left;

            var imageItem = item as ImageComboItem;
            if (imageItem != null && _imageList != null && imageItem.ImageIndex >= 0 && imageItem.ImageIndex < _imageList.Images.Count)
            {
                Size imageSize = _imageList.ImageSize;
                _imageList.Draw(e.Graphics, bounds.Left, bounds.Top + (bounds.Height - imageSize.Height) / 2, imageItem.ImageIndex);
                textLeft += imageSize.Width + 2;
            }

            TextRenderer.DrawText(e.Graphics, item.ToString(), e.Font,
                                  new Rectangle(textLeft, bounds.Top, bounds.Right - textLeft, bounds.Height),
                                  e.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.SingleLine);

            base.OnDrawItem(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _imageList != null)
            {
                _imageList.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
