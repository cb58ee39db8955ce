// Stand-in for Redemption's Safe* objects: SafeMailItem, SafePostItem and their sender AddressEntry, the folder wrapper
// MAPIFolder, and MAPIUtils (the Redemption COM interop, renamed into this namespace; no Redemption here): each wraps
// the Outlook stand-in's item or folder set as Item and reads the same mail store object underneath.
using System;
using Stubs.Mail;

namespace PellaLor.Exchange.Platform.Exchange.Client.Redemption {
    /// <summary>What SafeMailItem and SafePostItem share.</summary>
    public abstract class SafeItem {
        private const int olRFC822 = 1024;

        private object _item;
        private StoredMessage _message;

        /// <summary>The Outlook item (MailItem or PostItem) or RDOMail to read.</summary>
        public object Item {
            get { return _item; }
            set {
                global::Outlook.OutlookItem outlookItem = value as global::Outlook.OutlookItem;
                RDOMail mail = value as RDOMail;
                if (outlookItem == null && mail == null) {
                    throw new ArgumentException("Not an Outlook item: " + value);
                }
                _item = value;
                _message = outlookItem != null ? outlookItem.Message : mail.Data;
            }
        }

        private StoredMessage Message {
            get {
                if (_message == null) {
                    throw new InvalidOperationException("Item is not set");
                }
                return _message;
            }
        }

        /// <summary>The sender; null when the message has none.</summary>
        public AddressEntry Sender {
            get {
                StoredMessage message = Message;
                if (string.IsNullOrEmpty(message.SenderAddress) && string.IsNullOrEmpty(message.SenderSmtpAddress)) {
                    return null;
                }
                return new AddressEntry(message.SenderName, message.SenderSmtpAddress, message.SenderAddressType, message.SenderAddress ?? message.SenderSmtpAddress);
            }
        }

        /// <summary>A MAPI property by tag (int, or "0x..." / proptag URL text); null when the item has none.</summary>
        public object get_Fields(object PropTag) {
            return Message.GetField(PropTag);
        }

        /// <summary>Saves the item; the type olRFC822 (1024) writes a MIME (.eml) file.</summary>
        public void SaveAs(string Path, object Type) {
            if (Convert.ToInt32(Type) != olRFC822) {
                throw new NotSupportedException("Save type " + Type + " is not supported");
            }
            Rfc822.Save(Message, Path);
        }
    }

    public class SafeMailItem : SafeItem {
        internal SafeMailItem() {
        }
    }

    public class SafePostItem : SafeItem {
        internal SafePostItem() {
        }
    }

    /// <summary>An address entry of a Safe item (its sender).</summary>
    public class AddressEntry {
        private readonly AddressBookEntry _entry;

        internal AddressEntry(string name, string smtpAddress, string addressType, string address) {
            _entry = new AddressBookEntry(null, name, smtpAddress, addressType, address);
        }

        /// <summary>The address in the form of the entry's type (SMTP address, or Exchange directory name).</summary>
        public string Address {
            get { return _entry.Address; }
        }

        public object get_Fields(object PropTag) {
            return _entry.GetField(PropTag);
        }
    }

    /// <summary>Reads MAPI properties of the Outlook folder set as Item.</summary>
    public class MAPIFolder {
        private global::Outlook.MAPIFolder _item;

        internal MAPIFolder() {
        }

        public object Item {
            get { return _item; }
            set {
                global::Outlook.MAPIFolder folder = value as global::Outlook.MAPIFolder;
                if (folder == null) {
                    throw new ArgumentException("Not an Outlook folder: " + value);
                }
                _item = folder;
            }
        }

        public object get_Fields(object PropTag) {
            if (_item == null) {
                throw new InvalidOperationException("Item is not set");
            }
            return _item.Folder.GetField(PropTag);
        }
    }

    public class MAPIUtils {
        internal MAPIUtils() {
        }

        /// <summary>A binary value (object[] of bytes, or byte[]) as hex text.</summary>
        public string HrArrayToString(object Value) {
            object[] array = Value as object[];
            if (array != null) {
                byte[] bytes = new byte[array.Length];
                for (int index = 0; index != array.Length; index++) {
                    bytes[index] = Convert.ToByte(array[index]);
                }
                return PropertyTags.ToHex(bytes);
            }
            byte[] data = Value as byte[];
            if (data == null) {
                throw new ArgumentException("Not a binary value: " + Value);
            }
            return PropertyTags.ToHex(data);
        }

        /// <summary>Has the spooler send what waits in the default profile's outboxes.</summary>
        public void DeliverNow(int Flags = 0, int ParentWndHandle = 0) {
            Profile profile = Profile.Default;
            if (profile == null) {
                throw MapiErrors.Error(MapiErrors.LogonFailed, "No MAPI profile");
            }
            profile.RunTransport();
        }
    }
}
