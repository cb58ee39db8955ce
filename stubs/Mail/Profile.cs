// Stand-in for a MAPI profile and its message store provider and spooler (no MAPI here): the in-memory mail store that
// the Outlook and Redemption stand-ins are views over. It holds the stores, accounts and address book, hands out the
// EntryIDs (hex strings), finds objects by EntryID, and runs the transport: a sent message is handed to the
// MessageSent hook, which the host subscribes to.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Stubs.Mail {
    public sealed class Profile {
        private static readonly Dictionary<string, Profile> Profiles = new Dictionary<string, Profile>(StringComparer.OrdinalIgnoreCase);
        private static Profile _default;

        private readonly object _syncRoot = new object();
        private readonly string _idPrefix;
        private readonly List<Store> _stores = new List<Store>();
        private readonly List<Account> _accounts = new List<Account>();
        private readonly List<AddressBookEntry> _addressBook = new List<AddressBookEntry>();
        private readonly Dictionary<string, MapiObject> _objects = new Dictionary<string, MapiObject>(StringComparer.OrdinalIgnoreCase);
        private List<StoredMessage> _outgoing = new List<StoredMessage>();
        private int _nextStore;
        private int _nextObject;

        /// <summary>
        /// Creates and registers a profile under its name; the first one created is the default profile. Every
        /// EntryID of the profile starts with the same 40 hex digits (flags and provider UID, taken from the name),
        /// as the IDs of one Exchange provider do.
        /// </summary>
        public Profile(string name) {
            Name = name;
            using (MD5 md5 = MD5.Create()) {
                _idPrefix = "00000000" + PropertyTags.ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(name ?? string.Empty)));
            }
            lock (Profiles) {
                Profiles[name ?? string.Empty] = this;
                if (_default == null) {
                    _default = this;
                }
            }
        }

        public string Name { get; }

        public object SyncRoot {
            get { return _syncRoot; }
        }

        /// <summary>The profile a logon without a name opens.</summary>
        public static Profile Default {
            get { lock (Profiles) { return _default; } }
        }

        /// <summary>The profile registered under the name; the default one for an empty name; null if none.</summary>
        public static Profile Find(string name) {
            lock (Profiles) {
                if (string.IsNullOrEmpty(name)) {
                    return _default;
                }
                Profile profile;
                return Profiles.TryGetValue(name, out profile) ? profile : null;
            }
        }

        public IList<Store> Stores {
            get { lock (_syncRoot) { return _stores.ToArray(); } }
        }

        public IList<Account> Accounts {
            get { lock (_syncRoot) { return _accounts.ToArray(); } }
        }

        public IList<AddressBookEntry> AddressBook {
            get { lock (_syncRoot) { return _addressBook.ToArray(); } }
        }

        /// <summary>The default store; the first store when none is marked default.</summary>
        public Store DefaultStore {
            get {
                lock (_syncRoot) {
                    return _stores.Find(store => store.IsDefault) ?? (_stores.Count != 0 ? _stores[0] : null);
                }
            }
        }

        /// <summary>Adds a store with its root, IPM subtree and default folders.</summary>
        public Store AddStore(StoreKind kind, string name, bool isDefault = false) {
            Store store;
            lock (_syncRoot) {
                store = new Store(this, kind, name, _idPrefix + "0000" + (++_nextStore).ToString("X8"));
                store.IsDefault = isDefault;
                _stores.Add(store);
                _objects.Add(store.EntryID, store);
            }
            store.CreateFolders();
            return store;
        }

        public Account AddAccount(AccountKind kind, string name, string smtpAddress, Store store) {
            Account account = new Account(kind, name, smtpAddress, store);
            lock (_syncRoot) {
                _accounts.Add(account);
            }
            return account;
        }

        /// <summary>Adds an address book entry; addressType "SMTP" gives the SMTP address as its address.</summary>
        public AddressBookEntry AddAddressEntry(string name, string smtpAddress, string addressType = "SMTP", string address = null) {
            AddressBookEntry entry;
            lock (_syncRoot) {
                entry = new AddressBookEntry(_idPrefix + "0A00" + (++_nextObject).ToString("X8"), name, smtpAddress, addressType, address ?? smtpAddress);
                _addressBook.Add(entry);
                _objects.Add(entry.EntryID, entry);
            }
            return entry;
        }

        public Store FindStore(string storeId) {
            return FindObject(storeId) as Store;
        }

        public Folder FindFolder(string entryId) {
            return FindObject(entryId) as Folder;
        }

        /// <summary>The message with the EntryID; with a store ID, only if it lies in that store.</summary>
        public StoredMessage FindMessage(string entryId, string storeId = null) {
            StoredMessage message = FindObject(entryId) as StoredMessage;
            if (message != null && storeId != null && !SameEntryID(message.Store.EntryID, storeId)) {
                return null;
            }
            return message;
        }

        public AddressBookEntry FindAddressEntry(string entryId) {
            return FindObject(entryId) as AddressBookEntry;
        }

        /// <summary>EntryIDs are equal when their hex text is, whatever the case.</summary>
        public static bool SameEntryID(string entryId1, string entryId2) {
            return !string.IsNullOrEmpty(entryId1) && string.Equals(entryId1, entryId2, StringComparison.OrdinalIgnoreCase);
        }

        private MapiObject FindObject(string entryId) {
            if (string.IsNullOrEmpty(entryId)) {
                return null;
            }
            lock (_syncRoot) {
                MapiObject found;
                return _objects.TryGetValue(entryId, out found) ? found : null;
            }
        }

        internal string NewEntryID(string objectType, Store store) {
            lock (_syncRoot) {
                return _idPrefix + objectType + store.EntryID.Substring(_idPrefix.Length + 4) + (++_nextObject).ToString("X8");
            }
        }

        internal void Register(MapiObject obj, string entryId) {
            lock (_syncRoot) {
                _objects.Add(entryId, obj);
            }
        }

        internal void Unregister(string entryId) {
            lock (_syncRoot) {
                _objects.Remove(entryId);
            }
        }

        #region Transport

        /// <summary>
        /// Raised for each message the transport takes, after it left the Outbox (and went to Sent Items unless it
        /// was to be deleted after submit). The host subscribes to deliver it (to its server stand-in, for example).
        /// Raised on the thread that runs the transport.
        /// </summary>
        public event EventHandler<MessageSentEventArgs> MessageSent;

        /// <summary>
        /// Submits a message: it waits in its folder until the transport runs. A message of an Exchange store that is
        /// online (not cached) goes at once, as the Exchange server takes it on submit; other stores wait for
        /// Send/Receive.
        /// </summary>
        internal void Submit(StoredMessage message) {
            Store store = message.Store;
            if (store == null) {
                throw MapiErrors.Error(MapiErrors.NotFound, "The message is not saved in a folder");
            }
            lock (_syncRoot) {
                if (string.IsNullOrEmpty(message.SenderSmtpAddress) && string.IsNullOrEmpty(message.SenderAddress)) {
                    message.SenderName = store.OwnerName;
                    message.SenderSmtpAddress = store.OwnerSmtpAddress;
                    message.SenderAddress = store.OwnerSmtpAddress;
                    message.SenderAddressType = "SMTP";
                }
                if (string.IsNullOrEmpty(message.InternetMessageId)) {
                    message.InternetMessageId = "<" + Guid.NewGuid().ToString("N") + "@" + (string.IsNullOrEmpty(store.ServerName) ? "localhost" : store.ServerName) + ">";
                }
                _outgoing.Add(message);
            }
            if (store.IsExchange && !store.IsCached) {
                RunTransport();
            }
        }

        /// <summary>
        /// Sends every submitted message (what Send/Receive, SyncObject.Start and DeliverNow do) and returns how many
        /// went. Messages deleted while waiting are dropped.
        /// </summary>
        public int RunTransport() {
            List<KeyValuePair<Store, StoredMessage>> sent = new List<KeyValuePair<Store, StoredMessage>>();
            lock (_syncRoot) {
                List<StoredMessage> outgoing = _outgoing;
                _outgoing = new List<StoredMessage>();
                foreach (StoredMessage message in outgoing) {
                    Store store = message.Store;
                    if (store == null) {
                        continue;
                    }
                    message.Date = DateTime.Now;
                    Folder sentItems = store.GetDefaultFolder(DefaultFolder.SentMail);
                    StoredMessage sentMessage = message;
                    if (message.DeleteAfterSubmit || sentItems == null) {
                        message.Delete();
                    } else {
                        sentMessage = message.MoveTo(sentItems);
                    }
                    sent.Add(new KeyValuePair<Store, StoredMessage>(store, sentMessage));
                }
            }
            EventHandler<MessageSentEventArgs> handler = MessageSent;
            foreach (KeyValuePair<Store, StoredMessage> pair in sent) {
                if (handler != null) {
                    handler(this, new MessageSentEventArgs(pair.Key, pair.Value));
                }
            }
            return sent.Count;
        }

        #endregion
    }

    public sealed class MessageSentEventArgs : EventArgs {
        internal MessageSentEventArgs(Store store, StoredMessage message) {
            Store = store;
            Message = message;
        }

        /// <summary>The store the message was sent from.</summary>
        public Store Store { get; }

        /// <summary>The message as sent (recipients, subject, body, attachments).</summary>
        public StoredMessage Message { get; }
    }
}
