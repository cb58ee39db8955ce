/*
 * Holds the identifiers of one mail item as read-only values and turns a list of them into one
 * pipe-delimited string. FormatMailActionInformation writes the item count, then seven fields per
 * item, each passed through Conversion.ConvertToHexString. That string becomes the applyactionv2
 * value built by FormatApplyActionData.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using PellaLor.Common;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4
{
    [ComVisible(false)]
    public sealed class UserOutlookToolbarMailActionInformation
    {
        private readonly string _entryID;
        private readonly string _subject;
        private readonly string _messageID;
        private readonly byte[] _searchKey;
        private readonly string _sourcePublicFolderEntryId;
        private readonly string _destinationPublicFolderEntryId;
        private readonly bool _isPstUnicode;

        /// <summary>
        /// Values are stored as given, without null checks, so a null EntryID, MessageID or
        /// SearchKey reaches FormatMailActionInformation unchanged.
        /// </summary>
        public UserOutlookToolbarMailActionInformation(string entryID, string subject, string messageID, byte[] searchKey, string sourcePublicFolderEntryId, string destinationPublicFolderEntryId, bool isPstUnicode)
        {
            _entryID = entryID;
            _subject = subject;
            _messageID = messageID;
            _searchKey = searchKey;
            _sourcePublicFolderEntryId = sourcePublicFolderEntryId;
            _destinationPublicFolderEntryId = destinationPublicFolderEntryId;
            _isPstUnicode = isPstUnicode;
        }

        public string EntryID
        {
            get
            {
                return _entryID;
            }
        }

        public string Subject
        {
            get
            {
                return _subject;
            }
        }

        public string MessageID
        {
            get
            {
                return _messageID;
            }
        }

        /// <summary>
        /// Returns the stored array itself, so a change made through it is seen by every holder of
        /// this instance.
        /// </summary>
        public byte[] SearchKey
        {
            get
            {
                return _searchKey;
            }
        }

        public string SourcePublicFolderEntryId
        {
            get
            {
                return _sourcePublicFolderEntryId;
            }
        }

        public string DestinationPublicFolderEntryId
        {
            get
            {
                return _destinationPublicFolderEntryId;
            }
        }

        public bool IsPstUnicode
        {
            get
            {
                return _isPstUnicode;
            }
        }

        /// <summary>
        /// The output is the count followed by '|', then seven fields per item, each followed by
        /// '|': entry ID, subject, message ID, search key, source folder ID, destination folder ID
        /// and the Unicode flag. An empty list yields "0|".
        /// </summary>
        public static string FormatMailActionInformation(List<UserOutlookToolbarMailActionInformation> list)
        {
            StringBuilder sb = new StringBuilder(512);

            int count = list.Count;
            sb.Append(count);
            sb.Append('|');

            for (int i = 0; i != count; i++)
            {
                UserOutlookToolbarMailActionInformation item = list[i];

                sb.Append(Conversion.ConvertToHexString(Encoding.UTF8.GetBytes(item.EntryID)));
                sb.Append('|');
                // A null subject is replaced by the text "$[NULL]$" before encoding, so the field
                // is never missing. The two folder IDs get the same treatment, but EntryID and
                // MessageID do not.
                sb.Append(Conversion.ConvertToHexString(Encoding.UTF8.GetBytes(item.Subject == null ? "$[NULL]$" : item.Subject)));
                sb.Append('|');
                sb.Append(Conversion.ConvertToHexString(Encoding.UTF8.GetBytes(item.MessageID)));
                sb.Append('|');
                // The search key is already bytes, so it is converted directly, without UTF-8
                // encoding.
                sb.Append(Conversion.ConvertToHexString(item.SearchKey));
                sb.Append('|');
                sb.Append(Conversion.ConvertToHexString(Encoding.UTF8.GetBytes(item.SourcePublicFolderEntryId == null ? "$[NULL]$" : item.SourcePublicFolderEntryId)));
                sb.Append('|');
                sb.Append(Conversion.ConvertToHexString(Encoding.UTF8.GetBytes(item.DestinationPublicFolderEntryId == null ? "$[NULL]$" : item.DestinationPublicFolderEntryId)));
                sb.Append('|');
                // The flag is written as bool.ToString, "True" or "False", and then encoded like
                // the other fields.
                sb.Append(Conversion.ConvertToHexString(Encoding.UTF8.GetBytes(item.IsPstUnicode.ToString())));
                sb.Append('|');
            }

            return sb.ToString();
        }
    }
}
