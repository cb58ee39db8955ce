/*
 * Returns the sender, trusted-sender and recipient filter strings by ID. Normal IDs index the
 * English TEXT array and are looked up through TextResource. Four of these entries then get HTML
 * breaks, bold headers, the product name and filter names formatted in. Three IDs near
 * int.MinValue are derived texts: they call GetText recursively on a formatted entry and cut it at
 * a break marker.
 */
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Policy.Filter.Sender
{
  using WhitelabelConfiguration = PellaLor.Common.WhitelabelConfiguration;
  using CommonPhrases = PellaLor.Common.Resources.Text.CommonPhrases;

  [ComVisible(false)]
  internal static class SenderFilterTextResource
  {
    /// <summary>
    /// Indexed by position from 0 to 45, as labelled by the marker comments. Inserting or removing
    /// an entry shifts the hard-coded IDs 23, 36, 37, 41, 42 and 45 used in GetText.
    /// </summary>
    internal static readonly string[] TEXT = new[] {
      /*PLUGINNAME*/"PellaLor Sender Filter",
      /*PLUGINDESCRIPTION*/"Filters e-mails based on sender and white- and blacklists.",
      /*REMOVEBLACK/WHITE*/ "Remove selected",
      /*WHITE*/ "Whitelist",
      /*BLACK*/ "Blacklist",
      /*EMAIL*/ "E-mail addresses",
      /*DOMAINS*/ "Domains",
      /*NEW_EMAIL*/"New e-mail address to add:",
      /*NEW_DOMAIN*/"New domain to add:",
      /*NOT_VALID_EMAIL*/"Not a valid e-mail address",
      /*NOT_VALID_DOMAIN*/"Not a valid domain",
      /*EXIST_EMAIL_BLACK*/"E-mail address already exist in blacklist e-mails",
      /*EXIST_EMAIL_WHITE*/"E-mail address already exist in whitelist e-mails",
      /*EXIST_DOMAIN_BLACK*/"Domain already exist in blacklist domain",
      /*EXIST_DOMAIN_WHITE*/"Domain already exist in whitelist domain",
      /*LOCKDOWN_CHECKBOX*/"Enable LockDown",
      /*LOCKDOWN_DESCRIPTION*/"LockDown is a security feature in |PRODUCTNAME|. If LockDown is enabled, only whitelisted e-mail addresses and domain names will be accepted.|BR||STRONG|NOTE: All other e-mails will be blocked|/STRONG|.",
      /*EMAIL_INVALID*/"Invalid e-mail address",
      /*EMAIL_INVALID_CONFIRMATION*/"This is not a valid e-mail address. Do you still want to continue?",
      /*DOMAIN_INVALID*/"Invalid domain",
      /*DOMAIN_INVALID_CONFIRMATION*/"This is not a valid domain. Do you still want to continue?",
      /*EMAIL_MISSING*/"Enter an e-mail address to add",
      /*DOMAIN_MISSING*/"Enter a domain to add",
      /*HELP1*/ "|FILTERNAME| functions as a \"safety control\" for incoming e-mails. There are two aspects of the |FILTERNAME| that can be configured" +
        " - the whitelist, and the blacklist. For each of these two lists, it is possible to add, import or export e-mail addresses and domains." +
        "|STRONG|Whitelist|/STRONG|" +
        "Add or remove e-mail addresses and domains to the list of accepted and trusted e-mail addresses and domains. " +
        "Enter an e-mail address or domain in the \"New e-mail address to add\" or \"New domain to add\" fields, and click the \"Add\" button. " +
        "The e-mail address or domain is now part of the whitelisted e-mail addresses and domains, thus accepted." +
        "|BR|It is also possible to import a list of e-mail addresses or domains. Simply click the \"Import\" button which will cause the Import options to appear." +
        "|STRONG|Blacklists|/STRONG|" +
        "Add or remove e-mail addresses and domains to the list of non-accepted e-mail addresses. " +
        "Enter an e-mail address or domain in the \"New e-mail address to add\" or \"New domain to add\" fields, and click the \"Add\" button. " +
        "The e-mail address or domain is now part of the blacklisted e-mail addresses and domains, thus non-accepted." +
        "|BR|The procedure of importing or exporting either e-mail addresses or domains is identical to the one described above." +
        "|BR|Remember to click the \"Save changes\" button, to ensure the settings become effective.",
      /*EMAIL_INVALID_CONFIRMATION_ADD*/"This is not a valid e-mail. Do you wish to add the e-mail to the list anyway?",
      /*DOMAIN_INVALID_CONFIRMATION_ADD*/"This is not a valid domain. Do you wish to add the domain to the list anyway?",
      /*IMPORT_FILE*/"Import file",
      /*IMPORT_SEPARATOR_TYPE*/"Type of separator",
      /*IMPORT_SEPARATOR_NEW,SEMI,COMMA*/"Newline (CRLF),Semicolon,Comma",
      /*IMPORT_TYPE*/"Type of import",
      /*IMPORT_TYPE_APPEND*/"Append to existing list",
      /*IMPORT_TYPE_OVERWRITE*/"Overwrite existing list",
      /*IMPORT_FILE_SELECT*/"Select a file to import",
      /*IMPORT_FILE_REQUIRED*/"Please select a file to import",
      /*IMPORT_SUCCESFUL*/"File is empty - failed to import",
      /*TRUSTEDSENDERS_DESCRIPTION*/"Automatically whitelist outbound recipients' e-mail addresses",
      /*TRUSTEDSENDERS_DESCRIPTION_DETAILED*/"|TITLE||SOLUTIONNAME| can be configured to automatically trust recipients in outbound e-mails. This can be used to make certain" +
        " that replies to sent e-mails aren't marked as unwanted.|BR|The system will remember the recipients' e-mail addresses in a so-called Trust List for a period of time after which they" +
        " will be deleted again.",
      /*TRUSTEDSENDERS_HEADER*/"Automatic whitelist",
      /*TRUSTEDSENDERS_LABEL1*/"Number of days to whitelist recipient",
      /*TRUSTEDSENDERS_BUTTONCLEAR*/"Clear trust list",
      /*TRUSTEDSENDERS_CHECKBOX_UNBLOCK*/"Whitelist e-mail address on unblock",
      /*TRUSTEDSENDERS_MODULENAME*/"PellaLor Trusted Sender Filter",
      /*TRUSTEDSENDERS_MODULEDESCRIPTION*/"Adds recipients of outbound e-mails to the whitelist of |SENDERFILTERNAME|",
      /*RECIPIENTFILTER_MODULENAME*/"PellaLor Recipient Filter",
      /*RECIPIENTFILTER_MODULEDESCRIPTION*/"Filters e-mails based on recipients and white- and blacklists.",
      /*RECIPIENT_HELP*/"|TITLE||SOLUTIONNAME| is used to automatically trust recipients in outbound e-mails." +
      " This is used to make certain that replies to sent e-mails aren't marked as unwanted.|BR|The system will remember the recipients' e-mail addresses in a" +
      " so-called Trust List for a period of time after which they will be deleted again.|BR|In order to use this filter, the |SENDERFILTERNAME| must have been added to the |INBOUND| filter list."
    };

    /// <summary>
    /// Special IDs are checked first. The later formatting matches only 23, 36, 42 and 45, so
    /// derived texts are never formatted twice.
    /// </summary>
    internal static string GetText(int languageID, int textID)
    {
      string textString = null;

      #region Read special text resources
      // The following IDs are special values, which return parts derived from other texts:
      if (textID == int.MinValue + 1)
      {
        // Take last part of TRUSTEDSENDERS_DESCRIPTION_DETAILED
        textString = GetText(languageID, 36);
        // When {0} opens the text, the first "<br/>" closes the bold header formatted in for ID
        // 36, so the substring is the body without its title. If no "<br/>" is present, IndexOf
        // gives -1 and Substring(4) drops only the first four characters.
        int foundBreak = textString.IndexOf("<br/>", System.StringComparison.InvariantCulture);

        textString = textString.Substring(foundBreak + 5); // Skip <br/>
      }
      else if (textID == int.MinValue + 2)
      {
        // Take last part of RECIPIENT_HELP
        textString = GetText(languageID, 45);
        // Same cut for ID 45, whose {0} is the bold trusted-sender module name (ID 41) followed by
        // "<br/>".
        int foundBreak = textString.IndexOf("<br/>", System.StringComparison.InvariantCulture);

        textString = textString.Substring(foundBreak + 5); // Skip <br/>
      }
      else if (textID == int.MinValue)
      {
        // ID 23 comes back with both name placeholders still written as "{0}", so this second
        // Format puts the sender filter name into each of them.
        textString = string.Format(GetText(languageID, 23), GetText(languageID, SenderFilterTextId.SenderFilter)); // Insert filter name into "{0}"
        // Cutting at the last double break drops the final paragraph; with no double break, the
        // whole help text is kept.
        int foundBreak = textString.LastIndexOf("<br/><br/>", System.StringComparison.InvariantCulture);
        if (foundBreak != -1)
        {
          textString = textString.Remove(foundBreak);
        }
      }
      #endregion Read special text resources

      #region Read Text normally:
      else
      {
        // TEXT[textID] is evaluated first, so any ID outside 0 to 45, other than the three special
        // ones, throws IndexOutOfRangeException.
        textString = TextResource.GetText(languageID, "CommonMailFilterSenderFilter", textID, TEXT[textID]);
      }
      #endregion Read Text normally

      #region Setup TranslatedStrings:

      if (textID == 23) // Format: Sender filter help text
      {
        // {0} and {1} are written back as "{0}" so a name can be filled in later, by callers or
        // the int.MinValue branch. {2}/{3} and {5}/{6} wrap the two list headings in bold after a
        // double break, and {4}, {7} and {8} are double breaks.
        textString = string.Format(textString, "{0}", "{0}", "<br/><br/><b>", "</b><br/>", "<br/><br/>", "<br/><br/><b>", "</b><br/>", "<br/><br/>", "<br/><br/>");
      }
      else if (textID == 36) // Format: Help text
      {
        // {0} is the bold header from ID 37 ending in "<br/>", {1} is the product name from
        // WhitelabelConfiguration, and {2} is a double break.
        textString = string.Format(textString, string.Format("<b>{0}</b><br/>", GetText(languageID, 37)), WhitelabelConfiguration.ProductName, "<br/><br/>");
      }
      else if (textID == 42) // Format: Sender filter name only in {0}
      {
        // Only {0} is filled, with the sender filter name.
        textString = string.Format(textString, GetText(languageID, SenderFilterTextId.SenderFilter));
      }
      else if (textID == 45) // Format: Recipient help text
      {
        // {0} is the bold ID-41 name plus "<br/>", {1} is the product name, {2} and {3} are double
        // breaks, {4} is the sender filter name, and {5} is the first item
        // CommonPhrases.GetMultipleEntryText returns for 201.
        textString = string.Format(textString, string.Format("<b>{0}</b><br/>", GetText(languageID, 41)), WhitelabelConfiguration.ProductName, "<br/><br/>", "<br/><br/>", GetText(languageID, SenderFilterTextId.SenderFilter), CommonPhrases.GetMultipleEntryText(languageID, 201)[0]);
      }
      #endregion Setup TranslatedStrings

      return textString;
    }
  }
}
