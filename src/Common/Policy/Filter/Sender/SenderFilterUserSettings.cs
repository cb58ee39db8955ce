/*
 * Keeps one user's sender allow and block lists, for email addresses and for domains, plus a flag
 * for whether unblocking an email also allows it, and moves these values through several formats.
 * The formats are a versioned binary writer and reader, named JSON attributes, a "guid::key=value"
 * text block, and a key/value dictionary coming back from a toolbar. The four public list setters
 * sort the array and record whether any entry has '*' or '?'. ProcessToolbarCommand parses the
 * dictionary back into the lists. FireToolbarEvents moves entries from one list to its opposite.
 * Each reports whether anything actually changed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;

using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using Newtonsoft.Json;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.Filter.Sender.Toolbar.Outlook;

namespace PellaLor.Common.Policy.Filter.Sender
{
    [Serializable]
    [ComVisible( false )]
    public sealed class SenderFilterUserSettings : PellaLor.Common.Data.Settings,
        ICloneable<IMailFilterUserSettings>,
        IFastSerializableObject,
        IJSONReadableObjectWithSurrogate,
        IJSONSerializableObject,
        IJSONWritableObjectWithSurrogate,
        IMailFilterUserSettings,
        IMailFilterUserSettingsOutlookToolbar
    {
        private static readonly System.Guid MODULE_GUID = FilterCommonConfiguration.SENDERFILTER_MODULE_GUID;
        /// <summary>
        /// Shared zero-length array that every list starts with and that the readers fall back to
        /// when a value is absent; sorting it in the setters does nothing because it has no
        /// elements.
        /// </summary>
        private static readonly string[] EMPTY_LIST = new string[ 0 ];

        /// <summary>
        /// Attribute names used only by JsonSerialize and JsonDeserialize; changing one means older
        /// JSON no longer maps onto the field.
        /// </summary>
        private const string AttributeNameUserListEmails = "WhitelistEmails";
        private const string AttributeNameUserListDomains = "WhitelistDomains";
        private const string AttributeNameUserBlacklistEmails = "BlacklistEmails";
        private const string AttributeNameUserBlacklistDomains = "BlacklistDomains";
        private const string AttributeNameUnblockAddsToWhitelist = "WhitelistEmailsOnUnblock";

        /// <summary>
        /// Short keys written by GetConfigurationAsString and looked up by ProcessToolbarCommand,
        /// so both directions must keep using the same codes.
        /// </summary>
        private const string ATTRIBUTE_USERWHITELIST_EMAILS = "UWLE";
        private const string ATTRIBUTE_USERWHITELIST_DOMAINS = "UWLD";
        private const string ATTRIBUTE_USERBLACKLIST_EMAILS = "UBLE";
        private const string ATTRIBUTE_USERBLACKLIST_DOMAINS = "UBLD";
        private const string ATTRIBUTE_WHITE_ON_UNBLOCK = "UWLEOUNBLK";
        private const string ATTRIBUTE_ISNULLSETTINGS = "ISNULL";

        /// <summary>
        /// Each flag is set only by PrepareEntry, which each of the four list setters calls on its
        /// own list.
        /// </summary>
        private bool _userWhiteListEmails_HasWildcard = false;
        private string[] _userWhiteListEmails = EMPTY_LIST;
        private bool _userWhiteListDomains_HasWildcard = false;
        private string[] _userWhiteListDomains = EMPTY_LIST;
        private bool _userBlackListEmails_HasWildcard = false;
        private string[] _userBlackListEmails = EMPTY_LIST;
        private bool _userBlackListDomains_HasWildcard = false;
        private string[] _userBlackListDomains = EMPTY_LIST;
        /// <summary>
        /// Written only through the IsNullSettings setter and read only by
        /// GetConfigurationAsString, which then adds an ISNULL=1 line.
        /// </summary>
        private bool _isNullSettings = false;
        /// <summary>
        /// Defaults to true, and this default also stands when version 1 binary data or JSON
        /// without this attribute is read.
        /// </summary>
        private bool _whitelistEmailAddressOnUnblock = true;

        #region Construction / Destruction / Initialization

        public SenderFilterUserSettings()
        {
        }

        #endregion Construction / Destruction / Initialization

        #region Methods
        #region ISerializable

        // Serialization constructor.
        private SenderFilterUserSettings( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
        }

        #endregion ISerializable

        #region IFastSerializableObject

        /// <summary>
        /// Writes the four lists and then the flag in a fixed order; case 2 of
        /// DeserializeObjectDataCallback reads them back in exactly this order, and Version reports
        /// 2, so all three must change together.
        /// </summary>
        public override void SerializeObjectDataCallback( SerializationWriter writer )
        {
            writer.Write( _userWhiteListEmails );
            writer.Write( _userWhiteListDomains );
            writer.Write( _userBlackListEmails );
            writer.Write( _userBlackListDomains );
            writer.Write( _whitelistEmailAddressOnUnblock );
        }

        /// <summary>
        /// Version 1 data holds only the four lists, so the unblock flag keeps its current value,
        /// which is true on a new object. Any other version leaves every field untouched. Values
        /// are assigned to the fields directly, not through the list setters, so PrepareEntry does
        /// not run here.
        /// </summary>
        public override void DeserializeObjectDataCallback( SerializationReaderProxy reader, uint version )
        {
            switch( version )
            {
            case 2:
                {
                    _userWhiteListEmails = reader.ReadStringArray( EMPTY_LIST );
                    _userWhiteListDomains = reader.ReadStringArray( EMPTY_LIST );
                    _userBlackListEmails = reader.ReadStringArray( EMPTY_LIST );
                    _userBlackListDomains = reader.ReadStringArray( EMPTY_LIST );
                    _whitelistEmailAddressOnUnblock = reader.ReadBoolean( true );
                }
                break;
            case 1:
                {
                    _userWhiteListEmails = reader.ReadStringArray( EMPTY_LIST );
                    _userWhiteListDomains = reader.ReadStringArray( EMPTY_LIST );
                    _userBlackListEmails = reader.ReadStringArray( EMPTY_LIST );
                    _userBlackListDomains = reader.ReadStringArray( EMPTY_LIST );
                }
                break;
            default:
                // ignore all other values
                break;
            }

        }

        #endregion IFastSerializableObject
        #region IJSONWritable, IJSONReadable

        /// <summary>
        /// Emits the five values under their long attribute names; the unblock flag is written as a
        /// boolean, not as the "1"/"0" text used by the toolbar format.
        /// </summary>
        public void JsonSerialize( JsonWriter writer )
        {
            writer.Serialize( new[]
                {
                    writer.CreateAttributeSerializer( AttributeNameUserListEmails, _userWhiteListEmails, true ),
                    writer.CreateAttributeSerializer( AttributeNameUserListDomains, _userWhiteListDomains, true ),
                    writer.CreateAttributeSerializer( AttributeNameUserBlacklistEmails, _userBlackListEmails, true ),
                    writer.CreateAttributeSerializer( AttributeNameUserBlacklistDomains, _userBlackListDomains, true ),
                    writer.CreateAttributeSerializer( AttributeNameUnblockAddsToWhitelist, _whitelistEmailAddressOnUnblock, true ),
                }
                );
        }

        /// <summary>
        /// Each lambda assigns the field directly, with EMPTY_LIST or true as the value used when
        /// the attribute is missing.
        /// </summary>
        public void JsonDeserialize( JsonReader reader )
        {
            reader.Deserialize( new[]
                {
                    reader.CreateAttributeDeserializer<String>( AttributeNameUserListEmails, value => _userWhiteListEmails = value, EMPTY_LIST, true ),
                    reader.CreateAttributeDeserializer<String>( AttributeNameUserListDomains, value => _userWhiteListDomains = value, EMPTY_LIST, true ),
                    reader.CreateAttributeDeserializer<String>( AttributeNameUserBlacklistEmails, value => _userBlackListEmails = value, EMPTY_LIST, true ),
                    reader.CreateAttributeDeserializer<String>( AttributeNameUserBlacklistDomains, value => _userBlackListDomains = value, EMPTY_LIST, true ),
                    reader.CreateAttributeDeserializer( AttributeNameUnblockAddsToWhitelist, value => _whitelistEmailAddressOnUnblock = value, true, true ),
                }
            );
        }

        #endregion IJSONWritable, IJSONReadable
        #region IMailFilterUserSettings, IMailFilterUserSettingsOutlookToolbar
        /// <summary>
        /// Write-only; its only effect is whether GetConfigurationAsString emits the ISNULL line.
        /// </summary>
        public bool IsNullSettings
        {
            set
            {
                _isNullSettings = value;
            }
        }

        public bool WhitelistEmailAddressOnUnblock
        {
            get { return _whitelistEmailAddressOnUnblock; }
            set { _whitelistEmailAddressOnUnblock = value; }
        }

        /// <summary>
        /// The setter stores the caller's array and PrepareEntry sorts it in place, so the caller
        /// sees its own array reordered; a null value makes Array.Sort throw.
        /// </summary>
        public string[] UserWhiteListEmails
        {
            get { return _userWhiteListEmails; }
            set {
                _userWhiteListEmails = value;
                PrepareEntry( ref _userWhiteListEmails, ref _userWhiteListEmails_HasWildcard );
            }
        }

        public string[] UserWhiteListDomains
        {
            get { return _userWhiteListDomains; }
            set {
                _userWhiteListDomains = value;
                PrepareEntry( ref _userWhiteListDomains, ref _userWhiteListDomains_HasWildcard );
            }
        }

        public string[] UserBlackListEmails
        {
            get { return _userBlackListEmails; }
            set {
                _userBlackListEmails = value;
                PrepareEntry( ref _userBlackListEmails, ref _userBlackListEmails_HasWildcard );
            }
        }

        public string[] UserBlackListDomains
        {
            get { return _userBlackListDomains; }
            set {
                _userBlackListDomains = value;
                PrepareEntry( ref _userBlackListDomains, ref _userBlackListDomains_HasWildcard );
            }
        }

        private static void PrepareEntry( ref string[] entries, ref bool hasWildCard )
        {
            hasWildCard = false;
            Array.Sort( entries );
            char[] characters = new char[] { '*', '?' };
            for( int i = 0, length = entries.Length; i != length; ++i )
            {
                if( entries[ i ].IndexOfAny( characters ) != -1 )
                {
                    hasWildCard = true;
                    break;
                }
            }
        }
        public string GetConfigurationAsString()
        {
            StringBuilder sb = new StringBuilder( 128 );

            foreach( string moduleGuid in new[] { "{4881EB23-2C55-44f8-AE1D-40BFE93693E1}" } )
            {
                sb.AppendFormat( "{0}::{1}={2}\r\n", moduleGuid, ATTRIBUTE_USERWHITELIST_EMAILS, ConvertArrayToString( UserWhiteListEmails ) );
                sb.AppendFormat( "{0}::{1}={2}\r\n", moduleGuid, ATTRIBUTE_USERWHITELIST_DOMAINS, ConvertArrayToString( UserWhiteListDomains ) );

                sb.AppendFormat( "{0}::{1}={2}\r\n", moduleGuid, ATTRIBUTE_USERBLACKLIST_EMAILS, ConvertArrayToString( UserBlackListEmails ) );
                sb.AppendFormat( "{0}::{1}={2}\r\n", moduleGuid, ATTRIBUTE_USERBLACKLIST_DOMAINS, ConvertArrayToString( UserBlackListDomains ) );

                // Written as "1" or "0" because ProcessToolbarCommand treats only the exact text
                // "1" as true.
                sb.AppendFormat( "{0}::{1}={2}\r\n", moduleGuid, ATTRIBUTE_WHITE_ON_UNBLOCK, _whitelistEmailAddressOnUnblock ? "1" : "0" );

                // The ISNULL line appears only when the flag is set; ProcessToolbarCommand stops
                // at once when it receives ISNULL=1.
                if( _isNullSettings )
                {
                    sb.AppendFormat( "{0}::{1}={2}\r\n", moduleGuid, ATTRIBUTE_ISNULLSETTINGS, "1" );
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Appends a comma after every entry, including the last: {"a","b"} gives "a,b,", and an
        /// empty array gives "". When parsed back, Split(',') yields a trailing "" that stays only
        /// if the validator accepts it.
        /// </summary>
        private static String ConvertArrayToString( string[] array )
        {
            StringBuilder builder = new StringBuilder( 128 );
            for( int i = 0, length = array.Length; i != length; ++i )
            {
                builder.Append( array[ i ] );
                builder.Append( ',' );
            }
            return builder.ToString();
        }
        #endregion IMailFilterUserSettings, IMailFilterUserSettingsOutlookToolbar
        #region ISettings
        public System.Guid ModuleGuid
        {
            get { return MODULE_GUID; }
        }

        /// <summary>
        /// Returns the administration type as a Type and does not create an instance.
        /// </summary>
        public System.Type OutlookAdministration
        {
            get { return typeof( SenderFilterOutlookAdministration ); }
        }

        /// <summary>
        /// Signature shared by the email and domain lambdas, so the four parsing blocks differ only
        /// in key, validator and target list.
        /// </summary>
        [ComVisible( false )]
        private delegate bool ValidateEntry( string entry );
        
        /// <summary>
        /// settingsUpdated starts false and turns true only when a list or the flag ends up
        /// different. Each key is handled on its own, and a missing key leaves that value as it is.
        /// </summary>
        public void ProcessToolbarCommand( ToolbarCommandDirectionEnum direction, IPluginUser user, Dictionary<string, string> keyValueSettings, out bool settingsUpdated )
        {
            settingsUpdated = false;

            string value;
            // When the sender marks its settings as null, nothing is applied and nothing is
            // reported as changed.
            if( keyValueSettings.TryGetValue( ATTRIBUTE_ISNULLSETTINGS, out value ) && value == "1" )
            {
                settingsUpdated = false;
                return;
            }

            ValidateEntry emailValidator = v => MailStrategy.ValidateEmail( v );
            ValidateEntry domainValidator = v => MailStrategy.ValidateDomain( v );

            // A key that is present but empty still splits into {""}. If the validator rejects "",
            // the result is an empty array, which clears a non-empty list.
            if( keyValueSettings.TryGetValue( ATTRIBUTE_USERWHITELIST_EMAILS, out value ) )
            {
                List<string> receivedSettings = new List<string>( value.Split( ',' ) );
                // Walks backwards so that RemoveAt never shifts an element that has not been
                // checked yet.
                for( int i = receivedSettings.Count - 1; i != -1; --i )
                {
                    if( emailValidator( receivedSettings[ i ] ) == false )
                    {
                        receivedSettings.RemoveAt( i );
                    }
                }
                string[] resultSettings = receivedSettings.ToArray();

                Array.Sort( resultSettings );

                if( Functions.ArrayCompare( UserWhiteListEmails, resultSettings ) == false )
                {
                    // Assigning through the property runs PrepareEntry, which re-sorts the array
                    // and refreshes the wildcard flag.
                    UserWhiteListEmails = resultSettings;
                    settingsUpdated = true;
                }
            }

            if( keyValueSettings.TryGetValue( ATTRIBUTE_USERWHITELIST_DOMAINS, out value ) )
            {
                List<string> receivedSettings = new List<string>( value.Split( ',' ) );
                for( int i = receivedSettings.Count - 1; i != -1; --i )
                {
                    if( domainValidator( receivedSettings[ i ] ) == false )
                    {
                        receivedSettings.RemoveAt( i );
                    }
                }
                string[] resultSettings = receivedSettings.ToArray();

                Array.Sort( resultSettings );

                if( Functions.ArrayCompare( UserWhiteListDomains, resultSettings ) == false )
                {
                    UserWhiteListDomains = resultSettings;
                    settingsUpdated = true;
                }
            }

            if( keyValueSettings.TryGetValue( ATTRIBUTE_USERBLACKLIST_EMAILS, out value ) )
            {
                List<string> receivedSettings = new List<string>( value.Split( ',' ) );
                for( int i = receivedSettings.Count - 1; i != -1; --i )
                {
                    if( emailValidator( receivedSettings[ i ] ) == false )
                    {
                        receivedSettings.RemoveAt( i );
                    }
                }
                string[] resultSettings = receivedSettings.ToArray();

                Array.Sort( resultSettings );

                if( Functions.ArrayCompare( _userBlackListEmails, resultSettings ) == false )
                {
                    _userBlackListEmails = resultSettings;
                    settingsUpdated = true;
                }
            }

            if( keyValueSettings.TryGetValue( ATTRIBUTE_USERBLACKLIST_DOMAINS, out value ) )
            {
                List<string> receivedSettings = new List<string>( value.Split( ',' ) );
                for( int i = receivedSettings.Count - 1; i != -1; --i )
                {
                    if( domainValidator( receivedSettings[ i ] ) == false )
                    {
                        receivedSettings.RemoveAt( i );
                    }
                }
                string[] resultSettings = receivedSettings.ToArray();

                Array.Sort( resultSettings );

                if( Functions.ArrayCompare( UserBlackListDomains, resultSettings ) == false )
                {
                    UserBlackListDomains = resultSettings;
                    settingsUpdated = true;
                }
            }

            // Any value other than exactly "1", including "true", sets the flag to false; an
            // update is reported only when the flag actually flips.
            if( keyValueSettings.TryGetValue( ATTRIBUTE_WHITE_ON_UNBLOCK, out value ) )
            {
                bool old = _whitelistEmailAddressOnUnblock;
                _whitelistEmailAddressOnUnblock = ( value == "1" );
                if( old != _whitelistEmailAddressOnUnblock )
                {
                    settingsUpdated = true;
                }
            }
        }

        /// <summary>
        /// Matches the newest case in DeserializeObjectDataCallback and the five values written by
        /// SerializeObjectDataCallback.
        /// </summary>
        public override uint Version
        {
            get { return 2; }
        }
        #endregion ISettings

        /// <summary>
        /// Acts only when data is a non-empty string array; anything else, and any action type
        /// without a case here, returns false. Each allow or block action first removes the given
        /// entries from the opposite list and then adds them to the target list. It returns true if
        /// either step changed something.
        /// </summary>
        public bool FireToolbarEvents( ToolbarCommandTypeEnum actionType, object data )
        {
            if( data != null && data is string[] )
            {
                string[] collection = data as string[];
                if( collection.Length != 0 )
                {
                    switch( actionType )
                    {
                        case ToolbarCommandTypeEnum.WhitelistDomain:
                            {
                                bool somethingChanged = false;

                                // Example: block domains {"a.com","b.com"}, allow domains
                                // {"c.com"}, and data {"b.com"}. Block becomes {"a.com"}, allow
                                // becomes {"b.com","c.com"} after the setter sorts it, and the
                                // method returns true.
                                string[] resultArray = RemoveEntriesThatExistInList( _userBlackListDomains, collection );
                                // The removal helper only drops entries, so a shorter result is
                                // enough to tell that something was removed.
                                if( resultArray.Length != _userBlackListDomains.Length )
                                {
                                    UserBlackListDomains = resultArray;
                                    somethingChanged = true;
                                }

                                // A null result means every entry was already present, so the
                                // target list is left as it is.
                                resultArray = AddEntriesToList( collection, _userWhiteListDomains );
                                if( resultArray != null )
                                {
                                    somethingChanged = true;
                                    UserWhiteListDomains = resultArray;
                                }

                                return somethingChanged;
                            }

                        case ToolbarCommandTypeEnum.WhitelistEmailAddress:
                            {
                                bool somethingChanged = false;

                                string[] resultArray = RemoveEntriesThatExistInList( _userBlackListEmails, collection );
                                if( resultArray.Length != _userBlackListEmails.Length )
                                {
                                    UserBlackListEmails = resultArray;
                                    somethingChanged = true;
                                }

                                resultArray = AddEntriesToList( collection, _userWhiteListEmails );
                                if( resultArray != null )
                                {
                                    somethingChanged = true;
                                    UserWhiteListEmails = resultArray;
                                }

                                return somethingChanged;
                            }

                        case ToolbarCommandTypeEnum.BlacklistDomain:
                            {
                                bool somethingChanged = false;

                                string[] resultArray = RemoveEntriesThatExistInList( _userWhiteListDomains, collection );
                                if( resultArray.Length != _userWhiteListDomains.Length )
                                {
                                    UserWhiteListDomains = resultArray;
                                    somethingChanged = true;
                                }

                                resultArray = AddEntriesToList( collection, _userBlackListDomains );
                                if( resultArray != null )
                                {
                                    UserBlackListDomains = resultArray;
                                    somethingChanged = true;
                                }
                                return somethingChanged;
                            }

                        case ToolbarCommandTypeEnum.BlacklistEmailAddress:
                            {
                                bool somethingChanged = false;
                                string[] resultArray = RemoveEntriesThatExistInList( _userWhiteListEmails, collection );
                                if( resultArray.Length != _userWhiteListEmails.Length )
                                {
                                    UserWhiteListEmails = resultArray;
                                    somethingChanged = true;
                                }

                                resultArray = AddEntriesToList( collection, _userBlackListEmails );
                                if( resultArray != null )
                                {
                                    UserBlackListEmails = resultArray;
                                    somethingChanged = true;
                                }
                                return somethingChanged;
                            }

                        // Behaves like WhitelistEmailAddress only while the unblock flag is true.
                        // Otherwise it breaks out and falls through to return false, leaving both
                        // lists unchanged.
                        case ToolbarCommandTypeEnum.UnblockEmail:
                            {
                                if( _whitelistEmailAddressOnUnblock )
                                {
                                    bool somethingChanged = false;
                                    string[] resultArray = RemoveEntriesThatExistInList( _userBlackListEmails, collection );
                                    if( resultArray.Length != _userBlackListEmails.Length )
                                    {
                                        UserBlackListEmails = resultArray;
                                        somethingChanged = true;
                                    }

                                    resultArray = AddEntriesToList( collection, _userWhiteListEmails );
                                    if( resultArray != null )
                                    {
                                        somethingChanged = true;
                                        UserWhiteListEmails = resultArray;
                                    }
                                    return somethingChanged;
                                }
                                break;
                            }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the entries of the first argument that do not appear in the second, in their
        /// original order. Matching uses Array.IndexOf, which for strings is an exact,
        /// case-sensitive comparison.
        /// </summary>
        private static string[] RemoveEntriesThatExistInList( string[] entries, string[] existingList )
        {
            List<string> arrayList = new List<string>( entries.Length );

            foreach( string entry in entries )
            {
                if( Array.IndexOf( existingList, entry ) == -1 )
                {
                    arrayList.Add( entry );
                }
            }

            return arrayList.ToArray();
        }

        /// <summary>
        /// Copies existingList and appends each entry not yet in the growing copy, so duplicates
        /// within entries are added once. Example: existing {"a"} with entries {"b","b","a"} gives
        /// {"a","b"}. The result is unsorted, and the list setters sort it.
        /// </summary>
        private static string[] AddEntriesToList( string[] entries, string[] existingList )
        {
            List<string> arrayList = new List<string>( existingList );
            foreach( string entry in entries )
            {
                if( !arrayList.Contains( entry ) )
                {
                    arrayList.Add( entry );
                }
            }

            // Returning null instead of an unchanged copy lets callers detect "nothing added"
            // without comparing contents.
            if( arrayList.Count == existingList.Length ) //nothing was added
            {
                return null;
            }

            return arrayList.ToArray();
        }
        #endregion Methods
    }
}
