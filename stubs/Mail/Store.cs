// Stand-in for a MAPI message store (an Exchange mailbox, a delegate's mailbox, the public folders, a PST, ...), no
// MAPI here: a store of the in-memory mail store with its kind, name, default flag, server, owner, cached mode, its
// folder tree and default folders. Creating a message in any of its folders raises MessageCreated, which Redemption's
// RDOStore.OnMessageCreatedEx passes on.
using System;
using System.Collections.Generic;

namespace Stubs.Mail {
    public sealed class Store : MapiObject {
        private readonly Dictionary<DefaultFolder, Folder> _defaultFolders = new Dictionary<DefaultFolder, Folder>();

        internal Store(Profile profile, StoreKind kind, string name, string entryId) {
            Profile = profile;
            Kind = kind;
            Name = name;
            EntryID = entryId;
        }

        public Profile Profile { get; }
        public StoreKind Kind { get; }
        /// <summary>The StoreID: the store's EntryID as hex text.</summary>
        public string EntryID { get; }
        public string Name { get; set; }
        public bool IsDefault { get; set; }
        public string ServerName { get; set; }
        /// <summary>The Exchange server's directory name.</summary>
        public string ServerDN { get; set; }
        public string OwnerName { get; set; }
        /// <summary>The mailbox owner's SMTP address; null when it cannot be read (no delegate access).</summary>
        public string OwnerSmtpAddress { get; set; }
        /// <summary>Exchange cached mode.</summary>
        public bool IsCached { get; set; }

        public bool IsExchange {
            get { return Kind == StoreKind.PrimaryExchangeMailbox || Kind == StoreKind.DelegateExchangeMailbox || Kind == StoreKind.PublicFolders; }
        }

        /// <summary>The root of the store's folder tree (outside the IPM subtree).</summary>
        public Folder RootFolder { get; private set; }

        /// <summary>The top of the folders the user sees (Top of Information Store, All Public Folders, ...).</summary>
        public Folder IpmRootFolder { get; private set; }

        /// <summary>The default folder of the kind; null when the store has none.</summary>
        public Folder GetDefaultFolder(DefaultFolder kind) {
            lock (Profile.SyncRoot) {
                Folder folder;
                return _defaultFolders.TryGetValue(kind, out folder) ? folder : null;
            }
        }

        public void SetDefaultFolder(DefaultFolder kind, Folder folder) {
            lock (Profile.SyncRoot) {
                _defaultFolders[kind] = folder;
            }
        }

        /// <summary>
        /// Raised after a message is created in one of the store's folders (a new message, or one delivered by the
        /// host), on the thread that created it. Not raised for a move.
        /// </summary>
        public event EventHandler<MessageCreatedEventArgs> MessageCreated;

        internal void OnMessageCreated(StoredMessage message, Folder folder) {
            EventHandler<MessageCreatedEventArgs> handler = MessageCreated;
            if (handler != null) {
                handler(this, new MessageCreatedEventArgs(message.EntryID, folder.EntryID));
            }
        }

        protected override object GetModelledProperty(int propertyId) {
            return propertyId == PropertyTags.PidDisplayName ? Name : null;
        }

        internal void CreateFolders() {
            RootFolder = new Folder(this, null, string.Empty);
            if (Kind == StoreKind.PublicFolders) {
                IpmRootFolder = RootFolder.AddFolder("All Public Folders");
                SetDefaultFolder(DefaultFolder.PublicFoldersAllPublicFolders, IpmRootFolder);
                SetDefaultFolder(DefaultFolder.PublicFoldersFavorites, RootFolder.AddFolder("Favorites"));
                return;
            }
            bool personal = Kind == StoreKind.PstAnsi || Kind == StoreKind.PstUnicode;
            IpmRootFolder = RootFolder.AddFolder(personal ? "Top of Personal Folders" : "Top of Information Store");
            SetDefaultFolder(DefaultFolder.ToDo, RootFolder.AddFolder("To-Do Search"));
            SetDefaultFolder(DefaultFolder.Inbox, IpmRootFolder.AddFolder("Inbox"));
            SetDefaultFolder(DefaultFolder.Outbox, IpmRootFolder.AddFolder("Outbox"));
            SetDefaultFolder(DefaultFolder.SentMail, IpmRootFolder.AddFolder("Sent Items"));
            SetDefaultFolder(DefaultFolder.DeletedItems, IpmRootFolder.AddFolder("Deleted Items"));
            SetDefaultFolder(DefaultFolder.Drafts, IpmRootFolder.AddFolder("Drafts"));
            SetDefaultFolder(DefaultFolder.Junk, IpmRootFolder.AddFolder("Junk E-mail"));
            SetDefaultFolder(DefaultFolder.Calendar, IpmRootFolder.AddFolder("Calendar"));
            SetDefaultFolder(DefaultFolder.Contacts, IpmRootFolder.AddFolder("Contacts"));
            SetDefaultFolder(DefaultFolder.SuggestedContacts, IpmRootFolder.AddFolder("Suggested Contacts"));
            SetDefaultFolder(DefaultFolder.Journal, IpmRootFolder.AddFolder("Journal"));
            SetDefaultFolder(DefaultFolder.Notes, IpmRootFolder.AddFolder("Notes"));
            SetDefaultFolder(DefaultFolder.Tasks, IpmRootFolder.AddFolder("Tasks"));
            SetDefaultFolder(DefaultFolder.RssFeeds, IpmRootFolder.AddFolder("RSS Feeds"));
            SetDefaultFolder(DefaultFolder.ManagedEmail, IpmRootFolder.AddFolder("Managed Folders"));
            Folder syncIssues = IpmRootFolder.AddFolder("Sync Issues");
            SetDefaultFolder(DefaultFolder.SyncIssues, syncIssues);
            SetDefaultFolder(DefaultFolder.Conflicts, syncIssues.AddFolder("Conflicts"));
            SetDefaultFolder(DefaultFolder.LocalFailures, syncIssues.AddFolder("Local Failures"));
            SetDefaultFolder(DefaultFolder.ServerFailures, syncIssues.AddFolder("Server Failures"));
        }
    }

    public sealed class MessageCreatedEventArgs : EventArgs {
        internal MessageCreatedEventArgs(string entryId, string parentEntryId) {
            EntryID = entryId;
            ParentEntryID = parentEntryId;
        }

        public string EntryID { get; }
        public string ParentEntryID { get; }
    }
}
