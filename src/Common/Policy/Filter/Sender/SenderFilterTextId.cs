using System.Runtime.InteropServices;

namespace PellaLor.Common.Policy.Filter.Sender
{
  /// <summary>
  /// Text IDs for SenderFilterTextResource.GetText, each the index of its text in
  /// SenderFilterTextResource.TEXT (or one of its special IDs).
  /// </summary>
  [ComVisible(false)]
  internal static class SenderFilterTextId
  {
    internal const int SenderFilter = 0;                                      // PLUGINNAME
    internal const int SenderFilteringModuleForOutlookToolbarPlugin = 1;      // PLUGINDESCRIPTION
    internal const int Whitelist = 3;
    internal const int Blacklist = 4;
    internal const int EmailAddresses = 5;
    internal const int Domains = 6;
    internal const int NewEmailAddresstoAdd = 7;
    internal const int NewDomainToAdd = 8;
    /// <summary>
    /// The address to whitelist is already in the blacklist, and the other way round.
    /// </summary>
    internal const int WhitelistEmailFailDuplicate = 11;                      // EXIST_EMAIL_BLACK
    internal const int BlacklistEmailFailDuplicate = 12;                      // EXIST_EMAIL_WHITE
    internal const int WhitelistDomainFailDuplicate = 13;                     // EXIST_DOMAIN_BLACK
    internal const int BlacklistDomainFailDuplicate = 14;                     // EXIST_DOMAIN_WHITE
    internal const int WhitelistEmailValidationErrorTitle = 17;               // EMAIL_INVALID
    internal const int WhitelistDomainValidationErrorTitle = 19;              // DOMAIN_INVALID
    internal const int WhitelistEmailConfirmation = 24;                       // EMAIL_INVALID_CONFIRMATION_ADD
    internal const int WhitelistDomainConfirmation = 25;                      // DOMAIN_INVALID_CONFIRMATION_ADD
    internal const int WhitelistEmailAddressOnUnblock = 40;                   // TRUSTEDSENDERS_CHECKBOX_UNBLOCK
    /// <summary>
    /// The help text: HELP1 with the filter name, without its last paragraph.
    /// </summary>
    internal const int ModuleDescription = int.MinValue;
  }
}
