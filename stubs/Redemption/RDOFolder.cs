// Stand-in for Redemption's folders: RDOFolder (IRDOFolder), the 1-based subfolder collection RDOFolders (IRDOFolders)
// and the folder's RDOItems (the Redemption COM interop, renamed into this namespace; no Redemption here): views over
// the folders of the in-memory mail store.
using System.Collections;
using System.Collections.Generic;
using Stubs.Mail;

namespace PellaLor.Exchange.Platform.Exchange.Client.Redemption {
    public interface IRDOFolder {
        string EntryID { get; }
        string StoreID { get; }
        string Name { get; }
        RDOFolder Parent { get; }
        RDOSession Session { get; }
        RDOFolders Folders { get; }
        object get_Fields(object PropTag);
    }

    public class RDOFolder : IRDOFolder {
        private readonly RDOSession _session;

        internal RDOFolder(RDOSession session, Folder folder) {
            _session = session;
            Data = folder;
        }

        internal Folder Data { get; }

        public string EntryID {
            get { return Data.EntryID; }
        }

        public string StoreID {
            get { return Data.Store.EntryID; }
        }

        public string Name {
            get { return Data.Name; }
        }

        /// <summary>Null for the store's root folder.</summary>
        public RDOFolder Parent {
            get { return Data.Parent != null ? new RDOFolder(_session, Data.Parent) : null; }
        }

        public RDOSession Session {
            get { return _session; }
        }

        public RDOFolders Folders {
            get { return new RDOFolders(_session, Data.Folders); }
        }

        public RDOItems Items {
            get { return new RDOItems(_session, Data); }
        }

        /// <summary>A MAPI property by tag (int, or "0x..." / proptag URL text); null when the folder has none.</summary>
        public object get_Fields(object PropTag) {
            return Data.GetField(PropTag);
        }
    }

    public interface IRDOFolders : IEnumerable {
        int Count { get; }
        RDOFolder Item(object Index);
    }

    public class RDOFolders : IRDOFolders {
        private readonly RDOSession _session;
        private readonly IList<Folder> _folders;

        internal RDOFolders(RDOSession session, IList<Folder> folders) {
            _session = session;
            _folders = folders;
        }

        public int Count {
            get { return _folders.Count; }
        }

        /// <summary>1-based, or by folder name.</summary>
        public RDOFolder Item(object Index) {
            string name = Index as string;
            if (name != null) {
                foreach (Folder folder in _folders) {
                    if (string.Equals(folder.Name, name, System.StringComparison.OrdinalIgnoreCase)) {
                        return new RDOFolder(_session, folder);
                    }
                }
                return null;
            }
            return new RDOFolder(_session, _folders[System.Convert.ToInt32(Index) - 1]);
        }

        public IEnumerator GetEnumerator() {
            foreach (Folder folder in _folders) {
                yield return new RDOFolder(_session, folder);
            }
        }
    }

    public class RDOItems {
        private readonly RDOSession _session;
        private readonly Folder _folder;

        internal RDOItems(RDOSession session, Folder folder) {
            _session = session;
            _folder = folder;
        }

        /// <summary>Creates a message of the class ("IPM.Note" when none is given) in the folder.</summary>
        public RDOMail Add(object Type = null) {
            StoredMessage message = new StoredMessage();
            string messageClass = Type as string;
            if (!string.IsNullOrEmpty(messageClass)) {
                message.MessageClass = messageClass;
            }
            return new RDOMail(_session, _folder.Add(message));
        }
    }
}
