/*
 * Holds a user's language filter settings and converts them to and from the flat key=value text
 * used by the Outlook toolbar. GetConfigurationAsString writes the inherited language IDs, filter
 * mode and supported languages, each on its own line prefixed with MODULE_GUID_STRING.
 * ProcessToolbarCommand reads a dictionary of those keys back into the same inherited properties.
 * The _isNullSettings flag only affects output.
 */
namespace PellaLor.Common.Policy.Filter.Language
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;
    using System.Text;
    using PellaLor.Common.IO.Serialization.JSON;
    using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
    using PellaLor.Common.Policy.Filter.Language.Toolbar.Outlook;
    using PellaLor.Common.Plugin.v1.UserDirectory;

    [Serializable, ComVisible(false)]
    public sealed class LanguageFilterUserSettings : LanguageFilterSettings, IMailFilterUserSettingsOutlookToolbar
    {
        private static readonly Guid MODULE_GUID = FilterCommonConfiguration.LANGUAGEFILTER_MODULE_GUID;

        private const string MODULE_GUID_STRING = "{C3F1998C-982F-40ca-8B31-3EC3289939C4}";

        #region Constructors

        public LanguageFilterUserSettings()
        {
        }

        /// <summary>
        /// Deserialization constructor; all state restoration is left to the base class.
        /// </summary>
        private LanguageFilterUserSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region IMailFilterUserSettings Members

        /// <summary>
        /// Write-only; the only reader of the flag is GetConfigurationAsString, which adds an
        /// ISNULL line when it is true.
        /// </summary>
        public bool IsNullSettings
        {
            set { _isNullSettings = value; }
        }

        #endregion
        private bool _isNullSettings;

        #region IMailFilterUserSettings Members

        public Guid ModuleGuid
        {
            get { return MODULE_GUID; }
        }

        #endregion

        #region IMailFilterUserSettingsOutlookToolbar Members

        public Type OutlookAdministration
        {
            get { return typeof(LanguageFilterOutlookAdministration); }
        }

        /// <summary>
        /// Each value goes on its own CRLF-terminated line, e.g. LanguageIDs {7, 9} yields
        /// "…::LCIDS=7,9," with a trailing comma that the parser's RemoveEmptyEntries skips.
        /// </summary>
        public string GetConfigurationAsString()
        {
            StringBuilder sb = new StringBuilder(128);

            sb.AppendFormat("{0}::LCIDS={1}\r\n", MODULE_GUID_STRING, ConvertArrayToString(this.LanguageIDs));
            sb.AppendFormat("{0}::MODE={1}\r\n", MODULE_GUID_STRING, this.FilterState);
            sb.AppendFormat("{0}::SUPPORTEDLANGUAGES={1}\r\n", MODULE_GUID_STRING, ConvertArrayToString(this.SupportedLanguages));

            // ISNULL is written only when the flag is set, so a reader that sees no ISNULL key
            // treats the settings as present.
            if (this._isNullSettings)
            {
                // note it is quite important to serialize ISNULL, because of validator check for
                // the foreign keys. Otherwise we will loose sync with the server.
                sb.AppendFormat("{0}::ISNULL=1\r\n", MODULE_GUID_STRING);
            }

            return sb.ToString();
        }

        /// <summary>
        /// An ISNULL value of "1" reports no update and returns before any other key is read.
        /// Otherwise settingsUpdated is true even if no key was found, and absent keys leave their
        /// properties unchanged.
        /// </summary>
        public void ProcessToolbarCommand(ToolbarCommandDirectionEnum direction, IPluginUser user, Dictionary<string, string> keyValueSettings, out bool settingsUpdated)
        {
            settingsUpdated = true;

            string value;

            if (keyValueSettings.TryGetValue("ISNULL", out value))
            {
                if (value == "1")
                {
                    settingsUpdated = false;
                    return;
                }
            }

            if (keyValueSettings.TryGetValue("LCIDS", out value))
            {
                List<uint> lcids = new List<uint>();

                // Entries that do not parse as uint are dropped, so "7,x,-1,3" becomes [3, 7]
                // after sorting.
                foreach (string rawAddress in value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    uint identifier;

                    if (uint.TryParse(rawAddress, out identifier))
                    {
                        lcids.Add(identifier);
                    }
                }

                lcids.Sort();

                this.LanguageIDs = lcids.ToArray();
            }

            byte mode;

            // Only modes 0 and 1 are applied; 2 or a non-numeric value leaves FilterState as it
            // was.
            if (keyValueSettings.TryGetValue("MODE", out value) && byte.TryParse(value, out mode))
            {
                switch (mode)
                {
                    case 0:
                    case 1:
                        this.FilterState = mode;
                        break;
                }
            }

            if (keyValueSettings.TryGetValue("SUPPORTEDLANGUAGES", out value))
            {
                List<int> supported = new List<int>();

                // Parsed as int, so unlike LCIDS a negative entry such as "-1" is kept.
                foreach (string support in value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int temp;
                    if (int.TryParse(support, out temp))
                    {
                        supported.Add(temp);
                    }
                }

                supported.Sort();
                this.SupportedLanguages = supported.ToArray();
            }
        }

        #endregion

        /// <summary>
        /// Appends each element's text followed by a comma, so an empty array gives an empty
        /// string.
        /// </summary>
        private static string ConvertArrayToString<T>(T[] array)
        {
            StringBuilder builder = new StringBuilder(128);
            for (int i = 0, count = array.Length; i < count; i++)
            {
                builder.Append(array[i]);
                builder.Append(',');
            }

            return builder.ToString();
        }

        /// <summary>
        /// Ignores both arguments and returns false.
        /// </summary>
        public bool FireToolbarEvents(ToolbarCommandTypeEnum actionType, object data)
        {
            return false;
        }
    }
}
