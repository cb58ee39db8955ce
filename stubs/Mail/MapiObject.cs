// Stand-in for the MAPI message store that Outlook and Redemption both read (no MAPI here): the base of every
// object of the in-memory mail store, holding MAPI properties by property tag, and the tag and error helpers the
// Outlook and Redemption stand-ins share.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Stubs.Mail {
    /// <summary>
    /// An object of the mail store with MAPI properties. Properties the model has a field for (subject, sender, ...)
    /// are read from the field; any other property is kept in a table by property id, so the same property read with
    /// another type (PT_STRING8 against PT_UNICODE) finds the same value.
    /// </summary>
    public abstract class MapiObject {
        private readonly Dictionary<int, object> _properties = new Dictionary<int, object>();

        /// <summary>Sets a property by its full tag (id in the high 16 bits, type in the low 16).</summary>
        public void SetProperty(int propertyTag, object value) {
            lock (_properties) {
                _properties[PropertyTags.Id(propertyTag)] = value;
            }
        }

        /// <summary>Reads a property by its full tag, in the shape Redemption's Fields gives it (binary values as
        /// object[] of bytes); null when the object has no such property.</summary>
        public object GetProperty(int propertyTag) {
            int id = PropertyTags.Id(propertyTag);
            object value = GetModelledProperty(id);
            if (value == null) {
                lock (_properties) {
                    _properties.TryGetValue(id, out value);
                }
            }
            return PropertyTags.Convert(value, propertyTag & 0xFFFF);
        }

        /// <summary>Reads a property by a Fields argument (see PropertyTags.Parse); null for a named property.</summary>
        public object GetField(object propTag) {
            int tag = PropertyTags.Parse(propTag);
            return tag == 0 ? null : GetProperty(tag);
        }

        /// <summary>Reads a property the model keeps in a field; null when it has none for this id.</summary>
        protected virtual object GetModelledProperty(int propertyId) {
            return null;
        }

        internal void CopyPropertiesTo(MapiObject target) {
            lock (_properties) {
                foreach (KeyValuePair<int, object> pair in _properties) {
                    target._properties[pair.Key] = pair.Value;
                }
            }
        }
    }

    /// <summary>MAPI property ids the model keeps in fields, and the parsing of the tags Fields is given.</summary>
    public static class PropertyTags {
        public const int PidDisplayName = 0x3001;
        public const int PidAddressType = 0x3002;
        public const int PidEmailAddress = 0x3003;
        public const int PidSmtpAddress = 0x39FE;
        public const int PidSubject = 0x0037;
        public const int PidBody = 0x1000;
        public const int PidMessageClass = 0x001A;
        public const int PidSenderName = 0x0C1A;
        public const int PidSenderAddressType = 0x0C1E;
        public const int PidSenderEmailAddress = 0x0C1F;
        public const int PidSenderSmtpAddress = 0x5D01;
        public const int PidInternetMessageId = 0x1035;
        public const int PidSearchKey = 0x300B;

        private const int PtBinary = 0x0102;
        private const string ProptagNamespace = "http://schemas.microsoft.com/mapi/proptag/";

        internal static int Id(int propertyTag) {
            return (propertyTag >> 16) & 0xFFFF;
        }

        /// <summary>
        /// The tag of a Fields argument: an int tag, or a string "0x1035001E" or
        /// "http://schemas.microsoft.com/mapi/proptag/0x1035001E". Named properties (other DASL names) have no tag
        /// here and give 0.
        /// </summary>
        public static int Parse(object propTag) {
            if (propTag is int) {
                return (int)propTag;
            }
            string text = propTag as string;
            if (text == null) {
                throw new ArgumentException("Unsupported property tag " + propTag);
            }
            if (text.StartsWith(ProptagNamespace, StringComparison.OrdinalIgnoreCase)) {
                text = text.Substring(ProptagNamespace.Length);
            }
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) {
                return unchecked((int)uint.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
            }
            return 0;
        }

        /// <summary>Binary values come back as object[] of bytes, as the interop hands a variant array over.</summary>
        internal static object Convert(object value, int propertyType) {
            byte[] bytes = value as byte[];
            if (bytes != null && propertyType == PtBinary) {
                object[] array = new object[bytes.Length];
                for (int index = 0; index != bytes.Length; index++) {
                    array[index] = bytes[index];
                }
                return array;
            }
            return value;
        }

        /// <summary>Bytes as upper-case hex, the form of EntryIDs and of MAPIUtils.HrArrayToString.</summary>
        public static string ToHex(byte[] bytes) {
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }

        /// <summary>Hex text back to bytes (an EntryID as the binary PidTagAddressBookEntryId value).</summary>
        public static byte[] FromHex(string hex) {
            byte[] bytes = new byte[hex.Length / 2];
            for (int index = 0; index != bytes.Length; index++) {
                bytes[index] = System.Convert.ToByte(hex.Substring(index * 2, 2), 16);
            }
            return bytes;
        }
    }

    /// <summary>The MAPI errors the stores give, as the COM interop raises them.</summary>
    internal static class MapiErrors {
        internal const int NotFound = unchecked((int)0x8004010F);
        internal const int LogonFailed = unchecked((int)0x80040111);

        internal static COMException Error(int errorCode, string message) {
            return new COMException(message, errorCode);
        }
    }
}
