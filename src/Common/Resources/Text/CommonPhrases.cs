using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// Phrases shared by all modules (button labels, tab captions), by phrase ID, from the language
    /// files' "CommonPhrases" section with the English below as the fallback.
    /// </summary>
    [ComVisible(false)]
    public static class CommonPhrases
    {
        private const string TEXT_SECTION = "CommonPhrases";

        /// <summary>
        /// English phrases by phrase ID. |SEP| separates the entries of a multiple-entry phrase.
        /// </summary>
        private static readonly Dictionary<int, string> PHRASES = new Dictionary<int, string>
                                                                      {
                                                                          { 1, "OK" },
                                                                          { 2, "Close" },
                                                                          { 3, "Add" },
                                                                          { 4, "Remove" },
                                                                          { 6, "Yes" },
                                                                          { 7, "No" },
                                                                          { 31, "Help" },
                                                                          { 37, "Configuration" },
                                                                          { 201, "Inbound" + "|SEP|" + "Outbound" } // mail directions
                                                                      };

        public static string GetText(int languageID, int phraseID)
        {
            return TextResource.GetText(languageID, TEXT_SECTION, phraseID, PHRASES[phraseID]);
        }

        /// <summary>
        /// Splits a multiple-entry phrase into its entries. Its separators, {0}, {1}, ... after
        /// GetText, become '|'; the English phrase gives their number.
        /// </summary>
        public static string[] GetMultipleEntryText(int languageID, int phraseID)
        {
            object[] separators = new object[PHRASES[phraseID].Split(new[] { "|SEP|" }, StringSplitOptions.None).Length - 1];
            for (int i = 0; i < separators.Length; i++)
            {
                separators[i] = "|";
            }

            return string.Format(GetText(languageID, phraseID), separators).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Phrase IDs used by the add-in's ribbon and command bars.
        /// </summary>
        public static class SID
        {
            public const int Configuration = 37;
        }

        /// <summary>
        /// Phrase IDs used by the add-in's dialogs.
        /// </summary>
        public static class ResourceFields
        {
            public const int CloseButtonText = 2;
            public const int YesPhrase = 6;
            public const int NoPhrase = 7;
        }
    }
}
