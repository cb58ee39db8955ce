/*
 * Supplies the Outlook add-in's interface texts by integer ID. Each ID is also a position in TEXT,
 * the built-in English texts. GetText passes that English text as the fallback to
 * TextResource.GetText, along with the language ID and this class's section name. For a fixed set
 * of IDs, GetText then runs string.Format on the result to insert the product name, short name,
 * version, spacing, HTML markup or '|' separators. GetMultipleEntryText splits such '|'-separated
 * results into choice lists. The nested SID and ResourceFields classes give other names to the
 * same ID values.
 */
#region

using System;
using System.Runtime.InteropServices;
using PellaLor.Common.Resources.Text;

#endregion

#pragma warning disable 1591

namespace PellaLor.Exchange.Toolbar.Outlook.Resources.Text
{
    /// <summary>
    /// ComVisible(false) keeps this class from being exposed to COM clients such as Outlook, even
    /// when the assembly itself is COM-visible.
    /// </summary>
    [ComVisible(false)]
    internal class AddinModuleTextResources : ITextSection, IOutlookTextSection
    {
        #region Constants

        /// <summary>
        /// Section name that GetText hands to TextResource.GetText on every lookup; the IDs below
        /// are keys within this section.
        /// </summary>
        private const string TEXT_SECTION = "ToolbarOutlookAddinModuleTextResource";

        /// <summary>
        /// Each ID is both the lookup key and the position of its English fallback in TEXT, so a
        /// new text needs a constant equal to its TEXT index. An ID outside 0 to 69 makes GetText
        /// throw before any lookup.
        /// </summary>
        internal const int TextIDUnableToUnblockMailsInInbox = 0;
        internal const int TextIDRibbonGroupCaption = 1;
        internal const int TextIDRibbonBtnMainBlock = 2;
        internal const int TextIDRibbonBtnMainUnblock = 3;
        internal const int TextIDRibbonMenuMainMore = 4;
        internal const int TextIDRibbonBtnMainWhitelistEmailAddress = 5;
        internal const int TextIDRibbonBtnMainWhitelistDomain = 6;
        internal const int TextIDRibbonBtnMainBlacklistEmailAddress = 7;
        internal const int TextIDRibbonBtnMainBlacklistDomain = 8;
        internal const int TextIDRibbonBtnMainEmptyPellaLorFolder = 9;
        internal const int TextIDRibbonBtnMainAdministrationModule = 10;
        /// <summary>
        /// PleaseWait through ConfigureFilter (11 to 15) have no TextID prefix but work the same
        /// way; SID.Action and ResourceFields refer to them.
        /// </summary>
        internal const int PleaseWait = 11;
        internal const int Settings = 12;
        internal const int Overview = 13;
        internal const int Filters = 14;
        internal const int ConfigureFilter = 15;
        /// <summary>
        /// Information is 18 because TEXT positions 16 and 17 hold "Filter Description" and "Filter
        /// Title", which have no constant in this class.
        /// </summary>
        internal const int Information = 18;
        internal const int SendReceiveNotificationMessage = 19;
        internal const int PleaseWaitTheToolbarIsWaitingForTheServerToRespond = 20;
        internal const int WhyAmISeeingThis = 21;
        internal const int WhyAmISeeingThisExplanation = 22;
        internal const int WhyAmISeeingThisExplanationExtended = 23;
        /// <summary>
        /// TextIDUpdateProductName through TextIDNewVersionIsAvailableForUpdate have product-name,
        /// file-name or version markers in their default text but no branch in GetText, so GetText
        /// returns them as TextResource gives them.
        /// </summary>
        internal const int TextIDUpdateProductName = 24;
        internal const int TextIDRetrievingUpdateInformation = 25;
        internal const int TextIDDownloadingFilename = 26;
        internal const int TextIDFinished = 27;
        internal const int TextIDAlreadyLatestVersion = 28;
        internal const int TextIDFailedToDownloadUpdate = 29;
        internal const int TextIDAnUpdateExistsForTheToolbar = 30;
        internal const int TextIDNewVersionIsAvailableForUpdate = 31;
        internal const int TextIDNoDontAskAgain = 32;
        internal const int TextIDCacheModeWarningDescription = 33;
        internal const int TextIDOutlookCacheModeWarning = 34;
        /// <summary>
        /// TextIDSettings (35) has the same English text as Settings (12) but is a separate key, so
        /// each is looked up and translated on its own.
        /// </summary>
        internal const int TextIDSettings = 35;
        internal const int TextIDSoftwareUpdates = 36;
        internal const int TextIDCurrentVersion = 37;
        internal const int TextIDChooseHowYouWantProductNameToUpdate = 38;
        internal const int TextIDUpdateTypeChoices = 39;
        internal const int TextIDUpdate = 40;
        internal const int TextIDThisOptionHasBeenDisabledByTheSystemAdministrator = 41;
        internal const int TextIDExchangeConfigurationSynchronization = 42;
        internal const int TextIDTheProductNamePeriodicallySynchronizesDataWithTheExchangeServer = 43;
        internal const int TextIDChooseHowYouWantProductNameToSynchronize = 44;
        internal const int TextIDSynchronizationIntervalChoices = 45;
        internal const int TextIDPrimaryOwnerOfSettings = 46;
        internal const int TextIDPrimaryOwnerOfSettingsChoices = 47;
        internal const int TextIDChooseTheLanguageDisplayedByProductName = 48;
        internal const int TextIDLanguage = 49;
        /// <summary>
        /// GetText applies no Format to the six time-unit texts, so their number is not filled in
        /// there.
        /// </summary>
        internal const int TextIDNumberYears = 50;
        internal const int TextIDNumberMonths = 51;
        internal const int TextIDNumberDays = 52;
        internal const int TextIDNumberHours = 53;
        internal const int TextIDNumberMinutes = 54;
        internal const int TextIDNumberSeconds = 55;
        internal const int TextIDProductnameStatistics = 56;
        internal const int TextIDServerUserGlobal = 57;
        internal const int TextIDProcessedEmails = 58;
        internal const int TextIDBlockedEmails = 59;
        internal const int TextIDIgnoredEmails = 60;
        internal const int TextIDTimeSaved = 61;
        internal const int TextIDSpamRatio = 62;
        internal const int TextIDStatistics = 63;
        internal const int TextIDPrimaryEmailAddress = 64;
        internal const int TextIDAdministrationModuleAddress = 65;
        internal const int TextIDSynchronizeNow = 66;
        internal const int TextIDPublicFolders = 67;
        internal const int TextIDSupportExchangePublicFoldersInfo = 68;
        /// <summary>
        /// The highest ID, 69, matches the last index of TEXT, which holds 70 entries.
        /// </summary>
        internal const int TextIDRequiresRestartOfOutlookToTakeEffect = 69;

