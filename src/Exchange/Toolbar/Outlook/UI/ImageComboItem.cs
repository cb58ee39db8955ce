namespace PellaLor.Exchange.Toolbar.Outlook.UI
{
    /// <summary>
    ///   An entry of an ImageCombo: its text, the index of its image in the combo's ImageList, and
    ///   a value kept for the caller.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ImageComboItem
    {
        public ImageComboItem(string text, int imageIndex)
        {
            Text = text;
            ImageIndex = imageIndex;
        }

        public string Text { get; set; }

        public int ImageIndex { get; set; }

        public string ItemValue { get; set; }

        /// <summary>
        ///   The combo shows this text for the item.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }
}
