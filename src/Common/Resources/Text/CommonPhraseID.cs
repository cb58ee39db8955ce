using System.Runtime.InteropServices;

namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// Phrase IDs for CommonPhrases.GetText.
    /// </summary>
    [ComVisible(false)]
    public static class CommonPhraseID
    {
        public const int Add = 3;
        public const int Remove = 4;
        public const int Help = 31;
    }
}
