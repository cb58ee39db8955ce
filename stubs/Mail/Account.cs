// Stand-in for the MAPI profile's accounts and address book (no MAPI here): an account of the in-memory mail store
// (kind, name, SMTP address, the store it delivers to) and an address book entry.
namespace Stubs.Mail {
    public sealed class Account {
        internal Account(AccountKind kind, string name, string smtpAddress, Store store) {
            Kind = kind;
            Name = name;
            SmtpAddress = smtpAddress;
            Store = store;
        }

        public AccountKind Kind { get; }
        public string Name { get; set; }
        public string SmtpAddress { get; set; }
        /// <summary>The store the account delivers to (POP3) or keeps its mail in (IMAP, HTTP); null for others.</summary>
        public Store Store { get; set; }
    }

    /// <summary>An address book entry, found by its EntryID (for example through a public folder's
    /// PidTagAddressBookEntryId).</summary>
    public sealed class AddressBookEntry : MapiObject {
        internal AddressBookEntry(string entryId, string name, string smtpAddress, string addressType, string address) {
            EntryID = entryId;
            Name = name;
            SmtpAddress = smtpAddress;
            AddressType = addressType;
            Address = address;
        }

        public string EntryID { get; }
        public string Name { get; set; }
        public string SmtpAddress { get; set; }
        /// <summary>"SMTP" or "EX".</summary>
        public string AddressType { get; set; }
        /// <summary>The address in the form of AddressType (an SMTP address, or an Exchange directory name).</summary>
        public string Address { get; set; }

        protected override object GetModelledProperty(int propertyId) {
            switch (propertyId) {
                case PropertyTags.PidDisplayName:
                    return Name;
                case PropertyTags.PidAddressType:
                    return AddressType;
                case PropertyTags.PidEmailAddress:
                    return Address;
                case PropertyTags.PidSmtpAddress:
                    return SmtpAddress;
                default:
                    return null;
            }
        }
    }
}
