/*
 * Keeps the add-in's settings in the current user's registry under REGISTRY_PATH and works out its
 * per-user data folders and logo file on disk. Global values sit directly on that key. Each
 * mailbox store passed to MailboxStoresEnsureExists gets a MailboxStoreNN subkey holding its id,
 * type, name and default flag, with one SmtpAddressNN subkey per address beneath it for
 * per-address values. Until that tree exists, per-address reads return their defaults and writes
 * report false; GetSubKeyNameLists resolves an address to every store/address key pair holding it,
 * reads use the first pair, and writes and deletes apply to all of them. Server-side settings come
 * from a ParsedToolbarCommand serialized into the address key, which
 * GetToolbarServiceSystemSettings reloads and parses on each call for the proxy URL, logo URL and
 * server version checks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

using Microsoft.Win32;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Common.Security;
using PellaLor.Enterprise.Toolbar.Outlook.Mailbox;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;
using PellaLor.Exchange.Toolbar.Outlook.Resources;

namespace PellaLor.Exchange.Toolbar.Outlook
{
    /// <summary>
    /// Static holder with no instance state. The settings accessors read the registry again on each
    /// call, so values changed elsewhere are seen on the next read; InstallationPath, AssemblyPath
    /// and DebugSettings are the exceptions, fixed when the class is first used.
    /// </summary>
    [ComVisible(false)]
    internal static class AddinConfiguration
    {
        /// <summary>
        /// Set once by the static constructor: the InstallationPath registry value when present,
        /// else the folder of the running assembly. InstallationPath, AssemblyPath and ResourcePath
        /// all build on it.
        /// </summary>
        private static readonly string _installationPath;
        /// <summary>
        /// Read once at type initialisation, so a change to the DebugSettings registry value takes
        /// effect only after the process restarts.
        /// </summary>
        private static readonly DebugSettingsEnum _debugSettings;

        /// <summary>
        /// Handler shape for OnParsedDataUpdated; the argument is the SMTP address that was passed
        /// to SetParsedToolbarCommand.
        /// </summary>
        [ComVisible(false)]
        internal delegate void ParsedDataUpdated(string smtpAddress);
        
        /// <summary>
        /// Raised by SetParsedToolbarCommand after each registry key it writes, so an address
        /// present under two mailbox stores raises it twice for one call. It runs on the caller's
        /// thread inside that method's try block, and it is not raised when the stored command is
        /// deleted.
        /// </summary>
        internal static event ParsedDataUpdated OnParsedDataUpdated;

        /// <summary>
        /// Value names read from the top-level key by DumpEMLEnabled, AnalyzeEmailEnabled and
        /// LanguageID.
        /// </summary>
        const string DumpEmlRegKeyName = "DumpEml";
        const string AnalyzeEmailRegKeyName = "AnalyzeEmail";
        const string LanguageIDRegKeyName = "LanguageID";
        
        /// <summary>
        /// Default for GetDisablePublicFolders, used both when the value is missing and when its
        /// text is not a valid boolean.
        /// </summary>
        const bool DEFAULT_DISABLE_PUBLIC_FOLDERS = true;

        /// <summary>
        /// Prefixes of the subkey names built by ConstructNewRegistrySubKeyName, such as
        /// MailboxStore01 and SmtpAddress01. Lookups match them with StartsWith ignoring case, so
        /// any subkey whose name begins with a prefix is treated as one of these entries.
        /// </summary>
        private const string MailboxStoreRegSubKeyNamePrefix = "MailboxStore";
        private const string SmtpAddressRegSubKeyNamePrefix = "SmtpAddress";

        /// <summary>
        /// Mailbox-store-level value, read and written through the store id rather than through an
        /// SMTP address.
        /// </summary>
        private const string OVERRIDE_SMTPADDRESS_REGKEYNAME
            = "OverrideSmtpAddress";
        /// <summary>
        /// Per-address value names: each is read from, or written to, the SmtpAddressNN subkeys of
        /// the stores holding the address.
        /// </summary>
        private const string CommunicationSmtpAddressRegKeyName
            = "CommunicationSmtpAddress";
        private const string OverrideCommunicationSmtpAddressRegKeyName
            = "OverrideCommunicationSmtpAddress";
        private const string WebProxyUrlRegKeyName
            = "WebProxyUrl";
        private const string OverrideWebProxyUrlRegKeyName
            = "OverrideWebProxyUrl";

        /// <summary>
        /// SynchronizationType, PrimaryOwnerOfSettingsType and the two public folder values sit on
        /// the top-level key and apply to all mailboxes.
        /// </summary>
        private const string SynchronizationTypeRegKeyName
            = "SynchronizationType";
        private const string PrimaryOwnerOfSettingsRegKeyName
            = "PrimaryOwnerOfSettingsType";
        private const string DisablePublicFoldersRegKeyName
            = "DisablePublicFolders";
        private const string BlacklistedPublicFoldersRegKeyName
            = "BlacklistedPublicFolders";
        private const string SmtpAddressRegKeyName
            = "SmtpAddress";
        /// <summary>
        /// More per-address value names, stored beside the communication and proxy values above.
        /// </summary>
        private const string ToolbarEnabledRegKeyName = "ToolbarEnabled";
        private const string CommunicationPriorityRegKeyName = "CommunicationPriority";
        private const string ToolbarSettingsVersionTypeRegKeyName = "SettingsVersionUsed";
        private const string ParsedToolbarCommandRegKeyName = "ParsedToolbarCommand";
        private const string ForcedSynchronizationRegKeyName = "ForcedSynchronization";
        
        /// <summary>
        /// Value name read and written by the MAPITimeoutShort property.
        /// </summary>
        private const string MapiTimeoutShort = "MAPITimeoutShort";

        /// <summary>
        /// Key under HKEY_CURRENT_USER holding all settings; the mailbox store and address subkeys
        /// hang directly beneath it, and paths to them are built by appending backslash-separated
        /// subkey names.
        /// </summary>
        private const string REGISTRY_PATH
            = "Software\\PellaLor Enterprise\\Exchange\\Toolbar\\Outlook";

        /// <summary>
        /// Runs once before the first member access. It relies only on GetConfigurationValue and
        /// the constant REGISTRY_PATH. An exception thrown here, such as from a DebugSettings value
        /// that is not an integer, surfaces as a TypeInitializationException and leaves the whole
        /// class unusable for the rest of the process.
        /// </summary>
        static AddinConfiguration()
        {
            _installationPath = AddinConfiguration.GetConfigurationValue("InstallationPath",
                string.Empty);

            // A missing or empty registry value falls back to the directory of the executing
            // assembly's file.
            if (string.IsNullOrEmpty(_installationPath))
            {
                _installationPath = Path.GetDirectoryName(
                    Assembly.GetExecutingAssembly().Location);
            }

            //Debug settings
            string debugSet = AddinConfiguration.GetConfigurationValue("DebugSettings",
                string.Empty);
            // Missing or empty text means 0. Otherwise the text is parsed with Convert.ToInt32 and
            // cast, with no check that the number is a defined member of the enum.
            _debugSettings = (DebugSettingsEnum)(!string.IsNullOrEmpty(debugSet) ?
                Convert.ToInt32(debugSet): 0);
        }

        internal static string ProductVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            }
        }

        internal static string ProductName
        {
            get
            {
                return "PellaLor Exchange Module Outlook Toolbar";
            }
        }

        internal static string PublisherName
        {
            get
            {
                //lets return partner ShortName
                return WhitelabelConfiguration.PartnerShortName;
            }
        }

        /// <summary>
        /// A PartnerID registry value overrides the white-label partner id. The default is passed
        /// as text, so GetConfigurationValue can hand it back unchanged when the value is absent.
        /// Non-numeric registry text makes Convert.ToInt32 throw to the caller.
        /// </summary>
        internal static int PartnerID
        {
            get
            {
                return Convert.ToInt32(AddinConfiguration.GetConfigurationValue("PartnerID",
                    Convert.ToString(WhitelabelConfiguration.PartnerID)));
            }
        }

        /// <summary>
        /// Reads and writes the top-level LanguageID value, with 2057 as the default when it is
        /// absent. The setter stores the number as text, which the getter parses back.
        /// </summary>
        internal static int LanguageID
        {
            get
            {
                return Convert.ToInt32(AddinConfiguration.GetConfigurationValue(
                    LanguageIDRegKeyName, Convert.ToString(2057)));
            }
            set
            {
                AddinConfiguration.SetConfigurationValue<int>(LanguageIDRegKeyName, value);
            }
        }

        /// <summary>
        /// Convert.ToBoolean accepts "True" or "False" in any case, and a missing value reads as
        /// false. Other text throws FormatException to the caller.
        /// </summary>
        internal static bool DumpEMLEnabled
        {
            get
            {
                return Convert.ToBoolean(AddinConfiguration.GetConfigurationValue(
                    AddinConfiguration.DumpEmlRegKeyName,
                    Boolean.FalseString));
            }
        }

        /// <summary>
        /// Same parsing and default as DumpEMLEnabled.
        /// </summary>
        internal static bool AnalyzeEmailEnabled
        {
            get
            {
                return Convert.ToBoolean(AddinConfiguration.GetConfigurationValue(
                    AddinConfiguration.AnalyzeEmailRegKeyName,
                    Boolean.FalseString));
            }
        }

        /// <summary>
        /// Builds the name from the white-label short name plus a fixed suffix.
        /// </summary>
        internal static string ProductShortName(int languageID)
        {
            return WhitelabelConfiguration.ProductShortName + " Outlook Toolbar";
        }

        /// <summary>
        /// Reads SettingsVersionUsed from the first store key holding the address. An empty or
        /// unknown address, or a missing value, yields the Undefined member's number as default
        /// text, which is cast back to Undefined.
        /// </summary>
        internal static ToolbarSettingsVersionTypeEnum GetToolbarSettingsVersionType(string smtpAddress)
        {
            return (ToolbarSettingsVersionTypeEnum)Convert.ToInt32(
                AddinConfiguration.GetSmtpAddressConfigurationValue(
                    smtpAddress, AddinConfiguration.ToolbarSettingsVersionTypeRegKeyName,
                    Convert.ToString((int)ToolbarSettingsVersionTypeEnum.Undefined)));
        }

        /// <summary>
        /// An empty address returns Unknown without touching the registry. Otherwise the stored
        /// number is cast to TriState, and a missing value gives Unknown through the default text.
        /// </summary>
        internal static TriState GetToolbarEnabledState(string smtpAddress)
        {
            if (!string.IsNullOrEmpty(smtpAddress))
            {
                TriState triState = (TriState) Convert.ToInt32(
                    AddinConfiguration.GetSmtpAddressConfigurationValue(
                    smtpAddress, AddinConfiguration.ToolbarEnabledRegKeyName,
                    Convert.ToString((int)TriState.Unknown)));

                return triState;
            }

            return TriState.Unknown;
        }

        /// <summary>
        /// Writes to every store key holding the address and returns true if at least one write
        /// succeeded. False means no such key exists, for example before MailboxStoresEnsureExists
        /// has run for this address.
        /// </summary>
        internal static bool SetToolbarSettingsVersionType(string smtpAddress,
            ToolbarSettingsVersionTypeEnum value)
        {
            return AddinConfiguration.SetSmtpAddressConfigurationValue<int>(
                smtpAddress, ToolbarSettingsVersionTypeRegKeyName, (int)value);
        }

        /// <summary>
        /// Stores the TriState as its integer value, which GetToolbarEnabledState casts back.
        /// </summary>
        internal static bool SetToolbarEnabled(string smtpAddress, TriState value)
        {
            return AddinConfiguration.SetSmtpAddressConfigurationValue<int>(
                smtpAddress, ToolbarEnabledRegKeyName, (int)value);
        }

        /// <summary>
        /// InstallationPath and AssemblyPath both return the same cached folder.
        /// </summary>
        internal static string InstallationPath
        {
            get
            {
                return _installationPath;
            }
        }

        internal static string AssemblyPath
        {
            get
            {
                return _installationPath;
            }
        }
        
        /// <summary>
        /// Creates the Configuration folder on first use. If DirectoryEnsureExists reports failure,
        /// the product data folder itself is returned, so a failed creation falls back to the
        /// parent folder instead of failing here.
        /// </summary>
        internal static string ConfigurationPath
        {
            get
            {
                string path1 = ProductApplicationDataDirectory;
                string path2 = Path.Combine(path1, "Configuration");

                if (DirectoryHelper.DirectoryEnsureExists(path2))
                {
                    return path2;
                }
                else
                {
                    return path1;
                }
            }
        }

        /// <summary>
        /// Same pattern for Logs: each access checks the folder again, creating it if needed, and
        /// falls back to the product data folder.
        /// </summary>
        internal static string LogPath
        {
            get
            {
                string path1 = ProductApplicationDataDirectory;
                string path2 = Path.Combine(path1, "Logs");

                if (DirectoryHelper.DirectoryEnsureExists(path2))
                {
                    return path2;
                }
                else
                {
                    return path1;
                }
            }
        }

        /// <summary>
        /// Same pattern for Download, again checked on every access.
        /// </summary>
        internal static string DownloadDirectory
        {
            get
            {
                string path1 = ProductApplicationDataDirectory;
                string path2 = Path.Combine(path1, "Download");

                if (DirectoryHelper.DirectoryEnsureExists(path2))
                {
                    return path2;
                }
                else
                {
                    return path1;
                }
            }
        }

        /// <summary>
        /// Root of the per-user data folders: a folder named after ProductName inside the local
        /// application data folder. When it cannot be ensured, InstallationPath is used instead, so
        /// Configuration, Logs and Download are then created under the installation folder.
        /// </summary>
        internal static string ProductApplicationDataDirectory
        {
            get
            {
                string localApplicationData
                    = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                string path = Path.Combine(localApplicationData, AddinConfiguration.ProductName);

                if (DirectoryHelper.DirectoryEnsureExists(path))
                {
                    return path;
                }
                else
                {
                    return InstallationPath;
                }
            }
        }

        /// <summary>
        /// Resources folder under the installation path; it is neither created nor checked here.
        /// </summary>
        internal static string ResourcePath
        {
            get
            {
                return Path.Combine(InstallationPath, "Resources");
            }
        }

        /// <summary>
        /// Only the exact text "1" disables the proxy; "true", "0" or a missing value leave it
        /// enabled.
        /// </summary>
        internal static bool DisableWebProxy
        {
            get
            {
                return (AddinConfiguration.GetConfigurationValue("DisableWebProxy", string.Empty) == "1");
            }
        }

        /// <summary>
        /// Prefers ToolbarImageUrl from the server settings stored for the address. A null settings
        /// object or an empty URL falls back to the fixed site address. Each call reloads and
        /// deserializes the stored command.
        /// </summary>
        internal static string GetLogoClickUrl(string smtpAddress)
        {
            ToolbarServiceSystemSettings toolbarServiceSystemSettings
                = AddinConfiguration.GetToolbarServiceSystemSettings(smtpAddress);
            if (toolbarServiceSystemSettings != null)
            {
                if (!string.IsNullOrEmpty(toolbarServiceSystemSettings.ToolbarImageUrl))
                {
                    return toolbarServiceSystemSettings.ToolbarImageUrl;
                }
            }

            return "http://www.pellalor.com";
        }

        /// <summary>
        /// Checks the LSN of the PellaLor Exchange Toolbar server component.
        /// </summary>
        /// <remarks>
        /// In future, when new features are added, this method
        /// can be switched to channel the actual question to another method, like:
        /// AddinConfiguration.GetServerHasFeature(feature)
        /// </remarks>
        /// <returns>FALSE if the server does not
        /// implement the expected version of the service, otherwise TRUE.</returns>
        internal static bool GetEmptySPAMFolderAllowed(string smtpAddress)
        {
            ToolbarServiceSystemSettings toolbarServiceSystemSettings
                = AddinConfiguration.GetToolbarServiceSystemSettings(smtpAddress);
            return toolbarServiceSystemSettings != null ?
                (toolbarServiceSystemSettings.ServerVersionLSN >=
                Conversion.ConvertVersionNumberToLong("5.0.0.4")) : false;
        }

        /// <summary>
        /// Order of precedence: DisableWebProxy forces an empty result; a per-address WebProxyUrl
        /// registry value comes next; the proxy URL from the server settings is used last. An empty
        /// result means no proxy.
        /// </summary>
        internal static string GetWebProxyUrl(string smtpAddress)
        {
            string result = string.Empty;
            if (!AddinConfiguration.DisableWebProxy)
            {
                // registry
                result = AddinConfiguration.GetSmtpAddressConfigurationValue(
                    smtpAddress, AddinConfiguration.WebProxyUrlRegKeyName, string.Empty);

                if (string.IsNullOrEmpty(result))
                {
                    // toolbar service
                    ToolbarServiceSystemSettings toolbarServiceSystemSettings = AddinConfiguration.GetToolbarServiceSystemSettings(smtpAddress);
                    if (toolbarServiceSystemSettings != null)
                    {
                        // May be null when the server settings carry no proxy. FormatWebProxyUrl
                        // passes null through unchanged, so the method can return null from this
                        // path.
                        result = toolbarServiceSystemSettings.ToolbarWebProxyUrl;
                    }
                }

                // Normalising happens after either source, so registry and server URLs come out in
                // the same form.
                result = AddinConfiguration.FormatWebProxyUrl(result);
            }
            return result;
        }

        /// <summary>
        /// Removes white space and final slash in the given webProxyUrl
        /// </summary>
        /// <param name="webProxyUrl"></param>
        /// <returns></returns>
        private static string FormatWebProxyUrl(string webProxyUrl)
        {
            // Empty or null input is returned as it is. Text that new Uri rejects is also returned
            // unchanged, because the exception is swallowed; only parseable URLs are rewritten by
            // the mail handler's formatter.
            if (!string.IsNullOrEmpty(webProxyUrl))
            {
                try
                {
                    webProxyUrl = UserOutlookToolbarConfigurationMailHandler.FormatWebProxyUrl(new Uri(webProxyUrl));
                }
                catch (Exception) //eg. invalid URI
                {
                }
            }
            return webProxyUrl;
        }

        /// <summary>
        /// Reads the per-address OverrideWebProxyUrl value, normalised the same way as
        /// GetWebProxyUrl. Unlike that method, it ignores DisableWebProxy and never consults the
        /// server settings.
        /// </summary>
        internal static string GetOverrideWebProxyUrl(string smtpAddress)
        {
            return FormatWebProxyUrl(AddinConfiguration.GetSmtpAddressConfigurationValue(
                smtpAddress, AddinConfiguration.OverrideWebProxyUrlRegKeyName, string.Empty));
        }

        /// <summary>
        /// Empty or null clears the per-address value from every store key holding the address
        /// instead of storing an empty string, so GetWebProxyUrl then falls through to the server
        /// settings. Returns false when no key for the address exists.
        /// </summary>
        internal static bool SetWebProxyUrl(string smtpAddress, string value)
        {
            bool result;
            if (string.IsNullOrEmpty(value))
            {
                result = AddinConfiguration.DeleteSmtpAddressConfigurationValue(smtpAddress,
                    AddinConfiguration.WebProxyUrlRegKeyName);
            }
            else
            {
                result = AddinConfiguration.SetSmtpAddressConfigurationValue<string>(
                    smtpAddress, AddinConfiguration.WebProxyUrlRegKeyName,
                    value);
            }
            return result;
        }

        /// <summary>
        /// Looks up by mailbox store id, not by address: the override lives on the MailboxStoreNN
        /// key whose MailboxStoreId matches exactly. Returns an empty string when none is set. The
        /// trace entry is written only when an override is found and the caller asks for logging.
        /// </summary>
        internal static string GetOverrideSmtpAddress(string storeId, 
            bool logTheUseOfThisOverride)
        {
            string result = AddinConfiguration.GetMailboxStoreConfigurationValue(
                storeId,
                AddinConfiguration.OVERRIDE_SMTPADDRESS_REGKEYNAME,
                string.Empty);
            if (logTheUseOfThisOverride && !string.IsNullOrEmpty(result))
            {
                TraceManager.TraceSource.TraceInformation(
                    "Using registry assigned override SMTP address: \"{0}\", for store id: \"{1}\"",
                    result,
                    storeId);
            }
            return result;
        }

        /// <summary>
        /// Empty or null removes the override; any other value is stored as text. The result is
        /// false when no store key matches the id, and also when an exception was caught and
        /// logged.
        /// </summary>
        internal static bool SetMailboxOverrideSmtpAddress(string storeId, string value)
        {
            bool result;
            if (string.IsNullOrEmpty(value))
            {
                result = AddinConfiguration.DeleteMailboxStoreConfigurationValue(storeId,
                    AddinConfiguration.OVERRIDE_SMTPADDRESS_REGKEYNAME);
            }
            else
            {
                result = AddinConfiguration.SetMailboxStoreConfigurationValue<string>(
                    storeId,
                    AddinConfiguration.OVERRIDE_SMTPADDRESS_REGKEYNAME,
                    value);
            }

            return result;
        }

        /// <summary>
        /// A downloaded MainLogo.bmp in the configuration folder takes precedence; otherwise the
        /// path of the bundled default logo from the solution resources is returned. The file's
        /// existence is checked on every access.
        /// </summary>
        internal static string MainLogoPath
        {
            get
            {
                string path = Path.Combine(
                    ConfigurationPath,
                    "MainLogo.bmp");
                if (!FileHelper.FileExists(path))
                {
                    return ResourcePathDefinitions.GetSolutionSpecificResource(
                        @"Img\Toolbar\Outlook\DefaultToolbarLogo.bmp");
                }
                else
                {
                    return path;
                }
            }
        }

        /// <summary>
        /// The result says whether the logo on disk changed or is about to change. Worked cases:
        /// file present and data null deletes the file and returns true; file present with equal
        /// hash returns false; file present with a different hash, or no file and data given,
        /// writes the bytes and returns true; no file and data null returns false.
        /// </summary>
        internal static bool SaveMainLogo(byte[] data)
        {
            // Set only on the two paths that need new content. The write itself runs in the
            // finally block after the return value is chosen, so an exception while writing still
            // propagates to the caller.
            bool doWriteText = false;
            string filepath = Path.Combine(
                ConfigurationPath,
                "MainLogo.bmp");
            FileInfo fileinfo = new FileInfo(filepath);
            try
            {
                if (fileinfo.Exists)
                {
                    if (data != null)
                    {
                        // Compares the hash text of the new bytes with the hash text of the
                        // existing file, so rewriting identical content is skipped.
                        string hashText = Hashing.MD5Hash(data, 0, data.Length);
                        string hashfile = FileHelper.CalculateMD5HashAsString(filepath);
                        if (hashText != hashfile)
                        {
                            // The old file is removed now and recreated by the finally block.
                            fileinfo.Delete();
                            doWriteText = true;
                            return true;
                        }
                        //else identical content, do nothing
                    }
                    else
                    {
                        // Null data removes a previously saved logo, so MainLogoPath returns to
                        // the bundled default.
                        fileinfo.Delete();
                        return true;
                    }
                }
                else if (data != null)
                {
                    // No file yet: the new bytes are written by the finally block.
                    doWriteText = true;
                    return true;
                }

                // Reached when the file already holds identical bytes, or when there is neither a
                // file to delete nor data to write.
                return false;
            }
            finally
            {
                if (doWriteText)
                {
                    // OpenWrite does not truncate an existing file; on the replace path the file
                    // was deleted just before, so the stream always starts from an empty file.
                    using (FileStream fs = fileinfo.OpenWrite())
                    {
                        fs.Write(data, 0, data.Length);
                        fs.Flush();
                        fs.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Only "1" reads as true. The setter writes 1 or 0, so the values it writes round-trip.
        /// </summary>
        internal static bool DoNotShowCacheModeWarning
        {
            get
            {
                return (AddinConfiguration.GetConfigurationValue("DoNotShowCacheModeWarning", 
                    string.Empty) == "1");
            }
            set
            {
                AddinConfiguration.SetConfigurationValue<int>("DoNotShowCacheModeWarning",
                    value ? 1 : 0);
            }
        }

        /// <summary>
        /// A missing or empty value counts as first startup. The setter stores "True" or "False",
        /// which Convert.ToBoolean parses back; any other stored text makes the getter throw.
        /// </summary>
        internal static bool FirstTimeStartup
        {
            get
            {
                string stringValue = AddinConfiguration.GetConfigurationValue("FirstTimeStartup", 
                    string.Empty);

                if (string.IsNullOrEmpty(stringValue))
                {
                    return true;
                }

                return Convert.ToBoolean(stringValue);
            }
            set
            {                
                AddinConfiguration.SetConfigurationValue<bool>("FirstTimeStartup", value);
            }
        }

        /// <summary>
        /// Unlike FirstTimeStartup, parse failures are caught here: a missing value, an empty value
        /// and non-boolean text all give true.
        /// </summary>
        internal static bool MAPITimeoutShort
        {
            get
            {
                try
                {
                    string timeoutS = AddinConfiguration.GetConfigurationValue(
                        AddinConfiguration.MapiTimeoutShort, string.Empty);
                    if (!string.IsNullOrEmpty(timeoutS))
                    {
                        return Convert.ToBoolean(timeoutS);
                    }
                }
                catch (Exception)
                {
                    // nothing to do here, return bellow the default value
                }

                // defaults to true
                return true;
            }
            set
            {
                AddinConfiguration.SetConfigurationValue<bool>(AddinConfiguration.MapiTimeoutShort, value);
            }
        }

        internal static DebugSettingsEnum DebugSettings
        {
            get { return _debugSettings; }
        }

        /// <summary>
        /// Gets the ParsedToolbarCommand which was parsed from the last received MIME response
        /// from the PellaLor Exchange Toolbar server component and stored in the
        /// Windows Registry.
        /// If unable to parse and deserialize the stored ParsedToolbarCommand, it will
        /// be removed from the Windows Registry.
        /// </summary>
        /// <returns>ParsedToolbarCommand; if there was no ParsedToolbarCommand stored,
        /// then it returns null</returns>
        internal static ParsedToolbarCommand GetParsedToolbarCommand(string smtpAddress)
        {
            // An empty address returns null before any registry access or logging.
            if (string.IsNullOrEmpty(smtpAddress))
            {
                return null;
            }

            RegistryKey subKey = null;
            try
            {
                List<string> mailboxStoreNames, smtpAddressNames;

                // Only the first matching store/address pair is read. When the address exists
                // under several stores, SetParsedToolbarCommand writes the same bytes to each of
                // them.
                if (AddinConfiguration.GetSubKeyNameLists(
                    smtpAddress, out mailboxStoreNames, out smtpAddressNames))
                {
                    string mailboxStoreName = mailboxStoreNames[0];
                    string smtpAddressName = smtpAddressNames[0];

                    subKey = Registry.CurrentUser.OpenSubKey(
                        REGISTRY_PATH + @"\" + mailboxStoreName
                            + @"\" + smtpAddressName, false);
                    if (subKey != null)
                    {
                        // The value is cast to byte[]. A value of another registry type makes the
                        // cast throw, and the catch treats that like a failed deserialization, so
                        // the stored value is removed.
                        byte[] data = (byte[])subKey.GetValue(
                            AddinConfiguration.ParsedToolbarCommandRegKeyName, null);
                        // The key is closed before deserializing, so it is not held open while
                        // ObjectDeserializer runs; the finally block covers paths that throw
                        // earlier.
                        subKey.Close();
                        subKey = null;
                        if (data != null)
                        {
                            // If the deserialized object is not a ParsedToolbarCommand, the cast
                            // throws and is handled like any other failure.
                            return (ParsedToolbarCommand)ObjectDeserializer.DeserializeObject(data);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An ArgumentException whose stack trace passes through
                // FastSerializationVersionDeserializationBinder is logged as a warning; any other
                // exception is logged as an error with its stack trace. Both paths go on to delete
                // the stored value.
                if ((ex is ArgumentException) && (ex.StackTrace.Contains(
                    "FastSerializationVersionDeserializationBinder")))
                {
                    TraceManager.TraceSource.TraceEvent(TraceEventType.Warning, 0,
                        "AddinConfiguration.GetParsedToolbarCommand() :: " +
                        "Failed to deserialize previously parsed toolbar command, "+
                        "stored in Windows Registry ; E-mail address: \"{0}\"",
                        smtpAddress);
                }
                else
                {
                    TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "AddinConfiguration.GetParsedToolbarCommand() failed ; {0} ; {1}",
                        ex.Message,
                        ex.StackTrace);
                }

                try
                {
                    // Clears the value under every key holding the address, so the next call does
                    // not fail again in the same way. Errors from this clean-up are ignored so
                    // that the method still returns null.
                    AddinConfiguration.SetParsedToolbarCommand(smtpAddress, null);
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                if (subKey != null)
                {
                    subKey.Close();
                    subKey = null;
                }
            }

            return null;
        }

        /// <summary>
        /// Stores the ParsedToolbarCommand received from the PellaLor Exchange Toolbar server component
        /// in the Windows Registry
        /// </summary>
        /// <param name="value">ParsedToolbarCommand</param>
        internal static void SetParsedToolbarCommand(string smtpAddress, ParsedToolbarCommand value)
        {
            // Null means delete: the value name is removed from every store key holding the
            // address, and OnParsedDataUpdated is not raised.
            if (value == null)
            {
                AddinConfiguration.DeleteSmtpAddressConfigurationValue(
                    smtpAddress, AddinConfiguration.ParsedToolbarCommandRegKeyName);

                return;
            }

            RegistryKey subKey = null;
            try
            {
                byte[] serializedObject = null;
                // The command is serialized once into a byte array before any key is opened.
                // ToArray runs only after the writer is disposed, so everything written up to
                // EndSerialization is included.
                using (MemoryStream memStream = new MemoryStream())
                {
                    using (SerializationWriter writer = new SerializationWriter(memStream))
                    {
                        ObjectSerializer.SerializeObject(value, writer);
                        writer.EndSerialization(); // always call this when done
                    }
                    serializedObject = memStream.ToArray();
                }
                List<string> mailboxStoreNames, smtpAddressNames;
                if (AddinConfiguration.GetSubKeyNameLists(smtpAddress,
                    out mailboxStoreNames, out smtpAddressNames))
                {
                    // Walks the parallel lists: index i of each names one
                    // MailboxStoreNN\SmtpAddressNN path. Each key is closed and nulled before the
                    // event is raised, so a handler that throws leaves no key open. Such an
                    // exception ends the loop, so later keys are not written, and the catch below
                    // logs it.
                    for (int count = mailboxStoreNames.Count, i = 0; i != count; i++)
                    {
                        string mailboxStoreName = mailboxStoreNames[i];
                        string smtpAddressName = smtpAddressNames[i];
                        subKey = Registry.CurrentUser.OpenSubKey(
                            REGISTRY_PATH + @"\" + mailboxStoreName
                                + @"\" + smtpAddressName, true);
                        if (subKey != null)
                        {
                            // A byte array is stored as a binary registry value, which
                            // GetParsedToolbarCommand reads back as byte[].
                            subKey.SetValue(
                                AddinConfiguration.ParsedToolbarCommandRegKeyName,
                                serializedObject);
                            subKey.Close();
                            subKey = null;
                            if (AddinConfiguration.OnParsedDataUpdated != null)
                            {
                                AddinConfiguration.OnParsedDataUpdated(smtpAddress);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "AddinConfiguration.SetParsedToolbarCommand() failed ; {0} ; {1}",
                    ex.Message,
                    ex.StackTrace);
            }
            finally
            {
                if (subKey != null)
                {
                    subKey.Close();
                    subKey = null;
                }
            }
        }

        /// <summary>
        /// An empty address or no stored command gives null. Otherwise the command is reloaded from
        /// the registry and parsed on every call, so repeated calls repeat the registry walk and
        /// the deserialization.
        /// </summary>
        internal static ToolbarServiceSystemSettings GetToolbarServiceSystemSettings(
            string smtpAddress)
        {
            if (string.IsNullOrEmpty(smtpAddress))
            {
                return null;
            }
            ParsedToolbarCommand parsedToolbarCommand
                = AddinConfiguration.GetParsedToolbarCommand(smtpAddress);
            if (parsedToolbarCommand == null)
            {
                return null;
            }
            return ToolbarServiceSystemSettings.Parse(parsedToolbarCommand);
        }

        /// <summary>
        /// A missing or empty value reads as Server. The setter writes only when the new value
        /// differs from what the getter returns, so assigning Server while nothing is stored leaves
        /// the value absent.
        /// </summary>
        internal static ToolbarClientPrimaryOwnerOfSettingsEnum PrimaryOwnerOfSettings
        {
            get
            {
                string value = AddinConfiguration.GetConfigurationValue(
                    AddinConfiguration.PrimaryOwnerOfSettingsRegKeyName, string.Empty);

                if (!string.IsNullOrEmpty(value))
                {
                    return (ToolbarClientPrimaryOwnerOfSettingsEnum)Convert.ToInt32(value);
                }

                return ToolbarClientPrimaryOwnerOfSettingsEnum.Server;
            }
            set
            {
                if (AddinConfiguration.PrimaryOwnerOfSettings != value)
                {
                    AddinConfiguration.SetConfigurationValue<int>(
                        AddinConfiguration.PrimaryOwnerOfSettingsRegKeyName, (int)value);
                }
            }
        }

        /// <summary>
        /// Same read and write pattern as PrimaryOwnerOfSettings, with Every_2_Hours as the
        /// default.
        /// </summary>
        internal static ToolbarClientSynchronizationTypeEnum SynchronizationInterval
        {
            get
            {
                string value = AddinConfiguration.GetConfigurationValue(
                    AddinConfiguration.SynchronizationTypeRegKeyName, string.Empty);

                if (!string.IsNullOrEmpty(value))
                {
                    return (ToolbarClientSynchronizationTypeEnum)Convert.ToInt32(value);
                }

                return ToolbarClientSynchronizationTypeEnum.Every_2_Hours;
            }
            set
            {
                if (AddinConfiguration.SynchronizationInterval != value)
                {
                    AddinConfiguration.SetConfigurationValue<int>(
                        AddinConfiguration.SynchronizationTypeRegKeyName, (int)value);
                }
            }
        }

        /// <summary>
        /// The default is passed as the text "True", and Boolean.TryParse accepts "True" or "False"
        /// in any case. A missing value therefore parses to true through the default text, and only
        /// unparsable text reaches the explicit fallback below.
        /// </summary>
        internal static bool GetDisablePublicFolders()
        {
            string stringValue = AddinConfiguration.GetConfigurationValue(
                DisablePublicFoldersRegKeyName, DEFAULT_DISABLE_PUBLIC_FOLDERS.ToString());

            bool result;
            if (Boolean.TryParse(stringValue, out result))
            {
                return result;
            }

            // if the stored result was invalid (could not convert to bool) returns the new
            // default of true. This way the user will be able to work with archives out of the box
            return DEFAULT_DISABLE_PUBLIC_FOLDERS;
        }

        /// <summary>
        /// Stored as "True" or "False" text so that GetDisablePublicFolders can parse it.
        /// </summary>
        internal static void SetDisablePublicFolders(bool disablePublicFolders)
        {
            AddinConfiguration.SetConfigurationValue<string>(
                DisablePublicFoldersRegKeyName, disablePublicFolders.ToString());
        }

        /// <summary>
        /// Appends one entry id to the semicolon-separated list and rewrites the whole value.
        /// Contains compares case-sensitively, so an id already present is neither added again nor
        /// written.
        /// </summary>
        internal static void SetBlacklistedPublicFolder(string folderEntryId)
        {
            List<string> blacklistedPublicFolders = AddinConfiguration.GetBlacklistedPublicFolders();
            if (!blacklistedPublicFolders.Contains(folderEntryId))
            {
                blacklistedPublicFolders.Add(folderEntryId);
                AddinConfiguration.SetConfigurationValue<string>(
                    BlacklistedPublicFoldersRegKeyName, String.Join(";", blacklistedPublicFolders.ToArray()));
            }
        }

        /// <summary>
        /// Empty entries are dropped, so a missing value gives an empty list and stray separators
        /// such as ";;" produce no blank ids. A new list is built on every call.
        /// </summary>
        internal static List<string> GetBlacklistedPublicFolders()
        {
            string stringValue = AddinConfiguration.GetConfigurationValue(
                BlacklistedPublicFoldersRegKeyName, String.Empty);
            
            string[] blacklistedEntryIds = stringValue.Split(new string[] { ";" },
                StringSplitOptions.RemoveEmptyEntries);
            return new List<string>(blacklistedEntryIds);
        }

        /// <summary>
        /// Same pattern again, with AskFirst as the default and the value name given inline.
        /// </summary>
        internal static ToolbarClientUpdateTypeEnum UpdateType
        {
            get
            {
                string value = AddinConfiguration.GetConfigurationValue(
                    "UpdateType", string.Empty);

                if (!string.IsNullOrEmpty(value))
                {
                    return (ToolbarClientUpdateTypeEnum)Convert.ToInt32(value);
                }

                return ToolbarClientUpdateTypeEnum.AskFirst;
            }
            set
            {
                if (AddinConfiguration.UpdateType != value)
                {
                    AddinConfiguration.SetConfigurationValue<int>(
                        "UpdateType", (int)value);
                }
            }
        }

        /// <summary>
        /// Reads a top-level value and turns it into text; numeric registry values come back as
        /// decimal text, so Convert.ToInt32 works on them too. When the key or the value is
        /// missing, the default is returned. No exceptions are caught here.
        /// </summary>
        internal static string GetConfigurationValue(string name, string defaultValue)
        {
            string result = defaultValue;

            RegistryKey subKey = Registry.CurrentUser.OpenSubKey(AddinConfiguration.REGISTRY_PATH, false);
            if (subKey != null)
            {
                result = Convert.ToString(subKey.GetValue(name, defaultValue));
                subKey.Close();
                subKey = null;
            }

            return result;
        }

        /// <summary>
        /// Resolves the store's subkey by id first. When no store matches, the default is returned;
        /// registry errors are logged and also give the default.
        /// </summary>
        private static string GetMailboxStoreConfigurationValue(
            string storeId, string name, string defaultValue)
        {
            string result = defaultValue;

            RegistryKey subKey = null;
            try
            {
                string subKeyName = AddinConfiguration.GetMailboxStoreSubKeyName(storeId);
                if (subKeyName != null)
                    subKey = Registry.CurrentUser.OpenSubKey(
                        AddinConfiguration.REGISTRY_PATH + "\\" + subKeyName, false);
                if (subKey != null)
                {
                    result = Convert.ToString(subKey.GetValue(
                        name, defaultValue));
                    subKey.Close();
                    subKey = null;
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "AddinConfiguration.GetMailboxStoreConfigurationValue() failed ; {0} ; {1}",
                    ex.Message,
                    ex.StackTrace);
            }
            finally
            {
                if (subKey != null)
                {
                    subKey.Close();
                    subKey = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads a per-address value from the first store key holding the address. An empty address
        /// returns the default without a lookup; an address with no key returns the default after
        /// GetSubKeyNameLists has logged an error.
        /// </summary>
        private static string GetSmtpAddressConfigurationValue(string smtpAddress,
            string name, string defaultValue)
        {
            string result = defaultValue;

            if (string.IsNullOrEmpty(smtpAddress))
            {
                return result;
            }

            RegistryKey subKey = null;
            try
            {
                List<string> mailboxStoreNames, smtpAddressNames;

                if (AddinConfiguration.GetSubKeyNameLists(
                    smtpAddress, out mailboxStoreNames, out smtpAddressNames))
                {
                    string mailboxStoreName = mailboxStoreNames[0];
                    string smtpAddressName = smtpAddressNames[0];

                    subKey = Registry.CurrentUser.OpenSubKey(
                        AddinConfiguration.REGISTRY_PATH + "\\" + mailboxStoreName
                        + "\\" + smtpAddressName, false);
                    if (subKey != null)
                    {
                        result = Convert.ToString(subKey.GetValue(name, defaultValue));
                    }
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "AddinConfiguration.GetSmtpAddressConfigurationValue() failed ; {0} ; {1}",
                    ex.Message,
                    ex.StackTrace);
            }
            finally
            {
                if (subKey != null)
                {
                    subKey.Close();
                    subKey = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the value's Convert.ToString text, so every setting is stored as a string value,
        /// ints and bools included. If the top-level key does not exist, the write is skipped
        /// without notice; registry exceptions propagate to the caller.
        /// </summary>
        internal static void SetConfigurationValue<T>(string name, T value)
        {
            RegistryKey subKey = Registry.CurrentUser.OpenSubKey(AddinConfiguration.REGISTRY_PATH, true);
            if (subKey != null)
            {
                subKey.SetValue(name, Convert.ToString(value));
                subKey.Close();
                subKey = null;
            }
        }

        /// <summary>
        /// Returns true only when the store key was found and written; a missing store or a caught
        /// exception gives false.
        /// </summary>
        internal static bool SetMailboxStoreConfigurationValue<T>(
            string storeId, string name, T value)
        {
            bool isConfigurationValueSet = false;

            RegistryKey subKey = null;
            try
            {
                string subKeyName = AddinConfiguration.GetMailboxStoreSubKeyName(storeId);
                if (subKeyName != null)
                    subKey = Registry.CurrentUser.OpenSubKey(
                        AddinConfiguration.REGISTRY_PATH + "\\" + subKeyName, true);
                if (subKey != null)
                {
                    subKey.SetValue(name, Convert.ToString(value));
                    subKey.Close();
                    subKey = null;
                    isConfigurationValueSet = true;
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "AddinConfiguration.SetMailboxStoreConfigurationValue<T>() failed ; {0} ; {1}",
                    ex.Message,
                    ex.StackTrace);
            }
            finally
            {
                if (subKey != null)
                {
                    subKey.Close();
                    subKey = null;
                }
            }

            return isConfigurationValueSet;
        }

        /// <summary>
        /// Writes the same text under every store key holding the address. The result is true if at
        /// least one key was written. An exception part-way through stops the remaining keys, is
        /// logged, and keeps the result the earlier keys produced.
        /// </summary>
        internal static bool SetSmtpAddressConfigurationValue<T>(string smtpAddress,
            string name, T value)
        {
            bool isConfigurationValueSet = false;

            RegistryKey subKey = null;
            try
            {
                List<string> mailboxStoreNames, smtpAddressNames;

                if (AddinConfiguration.GetSubKeyNameLists(
                    smtpAddress, out mailboxStoreNames, out smtpAddressNames))
                {
                    for (int count = mailboxStoreNames.Count, i = 0; i != count; i++)
                    {
                        string mailboxStoreName = mailboxStoreNames[i];
                        string smtpAddressName = smtpAddressNames[i];

                        subKey = Registry.CurrentUser.OpenSubKey(
                            AddinConfiguration.REGISTRY_PATH + "\\" + mailboxStoreName
                            + "\\" + smtpAddressName, true);
                        if (subKey != null)
                        {
                            subKey.SetValue(name, Convert.ToString(value));
                            subKey.Close();
                            subKey = null;
                            isConfigurationValueSet = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "AddinConfiguration.SetSmtpAddressConfigurationValue<T>() failed ; {0} ; {1}",
                    ex.Message,
                    ex.StackTrace);
            }
            finally
            {
                if (subKey != null)
                {
                    subKey.Close();
                    subKey = null;
                }
            }

            return isConfigurationValueSet;
        }

        /// <summary>
        /// DeleteValue with false does not throw when the value is absent, and a missing top-level
        /// key makes this a no-op.
        /// </summary>
        internal static void DeleteConfigurationValue(string name)
        {
            RegistryKey subKey = Registry.CurrentUser.OpenSubKey(AddinConfiguration.REGISTRY_PATH, true);
            if (subKey != null)
            {
                subKey.DeleteValue(name, false);
                subKey.Close();
                subKey = null;
            }
        }

        /// <summary>
        /// Reports true once the store key was opened, whether or not the value existed.
        /// </summary>
        internal static bool DeleteMailboxStoreConfigurationValue(
            string storeId, string name)
        {
            bool isConfigurationValueDeleted = false;

            RegistryKey subKey = null;
            try
            {
                string subKeyName = AddinConfiguration.GetMailboxStoreSubKeyName(storeId);
                if (subKeyName != null)
                    subKey = Registry.CurrentUser.OpenSubKey(
                        AddinConfiguration.REGISTRY_PATH + "\\" + subKeyName, true);
                if (subKey != null)
                {
                    subKey.DeleteValue(name, false);
                    subKey.Close();
                    subKey = null;
                    isConfigurationValueDeleted = true;
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "AddinConfiguration.DeleteMailboxStoreConfigurationValue() failed ; " +
                    "{0} ; {1}",
                    ex.Message,
                    ex.StackTrace);
            }
            finally
            {
                if (subKey != null)
                {
                    subKey.Close();
                    subKey = null;
                }
            }

            return isConfigurationValueDeleted;
        }

        /// <summary>
        /// Removes the value name from every store key holding the address. The result is true once
        /// any key was opened, even if none held the value.
        /// </summary>
        internal static bool DeleteSmtpAddressConfigurationValue(string smtpAddress,
            string name)
        {
            bool isConfigurationValueDeleted = false;

            RegistryKey subKey = null;
            try
            {
                List<string> mailboxStoreNames, smtpAddressNames;

                if (AddinConfiguration.GetSubKeyNameLists(
                    smtpAddress, out mailboxStoreNames, out smtpAddressNames))
                {
                    for (int count = mailboxStoreNames.Count, i = 0; i != count; i++)
                    {
                        string mailboxStoreName = mailboxStoreNames[i];
                        string smtpAddressName = smtpAddressNames[i];

                        subKey = Registry.CurrentUser.OpenSubKey(
                            AddinConfiguration.REGISTRY_PATH + "\\" + mailboxStoreName
                            + "\\" + smtpAddressName, true);
                        if (subKey != null)
                        {
                            subKey.DeleteValue(name, false);
                            subKey.Close();
                            subKey = null;
                            isConfigurationValueDeleted = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "AddinConfiguration.DeleteSmtpAddressConfigurationValue() failed ; " +
                    "{0} ; {1}",
                    ex.Message,
                    ex.StackTrace);
            }
            finally
            {
                if (subKey != null)
                {
                    subKey.Close();
                    subKey = null;
                }
            }

            return isConfigurationValueDeleted;
        }

        /// <summary>
        /// Brings the registry in line with the given stores. Each existing MailboxStoreNN key is
        /// kept only if a store in the list matches all four of its id, type name, display name and
        /// default flag; unmatched keys are deleted with all their per-address settings. Matched
        /// stores are removed from the caller's list, and matched addresses from each store's
        /// SmtpAddressList, so the call changes both. Returns true when the top-level key exists
        /// and no exception occurred; otherwise false.
        /// </summary>
        internal static bool MailboxStoresEnsureExists(
            List<MailboxStore> mailboxStores)
        {
            RegistryKey mailboxHostingSubKey = null;
            RegistryKey mailboxStoreHostingSubKey = null;
            RegistryKey smtpAddressHostingSubKey = null;
            try
            {
                mailboxHostingSubKey = Registry.CurrentUser.OpenSubKey(
                    AddinConfiguration.REGISTRY_PATH, true);
                if (mailboxHostingSubKey != null)
                {
                    // GetSubKeyNames returns an array, so deleting subtrees inside this loop does
                    // not disturb the enumeration.
                    foreach (string subKeyName in mailboxHostingSubKey.GetSubKeyNames())
                    {
                        // Only keys named with the MailboxStore prefix take part; other subkeys
                        // under the top-level key are left untouched.
                        if (subKeyName.StartsWith(MailboxStoreRegSubKeyNamePrefix, StringComparison.OrdinalIgnoreCase))
                        {
                            bool found = false;

                            // Opened writable because address subtrees beneath it may be deleted
                            // or created.
                            mailboxStoreHostingSubKey = mailboxHostingSubKey.OpenSubKey(
                                subKeyName, true);
                            if (mailboxStoreHostingSubKey != null)
                            {
                                // read store
                                string storeID = mailboxStoreHostingSubKey.GetValue(
                                        "MailboxStoreId", null) as string;
                                string storeType = mailboxStoreHostingSubKey.GetValue(
                                        "MailboxStoreType", null) as string;
                                string storeName = mailboxStoreHostingSubKey.GetValue(
                                        "MailboxStoreName", null) as string;
                                string storeIsDefault = mailboxStoreHostingSubKey.GetValue(
                                        "MailboxStoreIsDefault", null) as string;
                                // A key missing any of the four values cannot match, so found
                                // stays false and the key is deleted below.
                                if (
                                    (storeID != null) &&
                                    (storeType != null) &&
                                    (storeName != null) &&
                                    (storeIsDefault != null))
                                {
                                    foreach (MailboxStore mailboxStore in mailboxStores)
                                    {
                                        // The store's type is compared by enum member name, the
                                        // same text that is written when the key is created.
                                        string mailboxStoreType = Enum.GetName(
                                            typeof(StoreTypeEnum), mailboxStore.Type);

                                        // The stored flag is text: exactly "True" or "False" maps
                                        // to the matching TriState and anything else to Unknown,
                                        // which then matches only a store whose IsDefault is
                                        // Unknown.
                                        TriState triStateIsDefault = TriState.Unknown;
                                        if (storeIsDefault == Boolean.TrueString)
                                        {
                                            triStateIsDefault = TriState.True;
                                        }
                                        else if (storeIsDefault == Boolean.FalseString)
                                        {
                                            triStateIsDefault = TriState.False;
                                        }

                                        if ((mailboxStore.StoreID == storeID) &&
                                            (mailboxStoreType == storeType) &&
                                            (mailboxStore.Name == storeName) &&
                                            (mailboxStore.IsDefault == triStateIsDefault))
                                        {
                                            // read smtp addresses
                                            foreach (string mailboxStoreSubKeyName
                                                in mailboxStoreHostingSubKey.GetSubKeyNames())
                                            {
                                                // Other subkeys of a matched store key are neither
                                                // read nor deleted.
                                                if (mailboxStoreSubKeyName.StartsWith(SmtpAddressRegSubKeyNamePrefix, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    bool bFound = false;

                                                    smtpAddressHostingSubKey =
                                                        mailboxStoreHostingSubKey.OpenSubKey(
                                                        mailboxStoreSubKeyName, false);
                                                    if (smtpAddressHostingSubKey != null)
                                                    {
                                                        string smtpAddress
                                                            = smtpAddressHostingSubKey.GetValue(
                                                                    "SmtpAddress", null) as string;
                                                        // List.Contains compares the strings ordinally and
                                                        // case-sensitively here, unlike the case-insensitive
                                                        // lookup in GetSubKeyNameLists. Each matched address
                                                        // is removed from the list, so a second key for the
                                                        // same address finds nothing and is deleted, and
                                                        // only addresses without a key remain for
                                                        // CreateMissingSmtpAddresses.
                                                        if (!string.IsNullOrEmpty(smtpAddress)
                                                            && mailboxStore.SmtpAddressList.Contains(smtpAddress))
                                                        {
                                                            bFound = true;
                                                            mailboxStore.SmtpAddressList.Remove(smtpAddress);
                                                        }

                                                        smtpAddressHostingSubKey.Close();
                                                        smtpAddressHostingSubKey = null;
                                                    }

                                                    // Keys with no SmtpAddress value, or holding an
                                                    // address the store no longer has, are removed
                                                    // together with any per-address settings under them.
                                                    if (!bFound)
                                                    {
                                                        // delete subkey
                                                        mailboxStoreHostingSubKey.DeleteSubKeyTree(mailboxStoreSubKeyName);
                                                    }
                                                }
                                            }

                                            // Addresses still in the list had no key under this
                                            // store and get new SmtpAddressNN keys.
                                            if (mailboxStore.SmtpAddressList.Count > 0)
                                            {
                                                CreateMissingSmtpAddresses(
                                                    ref mailboxStoreHostingSubKey,
                                                    ref smtpAddressHostingSubKey,
                                                    mailboxStore);
                                            }

                                            // Removing from the list being enumerated works only
                                            // because of the break that follows; it also keeps
                                            // this store out of the creation pass below.
                                            found = true;
                                            mailboxStores.Remove(mailboxStore);
                                            break;
                                        }
                                    }
                                }

                                mailboxStoreHostingSubKey.Close();
                                mailboxStoreHostingSubKey = null;
                            }

                            // Deletes the whole store subtree, including per-address values such
                            // as the stored server command; a store that shows up again later
                            // starts with only its SmtpAddress values.
                            if (!found)
                            {
                                // delete subkey
                                mailboxHostingSubKey.DeleteSubKeyTree(subKeyName);
                            }
                        }
                    }

                    // The stores left had no matching key, and each gets a newly numbered key. The
                    // name list is read again for each store, so the key created in the previous
                    // pass is taken into account.
                    if (mailboxStores.Count != 0)
                    {
                        // write remaining mailboxstores
                        foreach (MailboxStore mailboxStore in mailboxStores)
                        {
                            bool isRegistryKeyCreated = false;

                            // new MailboxStore sub key name
                            List<string> mailboxStoreNames = new List<string>(
                                mailboxHostingSubKey.GetSubKeyNames());
                            string newMailboxStoreSubKeyName
                                = AddinConfiguration.ConstructNewRegistrySubKeyName(
                                MailboxStoreRegSubKeyNamePrefix, mailboxStoreNames);

                            // create new MailboxStore sub key
                            mailboxStoreHostingSubKey = mailboxHostingSubKey.CreateSubKey(
                                newMailboxStoreSubKeyName);
                            if (mailboxStoreHostingSubKey != null)
                            {
                                mailboxStoreHostingSubKey.SetValue(
                                    "MailboxStoreId", mailboxStore.StoreID);
                                mailboxStoreHostingSubKey.SetValue(
                                    "MailboxStoreType", Enum.GetName(typeof(StoreTypeEnum), mailboxStore.Type));
                                mailboxStoreHostingSubKey.SetValue(
                                    "MailboxStoreName", mailboxStore.Name);
                                // Written as "True" only for TriState.True; False and Unknown both
                                // become "False".
                                mailboxStoreHostingSubKey.SetValue(
                                    "MailboxStoreIsDefault",
                                    mailboxStore.IsDefault == TriState.True ?
                                        Boolean.TrueString : Boolean.FalseString);

                                AddinConfiguration.CreateMissingSmtpAddresses(
                                    ref mailboxStoreHostingSubKey,
                                    ref smtpAddressHostingSubKey, mailboxStore);

                                mailboxStoreHostingSubKey.Close();
                                mailboxStoreHostingSubKey = null;

                                isRegistryKeyCreated = true;
                            }

                            // A failed creation is logged and the loop goes on with the next
                            // store; the method still returns true.
                            if (!isRegistryKeyCreated)
                            {
                                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0,
                                    "AddinConfiguration.MailboxStoresEnsureExists() ; Failed to create new " +
                                    "MailboxStore sub key named: \"{0}\"",
                                    newMailboxStoreSubKeyName);
                            }
                        }
                    }

                    // on success...
                    return true;
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "AddinConfiguration.MailboxStoresEnsureExists() failed ; {0} ; {1}",
                    ex.Message,
                    ex.StackTrace);
            }
            finally
            {
                if (smtpAddressHostingSubKey != null)
                {
                    smtpAddressHostingSubKey.Close();
                    smtpAddressHostingSubKey = null;
                }

                if (mailboxStoreHostingSubKey != null)
                {
                    mailboxStoreHostingSubKey.Close();
                    mailboxStoreHostingSubKey = null;
                }

                if (mailboxHostingSubKey != null)
                {
                    mailboxHostingSubKey.Close();
                    mailboxHostingSubKey = null;
                }
            }

            // on failure...
            return false;
        }

        /// <summary>
        /// Creates one SmtpAddressNN key per address left in the store's list, reading the existing
        /// names again each time so numbers do not collide. The keys are passed by ref so that the
        /// caller's finally block closes any key left open by an exception. Each created key is
        /// closed right after its SmtpAddress value is written.
        /// </summary>
        private static void CreateMissingSmtpAddresses(
            ref RegistryKey mailboxStoreSubRegKey,
            ref RegistryKey smtpAddressSubRegKey,
            MailboxStore mailboxStore)
        {
            foreach (string smtpAddress in mailboxStore.SmtpAddressList)
            {
                bool isRegistryKeyCreated = false;

                // new SmtpAddress sub key name
                List<string> smtpAddressNames = new List<string>(
                    mailboxStoreSubRegKey.GetSubKeyNames());
                string newSmtpAddressSubKeyName
                    = AddinConfiguration.ConstructNewRegistrySubKeyName(
                    SmtpAddressRegSubKeyNamePrefix, smtpAddressNames);

                // create new SmtpAddress sub key
                smtpAddressSubRegKey = mailboxStoreSubRegKey.CreateSubKey(
                    newSmtpAddressSubKeyName);
                if (smtpAddressSubRegKey != null)
                {
                    smtpAddressSubRegKey.SetValue(
                        "SmtpAddress", smtpAddress);

                    smtpAddressSubRegKey.Close();
                    smtpAddressSubRegKey = null;

                    isRegistryKeyCreated = true;
                }

                // A failed creation is logged and the next address is tried.
                if (!isRegistryKeyCreated)
                {
                    TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "AddinConfiguration.CreateMissingSmtpAddresses() ; Failed to create new " +
                        "SmtpAddress sub key named: \"{0}\"",
                        newSmtpAddressSubKeyName);
                }
            }
        }

        /// <summary>
        /// Returns the name of the first MailboxStoreNN key whose MailboxStoreId equals storeId in
        /// an ordinal, case-sensitive comparison. Returns null when none matches, when the
        /// top-level key is missing, or when an error was logged. The early return leaves the
        /// matched key open for the finally block to close.
        /// </summary>
        private static string GetMailboxStoreSubKeyName(string storeId)
        {
            RegistryKey mailboxHostingSubKey = null;
            RegistryKey mailboxStoreHostingSubKey = null;
            try
            {
                mailboxHostingSubKey = Registry.CurrentUser.OpenSubKey(
                    AddinConfiguration.REGISTRY_PATH, false);
                if (mailboxHostingSubKey != null)
                {
                    foreach (string subKeyName in mailboxHostingSubKey.GetSubKeyNames())
                    {
                        if (subKeyName.StartsWith(MailboxStoreRegSubKeyNamePrefix, StringComparison.OrdinalIgnoreCase))
                        {
                            mailboxStoreHostingSubKey = mailboxHostingSubKey.OpenSubKey(
                                subKeyName, false);
                            if (mailboxStoreHostingSubKey != null)
                            {
                                string currentStoreID
                                    = mailboxStoreHostingSubKey.GetValue(
                                            "MailboxStoreId", null) as string;
                                if ((currentStoreID != null) &&
                                    (currentStoreID == storeId))
                                {
                                    return subKeyName;
                                }

                                mailboxStoreHostingSubKey.Close();
                                mailboxStoreHostingSubKey = null;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "AddinConfiguration.GetMailboxStoreSubKeyName() failed ; {0} ; {1}",
                    ex.Message,
                    ex.StackTrace);
            }
            finally
            {
                if (mailboxStoreHostingSubKey != null)
                {
                    mailboxStoreHostingSubKey.Close();
                    mailboxStoreHostingSubKey = null;
                }

                if (mailboxHostingSubKey != null)
                {
                    mailboxHostingSubKey.Close();
                    mailboxHostingSubKey = null;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the prefix followed by the lowest free number, padded to two digits. For
        /// example, with "MailboxStore01" and "MailboxStore03" taken, the result is
        /// "MailboxStore02". From 100 onwards the number grows to three digits. The check against
        /// existing names ignores case, as registry key names do.
        /// </summary>
        private static string ConstructNewRegistrySubKeyName(string subKeyNamePrefix,
            ICollection<string> names)
        {
            // Counting starts at 1 and i++ moves on after each candidate, so the first name tried
            // is the prefix followed by "01".
            int i = 1;
            string result;
            do
            {
                result = String.Format(subKeyNamePrefix + "{0:00}", i++);
            }
            while (names.Contains(result, StringComparer.OrdinalIgnoreCase));

            return result;
        }

        /// <summary>
        /// Retrieves the Registry key names which hold matching Smtp address
        /// </summary>
        /// <param name="smtpAddress">Smtp address to search for in all
        /// MailboxStore sections</param>
        /// <returns>Returns TRUE if at least one smtpaddress was found, FALSE otherwise</returns>
        private static bool GetSubKeyNameLists(string smtpAddress,
            out List<string> mailboxStoreSubKeyNameList,
            out List<string> smtpAddressSubKeyNameList)
        {
            // Both lists are created first, so callers can read Count or index them even when
            // false is returned.
            mailboxStoreSubKeyNameList = new List<string>(0);
            smtpAddressSubKeyNameList = new List<string>(0);

            RegistryKey topLevelSubKey = null;
            RegistryKey mailboxStoreSubKey = null;
            RegistryKey smtpAddressSubKey = null;
            try
            {
                topLevelSubKey = Registry.CurrentUser.OpenSubKey(
                    AddinConfiguration.REGISTRY_PATH, true);
                if (topLevelSubKey != null)
                {
                    foreach (string topLevelSubKeyName in topLevelSubKey.GetSubKeyNames())
                    {
                        if (topLevelSubKeyName.StartsWith(MailboxStoreRegSubKeyNamePrefix, StringComparison.OrdinalIgnoreCase))
                        {
                            mailboxStoreSubKey = topLevelSubKey.OpenSubKey(topLevelSubKeyName, false);
                            if (mailboxStoreSubKey != null)
                            {
                                // read store
                                string storeID = mailboxStoreSubKey.GetValue("MailboxStoreId", null) as string;
                                // Stores without an id are skipped entirely, so address keys under
                                // them are never reported.
                                if (!string.IsNullOrEmpty(storeID))
                                {
                                    foreach (string subKeyName in mailboxStoreSubKey.GetSubKeyNames())
                                    {
                                        if (subKeyName.StartsWith(AddinConfiguration.SmtpAddressRegSubKeyNamePrefix, StringComparison.OrdinalIgnoreCase))
                                        {
                                            smtpAddressSubKey = mailboxStoreSubKey.OpenSubKey(subKeyName, false);
                                            if (smtpAddressSubKey != null)
                                            {
                                                string smtpAddressValue = smtpAddressSubKey.GetValue(
                                                    "SmtpAddress", null) as string;
                                                // Addresses are compared ignoring case under the
                                                // invariant culture, so two spellings that differ
                                                // only in letter case match. Every match is
                                                // recorded, giving one pair for each store in which
                                                // the address appears.
                                                if (!string.IsNullOrEmpty(smtpAddressValue)
                                                    && string.Compare(smtpAddress, smtpAddressValue,
                                                        true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                                                {
                                                    mailboxStoreSubKeyNameList.Add(topLevelSubKeyName);
                                                    smtpAddressSubKeyNameList.Add(subKeyName);
                                                }

                                                smtpAddressSubKey.Close();
                                                smtpAddressSubKey = null;
                                            }
                                        }
                                    }
                                }

                                mailboxStoreSubKey.Close();
                                mailboxStoreSubKey = null;
                            }
                        }
                    }

                    // on success...
                    if ((mailboxStoreSubKeyNameList.Count == smtpAddressSubKeyNameList.Count)
                            && (mailboxStoreSubKeyNameList.Count != 0))
                    {
                        // Both lists are added to together, so their counts are always equal and
                        // this succeeds whenever at least one pair was found.
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "AddinConfiguration.GetSubKeyNameLists() failed ; {0} ; {1}",
                    ex.Message,
                    ex.StackTrace);
            }
            finally
            {
                if (smtpAddressSubKey != null)
                {
                    smtpAddressSubKey.Close();
                    smtpAddressSubKey = null;
                }

                if (mailboxStoreSubKey != null)
                {
                    mailboxStoreSubKey.Close();
                    mailboxStoreSubKey = null;
                }

                if (topLevelSubKey != null)
                {
                    topLevelSubKey.Close();
                    topLevelSubKey = null;
                }
            }

            // Reached on every miss and after a caught exception. A non-empty address is logged as
            // an error, so each lookup of an unknown address writes a log entry, including
            // per-address getters called before the tree exists.
            if (!string.IsNullOrEmpty(smtpAddress))
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "AddinConfiguration.GetSubKeyNameLists() " +
                        "did not find any registry entry(s) for SMTP address: " + smtpAddress);
            }

            // on failure...
            return false;
        }

        /// <summary>
        /// Only raises the stored priority. The stored name is parsed ignoring case and replaced
        /// only when the new value's underlying number is greater, so an equal or lower priority
        /// leaves it as it is; a missing value reads as Undefined. Enum.Parse throws on a stored
        /// name that is not a PriorityEnum member, and that exception reaches the caller. The
        /// write's result is not checked.
        /// </summary>
        public static void SetSmtpAddressCommunicationPriority(
            string smtpAddress, PriorityEnum communicationPriority)
        {
            object communicationPriorityString
                    = AddinConfiguration.GetSmtpAddressConfigurationValue(
                smtpAddress,
                CommunicationPriorityRegKeyName,
                Enum.GetName(typeof(PriorityEnum), PriorityEnum.Undefined));
            // The default text is never empty, so empty text here comes only from a stored empty
            // string; in that case nothing is written.
            if ((communicationPriorityString != null) &&
                (communicationPriorityString.ToString() != String.Empty))
            {
                PriorityEnum storedCommunicationPriority
                    = (PriorityEnum)Enum.Parse(
                        typeof(PriorityEnum),
                        communicationPriorityString.ToString(),
                        true);

                if (communicationPriority > storedCommunicationPriority)
                {
                    AddinConfiguration.SetSmtpAddressConfigurationValue<string>(
                        smtpAddress,
                        AddinConfiguration.CommunicationPriorityRegKeyName,
                        Enum.GetName(typeof(PriorityEnum), communicationPriority));
                }
            }
        }

        /// <summary>
        /// Stores or clears the CommunicationSmtpAddress value under each key of the action
        /// address; empty input deletes it. Returns false when the action address has no key.
        /// </summary>
        public static bool SetCommunicationSmtpAddressForActionSmtpAddress(
            string actionSmtpAddress, string communicationSmtpAddress)
        {
            bool result;
            if (string.IsNullOrEmpty(communicationSmtpAddress))
            {
                result = AddinConfiguration.DeleteSmtpAddressConfigurationValue(
                    actionSmtpAddress,
                    AddinConfiguration.CommunicationSmtpAddressRegKeyName);
            }
            else
            {
                result = AddinConfiguration.SetSmtpAddressConfigurationValue<string>(
                    actionSmtpAddress,
                    AddinConfiguration.CommunicationSmtpAddressRegKeyName,
                    communicationSmtpAddress);
            }
            return result;
        }

        /// <summary>
        /// Returns an empty string when no override is set or the address has no key.
        /// </summary>
        internal static string GetOverrideCommunicationSmtpAddressForActionSmtpAddress(
            string actionSmtpAddress)
        {
            return AddinConfiguration.GetSmtpAddressConfigurationValue(
                actionSmtpAddress,
                AddinConfiguration.OverrideCommunicationSmtpAddressRegKeyName,
                string.Empty);
        }

        /// <summary>
        /// True stores 1. False deletes the value instead of writing 0, and
        /// GetForcedSynchronization reads a missing value as false.
        /// </summary>
        public static bool SetForcedSynchronization(string smtpAddress, bool value)
        {
            bool result;
            if (!value)
            {
                result = AddinConfiguration.DeleteSmtpAddressConfigurationValue(
                    smtpAddress, AddinConfiguration.ForcedSynchronizationRegKeyName);
            }
            else
            {
                result = AddinConfiguration.SetSmtpAddressConfigurationValue<int>(
                    smtpAddress, AddinConfiguration.ForcedSynchronizationRegKeyName, 1);
            }
            return result;
        }

        /// <summary>
        /// Dont call this too agressively, only when you have to! Ex: deleting or creating folders
        /// </summary>
        /// <param name="smtpAddress"></param>
        /// <returns></returns>
        public static bool GetForcedSynchronization(string smtpAddress)
        {
            // Only the text "1" counts. Each call enumerates all MailboxStore and SmtpAddress keys
            // through GetSubKeyNameLists.
            return AddinConfiguration.GetSmtpAddressConfigurationValue(
                smtpAddress, AddinConfiguration.ForcedSynchronizationRegKeyName, "0") == "1";
        }
    }
}
