/*
 * Holds the toolbar settings and statistics that a server reply carries; instances are built only
 * through Parse. Parse takes the key/value pairs that ParsedToolbarCommand returns for one fixed
 * filter GUID. It copies each recognised key onto a new instance whose fields start at the
 * defaults declared below. Nothing is copied unless toolbarsettingsversion equals 1; any other
 * version returns the defaults. Most numeric keys use TryParse and are skipped when malformed, but
 * the version, image and update type use converting calls that throw, so bad input there makes
 * Parse fail.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Enterprise.Data;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4 {
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class ToolbarServiceSystemSettings {
        #region Attribute(s)
        /// <summary>
        /// Decoded image bytes; stays null unless Parse decodes a non-empty toolbarimg value.
        /// </summary>
        private byte[] _toolbarImage;
        private long _serverVersionLSN;
        private string _toolbarImgUrl = String.Empty;
        private string _toolbarMessage = String.Empty;
        private string _toolbarUrl = String.Empty;

        /// <summary>
        /// These change-allowed flags, and the one for the owner type, default to true. They become
        /// false when their key holds anything other than "1".
        /// </summary>
        private Boolean _clientInitiatedUpdateAllowed = true;
        private Boolean _clientSynchronizationTypeChangeAllowed = true;

        /// <summary>
        /// Defaults used when the matching key is absent; for the sync type they are also kept when
        /// the value is not a number.
        /// </summary>
        private ToolbarClientUpdateTypeEnum _clientUpdateType = ToolbarClientUpdateTypeEnum.AskFirst;
        private ToolbarClientSynchronizationTypeEnum _clientSynchronizationType = ToolbarClientSynchronizationTypeEnum.Every_2_Hours;

        /// <summary>
        /// Created with each instance and never replaced; Parse writes into it through
        /// StatisticsContainer.
        /// </summary>
        private ToolbarUserStatisticsContainer _statisticsContainer = new ToolbarUserStatisticsContainer();
        private ToolbarClientPrimaryOwnerOfSettingsEnum _primaryOwnerOfSettings = ToolbarClientPrimaryOwnerOfSettingsEnum.Server;
        private Boolean _clientPrimaryOwnerOfSettingsChangeAllowed = true;
        private String _toolbarWebProxyUrl = String.Empty;
        #endregion
        #region Constructor(s)
        /// <summary>
        /// Private, so instances can only come from Parse.
        /// </summary>
        private ToolbarServiceSystemSettings() {

        }
        #endregion

        public Int64 ServerVersionLSN {
            get { return this._serverVersionLSN; }
            set { this._serverVersionLSN = value; }
        }
        public ToolbarClientPrimaryOwnerOfSettingsEnum ClientPrimaryOwnerOfSettings {
            get { return this._primaryOwnerOfSettings; }
            set { this._primaryOwnerOfSettings = value; }
        }
        public Boolean ClientPrimaryOwnerOfSettingsChangeAllowed {
            get { return this._clientPrimaryOwnerOfSettingsChangeAllowed; }
            set { this._clientPrimaryOwnerOfSettingsChangeAllowed = value; }
        }
        public String ToolbarWebProxyUrl {
            get { return this._toolbarWebProxyUrl; }
            set { this._toolbarWebProxyUrl = value; }
        }
        public Byte[] ToolbarImage {
            get { return this._toolbarImage; }
            set { this._toolbarImage = value; }
        }
        public String ToolbarImageUrl {
            get { return this._toolbarImgUrl; }
            set { this._toolbarImgUrl = value; }
        }
        public String ToolbarMessage {
            set { this._toolbarMessage = value; }
        }
        public String ToolbarUrl {
            set { this._toolbarUrl = value; }
        }
        public ToolbarUserStatisticsContainer StatisticsContainer {
            get { return this._statisticsContainer; }
        }
        public Boolean ClientInitiatedUpdateAllowed {
            get { return this._clientInitiatedUpdateAllowed; }
            set { this._clientInitiatedUpdateAllowed = value; }
        }
        public ToolbarClientUpdateTypeEnum ClientUpdateType {
            get { return this._clientUpdateType; }
            set { this._clientUpdateType = value; }
        }
        public Boolean ClientSynchronizationTypeChangeAllowed {
            get { return this._clientSynchronizationTypeChangeAllowed; }
            set { this._clientSynchronizationTypeChangeAllowed = value; }
        }
        public ToolbarClientSynchronizationTypeEnum ClientSynchronizationType {
            get { return this._clientSynchronizationType; }
            set { this._clientSynchronizationType = value; }
        }

        #region Static method(s)
        /// <summary>
        /// Each recognised key is read on its own, so keys may arrive in any order and unknown keys
        /// are ignored.
        /// </summary>
        public static ToolbarServiceSystemSettings Parse(ParsedToolbarCommand parsedData) {
            ToolbarServiceSystemSettings result = new ToolbarServiceSystemSettings();
            String value;
            Dictionary<String, String> data = parsedData.GetFilterSettings(new Guid("e000835d-eefb-41e2-afea-d77c7795c78d"));

            if (data.TryGetValue("toolbarsettingsversion", out value)) {
                // Convert.ToUInt32 returns 0 for a null value. It throws FormatException or
                // OverflowException for text that is not a valid unsigned number, such as "-1".
                UInt32 settingVersionId = Convert.ToUInt32(value);
                if (settingVersionId == 1) {
                    if (data.TryGetValue("toolbarimg", out value)) {
                        // An empty or null value leaves the image null; text that is not valid
                        // Base64 throws FormatException out of Parse.
                        result.ToolbarImage = (String.IsNullOrEmpty(value) == false) ? Convert.FromBase64String(value) : null;
                    }
                    if (data.TryGetValue("toolbarimgurl", out value)) {
                        result.ToolbarImageUrl = value;
                    }
                    if (data.TryGetValue("toolbarmsg", out value)) {
                        result.ToolbarMessage = value;
                    }
                    if (data.TryGetValue("toolbarurl", out value)) {
                        result.ToolbarUrl = value;
                    }
                    if (data.TryGetValue("toolbarclientinitupdateallowed", out value)) {
                        // Only the exact text "1" means true; values such as "true" or "01" give
                        // false.
                        result.ClientInitiatedUpdateAllowed = (value == "1");
                    }
                    if (data.TryGetValue("toolbarclientupdatetype", out value)) {
                        // Unlike the keys after it, a non-numeric value throws here. Any integer
                        // is cast to the enum without a check, so values with no named member are
                        // kept as they are.
                        result.ClientUpdateType = (ToolbarClientUpdateTypeEnum)Convert.ToInt32(value);
                    }
                    if (data.TryGetValue("toolbarclientsynctypechangeallowed", out value)) {
                        result.ClientSynchronizationTypeChangeAllowed = (value == "1");
                    }
                    int intValue;
                    // TryParse leaves the default in place when the text is not an int; intValue
                    // is reused later for the owner type.
                    if (data.TryGetValue("toolbarclientsynctype", out value) && int.TryParse(value, out intValue)) {
                        result.ClientSynchronizationType = (ToolbarClientSynchronizationTypeEnum)intValue;
                    }
                    UInt64 uintValue;
                    if (data.TryGetValue("toolbarprocessed", out value) && UInt64.TryParse(value, out uintValue)) {
                        // Each statistic is set only when its text parses as an unsigned 64-bit
                        // number. A negative or empty value leaves the container's current value
                        // in place.
                        result.StatisticsContainer.GlobalProcessed = uintValue;
                    }
                    if (data.TryGetValue("toolbarblocked", out value) && UInt64.TryParse(value, out uintValue)) {
                        result.StatisticsContainer.GlobalBlocked = uintValue;
                    }
                    if (data.TryGetValue("toolbarignored", out value) && UInt64.TryParse(value, out uintValue)) {
                        result.StatisticsContainer.GlobalIgnored = uintValue;
                    }
                    if (data.TryGetValue("toolbaruserblocked", out value) && UInt64.TryParse(value, out uintValue)) {
                        result.StatisticsContainer.UserBlocked = uintValue;
                    }
                    if (data.TryGetValue("toolbaruserignored", out value) && UInt64.TryParse(value, out uintValue)) {
                        result.StatisticsContainer.UserIgnored = uintValue;
                    }
                    if (data.TryGetValue("toolbaruserprocessed", out value) && UInt64.TryParse(value, out uintValue)) {
                        result.StatisticsContainer.UserProcessed = uintValue;
                    }
                    if (data.TryGetValue("toolbarcommunityprocessed", out value) && UInt64.TryParse(value, out uintValue)) {
                        result.StatisticsContainer.CommunityProcessed = uintValue;
                    }
                    if (data.TryGetValue("toolbarcommunityblocked", out value) && UInt64.TryParse(value, out uintValue)) {
                        result.StatisticsContainer.CommunityBlocked = uintValue;
                    }
                    float floatValue;
                    // Parsed with the current culture's number format, so the expected decimal
                    // separator depends on that culture.
                    if (data.TryGetValue("toolbarcommunityprocessedfactor", out value) && float.TryParse(value, out floatValue)) {
                        result.StatisticsContainer.CommunityProcessedFactor = floatValue;
                    }
                    if (data.TryGetValue("toolbarcommunityblockedfactor", out value) && float.TryParse(value, out floatValue)) {
                        result.StatisticsContainer.CommunityBlockedFactor = floatValue;
                    }
                    Int64 longValue;
                    if (data.TryGetValue("toolbarcommunitytimestamp", out value) && Int64.TryParse(value, out longValue)) {
                        try {
                            // The number is read as a Windows file time in 100-nanosecond ticks.
                            // FromFileTimeUtc throws for negative or out-of-range values, and the
                            // empty catch then leaves the timestamp unchanged.
                            result.StatisticsContainer.CommunityBaseValueTimestamp = DateTime.FromFileTimeUtc(longValue);
                        } catch {
                            // Do nothing
                        }
                    }
                    if (data.TryGetValue("toolbarwebproxyurl", out value)) {
                        result.ToolbarWebProxyUrl = value;
                    }
                    if (data.TryGetValue("toolbarclientsettingsownertype", out value) && int.TryParse(value, out intValue)) {
                        // Cast to the enum without a check, like the other enum keys.
                        result.ClientPrimaryOwnerOfSettings = (ToolbarClientPrimaryOwnerOfSettingsEnum)intValue;
                    }
                    if (data.TryGetValue("toolbarclientsettingsownertypechangeallowed", out value)) {
                        result.ClientPrimaryOwnerOfSettingsChangeAllowed = (value == "1");
                    }
                    // longValue is reused from the timestamp step; a malformed value leaves
                    // ServerVersionLSN at 0.
                    if (data.TryGetValue("toolbarserverversion", out value) && Int64.TryParse(value, out longValue)) {
                        result.ServerVersionLSN = longValue;
                    }
                }
            }
            return result;
        }
        #endregion
    }
}