        /// <summary>
        /// The add-in's ribbon, command-bar and message IDs.
        /// </summary>
        internal static class SID
        {
            /// <summary>
            /// Each SID constant has the same value as the constant it names, so passing either one
            /// to GetText selects the same text.
            /// </summary>
            internal const int NoChangeMailInIncomming = TextIDUnableToUnblockMailsInInbox;
            internal const int PellaLor = TextIDRibbonGroupCaption;
            internal const int Block = TextIDRibbonBtnMainBlock;
            internal const int Unblock = TextIDRibbonBtnMainUnblock;
            internal const int More = TextIDRibbonMenuMainMore;
            internal const int WhitelistEmailAddress = TextIDRibbonBtnMainWhitelistEmailAddress;
            internal const int WhitelistDomain = TextIDRibbonBtnMainWhitelistDomain;
            internal const int BlacklistEmailAddress = TextIDRibbonBtnMainBlacklistEmailAddress;
            internal const int BlacklistDomain = TextIDRibbonBtnMainBlacklistDomain;
            internal const int EmptyPellaLor = TextIDRibbonBtnMainEmptyPellaLorFolder;
            internal const int OpenAdministrationModule = TextIDRibbonBtnMainAdministrationModule;
            /// <summary>
            /// The wait text of the Block/Unblock progress form.
            /// </summary>
            internal const int Action = PleaseWait;
        }

