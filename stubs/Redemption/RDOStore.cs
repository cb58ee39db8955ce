// Stand-in for Redemption's stores: RDOStore (IRDOStore) with its OnMessageCreatedEx event, the Exchange kinds
// RDOExchangeStore, RDOExchangeMailboxStore and RDOExchangePublicFoldersStore, and the 1-based store collection
// RDOStores (iRDOStores) (the Redemption COM interop, renamed into this namespace; no Redemption here): views over the
// stores of the in-memory mail store.
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Stubs.Mail;

namespace PellaLor.Exchange.Platform.Exchange.Client.Redemption {
    public delegate void IRDOStoreEvents_OnMessageCreatedExEventHandler(string EntryID, string ParentEntryID);

    public interface IRDOStore {
        string EntryID { get; }
        string Name { get; }
        bool Default { get; }
        TxStoreKind StoreKind { get; }
        RDOFolder IPMRootFolder { get; }
        RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType);
        RDOFolder GetFolderFromID(string EntryID, object Flags = null);
    }

    public class RDOStore : IRDOStore {
        private readonly RDOSession _session;
        private readonly List<KeyValuePair<IRDOStoreEvents_OnMessageCreatedExEventHandler, SynchronizationContext>> _handlers = new List<KeyValuePair<IRDOStoreEvents_OnMessageCreatedExEventHandler, SynchronizationContext>>();

        internal RDOStore(RDOSession session, Store store) {
            _session = session;
            Data = store;
        }

        /// <summary>The view of the kind the store is: an Exchange mailbox, the public folders, or another store.</summary>
        internal static RDOStore Create(RDOSession session, Store store) {
            switch (store.Kind) {
                case Stubs.Mail.StoreKind.PrimaryExchangeMailbox:
                case Stubs.Mail.StoreKind.DelegateExchangeMailbox:
                    return new RDOExchangeMailboxStore(session, store);
                case Stubs.Mail.StoreKind.PublicFolders:
                    return new RDOExchangePublicFoldersStore(session, store);
                default:
                    return new RDOStore(session, store);
            }
        }

        internal Store Data { get; }

        public string EntryID {
            get { return Data.EntryID; }
        }

        public string Name {
            get { return Data.Name; }
        }

        public bool Default {
            get { return Data.IsDefault; }
        }

        public TxStoreKind StoreKind {
            get { return (TxStoreKind)Data.Kind; }
        }

        public RDOFolder IPMRootFolder {
            get { return new RDOFolder(_session, Data.IpmRootFolder); }
        }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType) {
            Folder folder = Data.GetDefaultFolder((DefaultFolder)FolderType);
            if (folder == null) {
                throw MapiErrors.Error(MapiErrors.NotFound, "The store \"" + Data.Name + "\" has no default folder " + FolderType);
            }
            return new RDOFolder(_session, folder);
        }

        public RDOFolder GetFolderFromID(string EntryID, object Flags = null) {
            Folder folder = Data.Profile.FindFolder(EntryID);
            if (folder == null || folder.Store != Data) {
                throw MapiErrors.Error(MapiErrors.NotFound, "Folder " + EntryID + " not found in the store \"" + Data.Name + "\"");
            }
            return new RDOFolder(_session, folder);
        }

        /// <summary>
        /// Raised when a message is created in a folder of the store, with its EntryID and its folder's. As with a COM
        /// event, a handler added on a thread with a synchronization context (the UI thread) is called there, posted;
        /// others are called on the thread that created the message.
        /// </summary>
        public event IRDOStoreEvents_OnMessageCreatedExEventHandler OnMessageCreatedEx {
            add {
                lock (_handlers) {
                    if (_handlers.Count == 0) {
                        Data.MessageCreated += Data_MessageCreated;
                    }
                    _handlers.Add(new KeyValuePair<IRDOStoreEvents_OnMessageCreatedExEventHandler, SynchronizationContext>(value, SynchronizationContext.Current));
                }
            }
            remove {
                lock (_handlers) {
                    int index = _handlers.FindIndex(pair => pair.Key == value);
                    if (index != -1) {
                        _handlers.RemoveAt(index);
                        if (_handlers.Count == 0) {
                            Data.MessageCreated -= Data_MessageCreated;
                        }
                    }
                }
            }
        }

        private void Data_MessageCreated(object sender, MessageCreatedEventArgs e) {
            KeyValuePair<IRDOStoreEvents_OnMessageCreatedExEventHandler, SynchronizationContext>[] handlers;
            lock (_handlers) {
                handlers = _handlers.ToArray();
            }
            foreach (KeyValuePair<IRDOStoreEvents_OnMessageCreatedExEventHandler, SynchronizationContext> pair in handlers) {
                IRDOStoreEvents_OnMessageCreatedExEventHandler handler = pair.Key;
                if (pair.Value != null) {
                    pair.Value.Post(state => handler(e.EntryID, e.ParentEntryID), null);
                } else {
                    handler(e.EntryID, e.ParentEntryID);
                }
            }
        }
    }

    /// <summary>A store on an Exchange server.</summary>
    public class RDOExchangeStore : RDOStore {
        internal RDOExchangeStore(RDOSession session, Store store)
            : base(session, store) {
        }

        public string ServerName {
            get { return Data.ServerName; }
        }

        public string ServerDN {
            get { return Data.ServerDN; }
        }

        /// <summary>Exchange cached mode.</summary>
        public bool IsCached {
            get { return Data.IsCached; }
            set { Data.IsCached = value; }
        }
    }

    public class RDOExchangeMailboxStore : RDOExchangeStore {
        internal RDOExchangeMailboxStore(RDOSession session, Store store)
            : base(session, store) {
        }

        /// <summary>The mailbox owner; fails with MAPI_E_NOT_FOUND when the owner's address cannot be read.</summary>
        public RDOAddressEntry Owner {
            get {
                if (string.IsNullOrEmpty(Data.OwnerSmtpAddress)) {
                    throw MapiErrors.Error(MapiErrors.NotFound, "The owner of the store \"" + Data.Name + "\" cannot be read");
                }
                return new RDOAddressEntry(Data.OwnerName, Data.OwnerSmtpAddress);
            }
        }
    }

    public class RDOExchangePublicFoldersStore : RDOExchangeStore {
        internal RDOExchangePublicFoldersStore(RDOSession session, Store store)
            : base(session, store) {
        }
    }

    public interface iRDOStores {
        int Count { get; }
        RDOStore Item(object Index, object Flags = null);
        RDOStore GetStoreFromID(string EntryID, object Flags = null);
    }

    public class RDOStores : iRDOStores, IEnumerable {
        private readonly RDOSession _session;
        private readonly IList<Store> _stores;

        internal RDOStores(RDOSession session) {
            _session = session;
            _stores = session.Profile.Stores;
        }

        public int Count {
            get { return _stores.Count; }
        }

        /// <summary>1-based.</summary>
        public RDOStore Item(object Index, object Flags = null) {
            // Index goes only through Convert.ToInt32, so a store name fails here, while
            // Redemption's RDOStores.Item also takes a store's name; Flags is ignored.
            return RDOStore.Create(_session, _stores[System.Convert.ToInt32(Index) - 1]);
        }

        public RDOStore GetStoreFromID(string EntryID, object Flags = null) {
            Store store = _session.Profile.FindStore(EntryID);
            if (store == null) {
                throw MapiErrors.Error(MapiErrors.NotFound, "Store " + EntryID + " not found");
            }
            return RDOStore.Create(_session, store);
        }

        public IEnumerator GetEnumerator() {
            foreach (Store store in _stores) {
                yield return RDOStore.Create(_session, store);
            }
        }
    }
}
