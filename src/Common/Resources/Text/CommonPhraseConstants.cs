using System.Runtime.InteropServices;

namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// Phrase IDs for CommonPhrases.GetText.
    /// </summary>
    [ComVisible(false)]
    public static class CommonPhraseConstants
    {
        public const int ButtonLabel_OK = 1;
    }
}
