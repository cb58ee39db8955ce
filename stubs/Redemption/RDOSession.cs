// Stand-in for Redemption's RDOSession (IRDOSession), RDOAddressBook and RDOAddressEntry (the Redemption COM interop,
// renamed into this namespace; no Redemption here): a session logs on to a profile of the in-memory mail store by
// name and finds its stores, folders and messages by the same EntryIDs the Outlook stand-in shows.
using Stubs.Mail;

namespace PellaLor.Exchange.Platform.Exchange.Client.Redemption {
    public interface IRDOSession {
        RDOStores Stores { get; }
        RDOAccounts Accounts { get; }
        RDOAddressBook AddressBook { get; }
        bool LoggedOn { get; }
        void Logoff();
    }

    public class RDOSession : IRDOSession {
        private Profile _profile;

        internal RDOSession() {
        }

        /// <summary>Kept as set; the in-memory store never waits.</summary>
        public bool MAPITimeoutShort { get; set; }

        /// <summary>Logs on to the profile of the name (the default profile for an empty name).</summary>
        public void Logon(string ProfileName) {
            Profile profile = Profile.Find(ProfileName);
            if (profile == null) {
                throw MapiErrors.Error(MapiErrors.LogonFailed, "MAPI profile \"" + ProfileName + "\" not found");
            }
            _profile = profile;
        }

        public bool LoggedOn {
            get { return _profile != null; }
        }

        public void Logoff() {
            _profile = null;
        }

        internal Profile Profile {
            get {
                Profile profile = _profile;
                if (profile == null) {
                    throw MapiErrors.Error(MapiErrors.LogonFailed, "Not logged on");
                }
                return profile;
            }
        }

        public RDOStores Stores {
            get { return new RDOStores(this); }
        }

        public RDOAccounts Accounts {
            get { return new RDOAccounts(this); }
        }

        public RDOAddressBook AddressBook {
            get { return new RDOAddressBook(Profile); }
        }

        /// <summary>The message with the EntryID, in the given store if one is given.</summary>
        public RDOMail GetMessageFromID(string EntryIDItem, object EntryIDStore = null, object Flags = null) {
            StoredMessage message = Profile.FindMessage(EntryIDItem, EntryIDStore as string);
            if (message == null) {
                throw MapiErrors.Error(MapiErrors.NotFound, "Message " + EntryIDItem + " not found");
            }
            return new RDOMail(this, message);
        }

        /// <summary>The folder with the EntryID, in the given store if one is given; the flags (cache bypass and
        /// the like) change nothing here.</summary>
        public RDOFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null, object Flags = null) {
            Folder folder = Profile.FindFolder(EntryIDFolder);
            string storeId = EntryIDStore as string;
            if (folder == null || (storeId != null && !Profile.SameEntryID(folder.Store.EntryID, storeId))) {
                throw MapiErrors.Error(MapiErrors.NotFound, "Folder " + EntryIDFolder + " not found");
            }
            return new RDOFolder(this, folder);
        }

        /// <summary>The default folder of the default store.</summary>
        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType) {
            Store store = Profile.DefaultStore;
            if (store == null) {
                throw MapiErrors.Error(MapiErrors.NotFound, "The profile has no store");
            }
            return RDOStore.Create(this, store).GetDefaultFolder(FolderType);
        }

        public bool CompareEntryIDs(string EntryID1, string EntryID2) {
            return Profile.SameEntryID(EntryID1, EntryID2);
        }
    }

    public class RDOAddressBook {
        private readonly Profile _profile;

        internal RDOAddressBook(Profile profile) {
            _profile = profile;
        }

        public RDOAddressEntry GetAddressEntryFromID(string EntryID) {
            AddressBookEntry entry = _profile.FindAddressEntry(EntryID);
            if (entry == null) {
                throw MapiErrors.Error(MapiErrors.NotFound, "Address entry " + EntryID + " not found");
            }
            return new RDOAddressEntry(entry.Name, entry.SmtpAddress);
        }
    }

    public class RDOAddressEntry {
        internal RDOAddressEntry(string name, string smtpAddress) {
            Name = name;
            SMTPAddress = smtpAddress;
        }

        public string Name { get; }
        public string SMTPAddress { get; }
    }
}
