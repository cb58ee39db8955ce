// Stand-in for the Outlook application object (Outlook._Application, namespace Outlook as Add-in Express names the
// Outlook interop; no Outlook here), with its MAPI namespace and Send/Receive sync objects: a view over the in-memory
// mail store of one profile. The host sets the active explorer and inspector it shows.
using System;
using System.Runtime.InteropServices;
using Stubs.Mail;

namespace Outlook {
    public interface _Application {
        Explorer ActiveExplorer();
        Inspector ActiveInspector();
        NameSpace GetNamespace(string Type);
    }

    public class ApplicationClass : _Application {
        private readonly object _syncRoot = new object();
        private Explorer _explorer;
        private Inspector _inspector;

        public ApplicationClass(Profile profile) {
            Profile = profile;
        }

        /// <summary>The mail store the application shows.</summary>
        public Profile Profile { get; }

        /// <summary>Host side: the explorer window in front (null when none).</summary>
        public Explorer CurrentExplorer {
            get { lock (_syncRoot) { return _explorer; } }
            set { lock (_syncRoot) { _explorer = value; } }
        }

        /// <summary>Host side: the inspector window in front (null when none).</summary>
        public Inspector CurrentInspector {
            get { lock (_syncRoot) { return _inspector; } }
            set { lock (_syncRoot) { _inspector = value; } }
        }

        public Explorer ActiveExplorer() {
            return CurrentExplorer;
        }

        public Inspector ActiveInspector() {
            return CurrentInspector;
        }

        /// <summary>Outlook has the one namespace "MAPI".</summary>
        public NameSpace GetNamespace(string Type) {
            if (!string.Equals(Type, "MAPI", StringComparison.OrdinalIgnoreCase)) {
                throw new COMException("Unknown namespace " + Type, unchecked((int)0x80070057));
            }
            return new NameSpace(this);
        }

        /// <summary>The Outlook item for a message: a PostItem for a post, else a MailItem.</summary>
        public OutlookItem GetItem(StoredMessage message) {
            return message.IsPost ? (OutlookItem)new PostItem(this, message) : new MailItem(this, message);
        }

        /// <summary>Closes the inspector that shows the message, as closing the item does.</summary>
        internal void CloseInspectorOf(StoredMessage message) {
            Inspector inspector;
            lock (_syncRoot) {
                inspector = _inspector;
                if (inspector == null || inspector.Message != message) {
                    return;
                }
                _inspector = null;
            }
            inspector.OnClosed();
        }
    }

    public class NameSpace {
        private readonly ApplicationClass _application;

        internal NameSpace(ApplicationClass application) {
            _application = application;
        }

        public SyncObjects SyncObjects {
            get { return new SyncObjects(_application.Profile); }
        }

        /// <summary>Runs Send/Receive for all accounts (the add-in calls it late-bound).</summary>
        public void SendAndReceive(bool showProgressDialog) {
            _application.Profile.RunTransport();
        }
    }

    /// <summary>The Send/Receive groups; the profile has the one group "All Accounts".</summary>
    public class SyncObjects {
        private readonly SyncObject[] _items;

        internal SyncObjects(Profile profile) {
            _items = new[] { new SyncObject(profile, "All Accounts") };
        }

        public int Count {
            get { return _items.Length; }
        }

        /// <summary>1-based.</summary>
        public SyncObject Item(object Index) {
            return _items[Convert.ToInt32(Index) - 1];
        }
    }

    public class SyncObject {
        private readonly Profile _profile;

        internal SyncObject(Profile profile, string name) {
            _profile = profile;
            Name = name;
        }

        public string Name { get; }

        /// <summary>Runs the group's Send/Receive: the transport sends what was submitted.</summary>
        public void Start() {
            _profile.RunTransport();
        }
    }
}
