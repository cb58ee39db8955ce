// Stand-in for the Outlook items and folders (Outlook.MailItem, PostItem, MAPIFolder; namespace Outlook, as Add-in
// Express names the Outlook interop; no Outlook here): views over the messages and folders of the in-memory mail
// store, with the same EntryIDs and StoreIDs that Redemption's views give.
using Stubs.Mail;

namespace Outlook {
    /// <summary>What MailItem and PostItem share.</summary>
    public abstract class OutlookItem {
        private readonly ApplicationClass _application;

        internal OutlookItem(ApplicationClass application, StoredMessage message) {
            _application = application;
            Message = message;
        }

        /// <summary>Host side: the message of the mail store.</summary>
        public StoredMessage Message { get; }

        public string EntryID {
            get { return Message.EntryID; }
        }

        /// <summary>Closes the item's inspector (olDiscard drops unsaved changes; the views keep none).</summary>
        public void Close(OlInspectorClose SaveMode) {
            _application.CloseInspectorOf(Message);
        }
    }

    public class MailItem : OutlookItem {
        internal MailItem(ApplicationClass application, StoredMessage message)
            : base(application, message) {
        }
    }

    public class PostItem : OutlookItem {
        internal PostItem(ApplicationClass application, StoredMessage message)
            : base(application, message) {
        }
    }

    public class MAPIFolder {
        private readonly ApplicationClass _application;

        /// <summary>The Outlook view of a folder (the host passes it on a folder switch).</summary>
        public MAPIFolder(ApplicationClass application, Folder folder) {
            _application = application;
            Folder = folder;
        }

        /// <summary>Host side: the folder of the mail store.</summary>
        public Folder Folder { get; }

        public string EntryID {
            get { return Folder.EntryID; }
        }

        public string StoreID {
            get { return Folder.Store.EntryID; }
        }

        public string Name {
            get { return Folder.Name; }
        }

        /// <summary>The parent folder; for the top folder of a store (and above it) the NameSpace.</summary>
        public object Parent {
            get {
                Folder parent = Folder.Parent;
                if (parent == null || Folder == Folder.Store.IpmRootFolder) {
                    return new NameSpace(_application);
                }
                return new MAPIFolder(_application, parent);
            }
        }
    }
}