        /// <summary>
        /// The configuration and cache-mode dialogs' IDs.
        /// </summary>
        internal static class ResourceFields
        {
            /// <summary>
            /// ConfigurationFormSettingsViewButton maps to Settings (12), not TextIDSettings (35),
            /// although both default to "Settings".
            /// </summary>
            internal const int ConfigurationFormSettingsViewButton = Settings;
            internal const int ConfigurationFormOverviewViewButton = Overview;
            internal const int ConfigurationFormFiltersViewButton = Filters;
            internal const int CacheModeWarningDontAskAgainButton = TextIDNoDontAskAgain;
            internal const int CacheModeWarningDescription = TextIDCacheModeWarningDescription;
            internal const int CacheModeWarningTitle = TextIDOutlookCacheModeWarning;
        }

        #endregion

        /// <summary>
        /// English fallback texts, indexed by text ID; their order must match the constants above
        /// exactly, and a new text is appended at index 70. Words wrapped in pipes, such as
        /// |PRODUCTNAME| or |SEP|, are markers that GetText fills by position through string.Format
        /// for the IDs it handles. Multi-line entries are joined with '+' into a single array
        /// element, so they do not shift the indexes that follow.
        /// </summary>
        private static readonly string[] TEXT = { "It is not possible to unblock e-mails that are already in the Inbox folder.", // 0
                    "PellaLor", // RibbonGroupCaption
                    "Block", // TextIDRibbonBtnMainBlock
                    "Unblock", // TextIDRibbonBtnMainUnblock
                    "More", // TextIDRibbonMenuMainMore
                    "Whitelist e-mail address", // TextIDRibbonBtnMainWhitelistEmailAddress
                    "Whitelist domain", // TextIDRibbonBtnMainWhitelistDomain
                    "Blacklist e-mail address", // TextIDRibbonBtnMainBlacklistEmailAddress
                    "Blacklist domain", // TextIDRibbonBtnMainBlacklistDomain
                    "Empty SPAM folder", // TextIDRibbonBtnMainEmptyPellaLorFolder
                    "Open Administration Module", // TextIDRibbonBtnMainAdministrationModule
                    "Please wait", // TextIDPleaseWait
                                    "Settings", // TextIDSettings
                                    "Overview", // TextIDOverview
                                    "Filters", // TextIDFilters
                                    "Configure filter", // TextIDConfigureFilter
                                    "Filter Description", // TextIDFilterDescription
                                    "Filter Title", // TextIDFilterTitle
                                    "Information", // TextIDInformation
                                    "Did you notice the Send/Receive window?<br/><br/>No need to worry, this is just the PellaLor Exchange Module Outlook Toolbar that is communicating with the Exchange server" + // TextIDSendReceiveNotificationMessage
                                    	" in order to provide you with the latest and most up-to-date settings.<br/><br/>The toolbar will at startup of Microsoft Outlook send" +
                                        " a system generated 'Hello' message to the Exchange server which in turn will send a hidden message back to the toolbar.",
                                    "Please wait...<br/><br/>The toolbar is waiting for the server to respond with settings - this may take a few moments to complete.", // TextIDPleaseWaitTheToolbarIsWaitingForTheServerToRespond
                                    "Why am I seeing this?", // TextIDWhyAmISeeingThis
                                    "|PRODUCTNAME| communicates with SEM installed on the Exchange Server through special formatted e-mails" +
                                    ".<br/><br/>At startup of Outlook the toolbar initiates the communication with Exchange and expects a response back." +
                                    "<br/><br/>This may take a few moments and this message is displayed while the toolbar is waiting.", // TextIDWhyAmISeeingThisExplanation
                                    "For unknown reasons the toolbar has not yet received a response from Exchange and therefore cannot function properly" +
                                    ".<br/><br/>Possible reasons for the toolbar not receiving the expected response may be" + ":" +
                                    "<br/><br/><b>|SPACE|* PellaLor Exchange Module service is not running on the server" +
                                    "<br/>|SPACE|* User is not enabled for filtering in PellaLor Exchange Module" +
                                    "<br/>|SPACE|* Outlook is not connected to Exchange" +
                                    "</b><br/><br/>Please refer to the system administrator for further assistance.", // TextIDWhyAmISeeingThisExplanationExtended
                                    "Update |PRODUCTNAME|", // TextIDUpdateProductName
                                    "Retrieving update information", // TextIDRetrievingUpdateInformation
                                    "Downloading |FILENAME|", // TextIDDownloadingFilename
                                    "Finished", // TextIDFinished
                                    "You are currently using |PRODUCTNAME| |VERSIONNUMBER|. This is the latest available version.", // TextIDAlreadyLatestVersion
                                    "Failed to download update", // TextIDFailedToDownloadUpdate
                                    "An update exists for the toolbar.", // TextIDAnUpdateExistsForTheToolbar
                                    "|PRODUCTNAME| |VERSIONNUMBER| is available for update.", // TextIDNewVersionIsAvailableForUpdate
                                    "No, do not ask again", // TextIDIDNoDontAskAgain
                                    "|PRODUCTNAME| has detected that your Outlook is communicating with Exchange using the |BOLD|Cache Mode|/BOLD| setting." + // TextIDCacheModeWarningDescription
                                        "|BR|" + "|PRODUCTNAME| works best with this option turned off" + // TextIDCacheModeWarningDescription
                                        "|BR|" + "Although it is recommended to turn this setting off, |PRODUCTNAME| can work with this setting turned on - the \"Send/Receive\" dialog may however popup occasionally." + "|BR|" + // TextIDCacheModeWarningDescription
                                        "Disable Cache Mode?", // TextIDCacheModeWarningDescription
                                    "Outlook Cache Mode warning", // TextIDOutlookCacheModeWarning
                                    "Settings", // TextIDSettings
                                    "Software updates", // TextIDSoftwareUpdates
                                    "Current version: |VERSIONNUMBER|", // TextIDCurrentVersion
                                    "Choose how you want |PRODUCTNAME| to update", // TextIDChooseHowYouWantProductNameToUpdate
                                    "Ask me first" + "|SEP|" + "Update automatically" + "|SEP|" + "Never update", // TextIDUpdateTypeChoices
                                    "Update", // TextIDUpdate
                                    "This option has been disabled by the system administrator", // TextIDThisOptionHasBeenDisabledByTheSystemAdministrator
                                    "Exchange configuration synchronization", // TextIDExchangeConfigurationSynchronization
                                    "The |PRODUCTNAME| periodically synchronizes data with the Exchange server", // TextIDTheProductNamePeriodicallySynchronizesDataWithTheExchangeServer
                                    "Choose how you want |PRODUCTNAME| to synchronize", // TextIDChooseHowYouWantProductNameToSynchronize
                                    "Never synchronize" + "|SEP|" + "Every 10 minutes" + "|SEP|" + "Every 20 minutes" + "|SEP|" + "Every 30 minutes" + "|SEP|" + "Every hour" + "|SEP|" + "Every 2 hours", // TextIDSynchronizationIntervalChoices
                                    "Primary owner of settings", // TextIDPrimaryOwnerOfSettings
                                    "Toolbar" + "|SEP|" + "Server", // TextIDPrimaryOwnerOfSettingsChoices
                                    "Choose the language displayed by |PRODUCTNAME|", // TextIDChooseTheLanguageDisplayedByProductName
                                    "Language", // TextDDLanguage
                                    "|NUMBER| years", // TextIDNumberYears
                                    "|NUMBER| months", // TextIDNumberMonths
                                    "|NUMBER| days", // TextIDNumberDays
                                    "|NUMBER| hours", // TextIDNumberHours
                                    "|NUMBER| minutes", // TextIDNumberMinutes
                                    "|NUMBER| seconds", // TextIDNumberSeconds
                                    "|PRODUCTNAME| statistics", // TextIDProductnameStatistics
                                    "Server:User:Global", // ServerUserGlobal
                                    "Processed e-mails", // TextIDProcessedEmails
                                    "Blocked e-mails", // TextIDBlockedEmails
                                    "Ignored e-mails", // TextIDIgnoredEmails
                                    "Time saved", // TextIDTimeSaved
                                    "Spam ratio", // TextIDSpamRatio
                                    "Statistics", // TextIDStatistics
                                    "Primary e-mail address", // TextIDPrimaryEmailAddress
                                    "Administration Module address", // TextIDAdministrationModuleAddress
                                    "Synchronize now", // TextIDSynchronizeNow
                                    "Public Folders", // TextIDPublicFolders
                                    "Support Exchange Public Folders (may slow down Outlook startup)", // TextIDSupportExchangePublicFoldersInfo
                                    "Requires restart of Outlook to take effect" // TextIDRequiresRestartOfOutlookToTakeEffect;
                     };

