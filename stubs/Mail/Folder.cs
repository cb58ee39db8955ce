// Stand-in for a MAPI folder (no MAPI here): a folder of the in-memory mail store with its EntryID, name, parent,
// subfolders and messages; other MAPI properties (the public-folder ones the add-in reads through Fields) are set with
// SetProperty.
using System;
using System.Collections.Generic;

namespace Stubs.Mail {
    public sealed class Folder : MapiObject {
        private readonly List<Folder> _folders = new List<Folder>();
        private readonly List<StoredMessage> _messages = new List<StoredMessage>();

        internal Folder(Store store, Folder parent, string name) {
            Store = store;
            Parent = parent;
            Name = name;
            EntryID = store.Profile.NewEntryID("0100", store);
            store.Profile.Register(this, EntryID);
        }

        public Store Store { get; }
        /// <summary>Null for the store's root folder.</summary>
        public Folder Parent { get; }
        public string EntryID { get; }
        public string Name { get; set; }

        public IList<Folder> Folders {
            get { lock (Store.Profile.SyncRoot) { return _folders.ToArray(); } }
        }

        public IList<StoredMessage> Messages {
            get { lock (Store.Profile.SyncRoot) { return _messages.ToArray(); } }
        }

        public Folder AddFolder(string name) {
            Folder folder = new Folder(Store, this, name);
            lock (Store.Profile.SyncRoot) {
                _folders.Add(folder);
            }
            return folder;
        }

        /// <summary>The subfolder with the name (any case); null if none.</summary>
        public Folder FindFolder(string name) {
            lock (Store.Profile.SyncRoot) {
                return _folders.Find(folder => string.Equals(folder.Name, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Creates the message in this folder: it gets its EntryID here, and the store raises MessageCreated. The host
        /// fills a new StoredMessage first and then adds it, so that a listener finds it complete.
        /// </summary>
        public StoredMessage Add(StoredMessage message) {
            if (message.Parent != null) {
                throw new InvalidOperationException("The message already lies in a folder");
            }
            Place(message);
            Store.OnMessageCreated(message, this);
            return message;
        }

        /// <summary>Puts the message here with a new EntryID, without the created event (a move).</summary>
        internal void Place(StoredMessage message) {
            lock (Store.Profile.SyncRoot) {
                message.Parent = this;
                message.EntryID = Store.Profile.NewEntryID("0700", Store);
                Store.Profile.Register(message, message.EntryID);
                _messages.Add(message);
            }
        }

        internal void Remove(StoredMessage message) {
            lock (Store.Profile.SyncRoot) {
                _messages.Remove(message);
                Store.Profile.Unregister(message.EntryID);
                message.Parent = null;
            }
        }

        protected override object GetModelledProperty(int propertyId) {
            return propertyId == PropertyTags.PidDisplayName ? Name : null;
        }
    }
}
