/*
 * Returns the language filter's texts by ID. Each text is looked up through TextResource, with its
 * English TEXT entry as the last argument. ID 5, the help text, is then filled in with other
 * entries.
 */
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.Language
{
  using System.Runtime.InteropServices;

  using CommonPhrases = PellaLor.Common.Resources.Text.CommonPhrases;

  [ComVisible(false)]
  internal static class LanguageFilterTextResource
  {
    /// <summary>
    /// English texts indexed by position: 0 name, 1 description, 2 and 3 the two options, 4 header,
    /// 5 help. GetText and the settings page use these indexes.
    /// </summary>
    private static readonly string[] TEXT = new[] {
      /*PLUGINNAME*/"PellaLor Language Filter",
      /*PLUGINDESCRIPTION*/"Filters e-mails based on language.",
      /*FILTEROPTION_1*/ "Only receive e-mails written in these languages",
      /*FILTEROPTION_2*/"Don't receive e-mails written in these languages",
      /*FILTEROPTIONHEADER*/"Filter settings",
      /*HELP1*/ "The |FILTERNAME| makes it possible to filter e-mails written in specific languages." +
        "|BR|Simply select the |FILTEROPTION_1| checkbox, and select the desired languages below." +
        "|BR|To receive all e-mails, regardles of it's language, select the |FILTEROPTION_2| checkbox, and leave all language checkboxes unmarked."
    };

    internal static string GetText(int languageID, int textID)
    {
      // TEXT[textID] is read before the lookup, so an ID outside 0 to 5 throws
      // IndexOutOfRangeException.
      string textString = TextResource.GetText(languageID, "CommonMailFilterLanguageFilter", textID, TEXT[textID]);

      // Insert all data into string in proper order
      if (textID == 5)
      {
        // {0} gets the name (ID 0), {1} and {3} get double breaks, and {2} and {4} get the quoted
        // option texts (IDs 2 and 3).
        textString = string.Format(textString, GetText(languageID, 0), "<br/><br/>", "\"" + GetText(languageID, 2) + "\"", "<br/><br/>", "\"" + GetText(languageID, 3) + "\"");
      }

      return textString;
    }
  }
}