        /// <summary>
        /// Looks up the text for one ID and, for the IDs tested below, formats it. Only one branch
        /// runs per call, and any ID without a branch is returned unchanged. textID must lie
        /// between 0 and 69.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            // TEXT[textID] is evaluated before the call, so an out-of-range ID throws
            // IndexOutOfRangeException even if TextResource holds a translation for it.
            string result = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
            // In each branch, the count and order of the arguments follow the marker order in that
            // ID's default text. A text with fewer placeholders ignores the extra arguments, while
            // a placeholder index higher than the arguments given throws FormatException.
            if (textID == WhyAmISeeingThisExplanation)
            {
                // The explanation's single |PRODUCTNAME| marker receives
                // AddinConfiguration.ProductName, which takes no language ID, unlike the
                // ProductShortName calls used below.
                result = string.Format(result, AddinConfiguration.ProductName);
            }
            else if (textID == WhyAmISeeingThisExplanationExtended)
            {
                // Recursive call: the extended text is the base explanation followed by this text.
                // Its three |SPACE| markers, {0} to {2} after TextResource.GetText, each become
                // three spaces. Any stray brace, or an index above 2, makes Format throw
                // FormatException.
                result = GetText(languageID, WhyAmISeeingThisExplanation) + string.Format(result, "   ", "   ", "   ");
            }
            else if (textID == TextIDChooseHowYouWantProductNameToUpdate)
            {
                // {0} (|PRODUCTNAME|) becomes the short product name.
                result = string.Format(result, AddinConfiguration.ProductShortName(languageID));
            }
            else if (textID == TextIDCurrentVersion)
            {
                // The default text "Current version: |VERSIONNUMBER|" has one placeholder, which
                // receives AddinConfiguration.ProductVersion.
                result = string.Format(result, AddinConfiguration.ProductVersion);
            }
            else if (textID == TextIDSynchronizationIntervalChoices)
            {
                // The default text has five |SEP| markers between six choices, and each is
                // replaced by "|". This gives "Never synchronize|Every 10 minutes|…|Every 2
                // hours", which GetMultipleEntryText splits into six entries.
                result = string.Format(result, new object[] { "|", "|", "|", "|", "|" });
            }
            else if (textID == TextIDUpdateTypeChoices)
            {
                // Two |SEP| markers become "|", so GetMultipleEntryText yields three entries: "Ask
                // me first", "Update automatically" and "Never update".
                result = string.Format(result, "|", "|");
            }
            else if (textID == TextIDTheProductNamePeriodicallySynchronizesDataWithTheExchangeServer)
            {
                // The single product-name placeholder receives the short name for the requested
                // language.
                result = string.Format(result, AddinConfiguration.ProductShortName(languageID));
            }
            else if (textID == TextIDChooseHowYouWantProductNameToSynchronize)
            {
                // Same substitution as the branch above: the short product name for the given
                // language.
                result = string.Format(result, AddinConfiguration.ProductShortName(languageID));
            }
            else if (textID == TextIDPrimaryOwnerOfSettingsChoices)
            {
                // One separator gives "Toolbar|Server", which splits into two entries.
                result = string.Format(result, "|");
            }
            else if (textID == TextIDChooseTheLanguageDisplayedByProductName)
            {
                // The short product name is filled in for the language-choice prompt.
                result = string.Format(result, AddinConfiguration.ProductShortName(languageID));
            }
            else if (textID == TextIDCacheModeWarningDescription)
            {
                // The eight arguments line up with the default text's markers in order:
                // PRODUCTNAME, BOLD, /BOLD, BR, PRODUCTNAME, BR, PRODUCTNAME, BR. BOLD and /BOLD
                // become italic-bold HTML tags, and each BR becomes two line breaks.
                result = string.Format(result, AddinConfiguration.ProductName, "<i><b>", "</b></i>", "<br/><br/>", AddinConfiguration.ProductName, "<br/><br/>", AddinConfiguration.ProductName, "<br/><br/>");
            }

            return result;
        }

        /// <summary>
        /// Splits the formatted text on '|' and drops empty pieces, so "a||b" gives two entries and
        /// a text with no '|' gives a one-element array. Every '|' in the returned text counts as a
        /// separator, including any left unformatted.
        /// </summary>
        internal static string[] GetMultipleEntryText(int languageID, int textID)
        {
            return GetText(languageID, textID).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
