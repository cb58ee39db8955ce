// Stand-in for the Outlook explorer and inspector windows and the explorer's selection (namespace Outlook, as Add-in
// Express names the Outlook interop; no Outlook here): views over the in-memory mail store that the host drives. The
// host sets the current folder, the selected messages and the window handle; the explorer's command bars hold the
// Send/Receive controls.
using System;
using System.Collections.Generic;
using Stubs.Mail;

namespace Outlook {
    public class Explorer {
        private readonly ApplicationClass _application;
        private readonly object _syncRoot = new object();
        private StoredMessage[] _selection = new StoredMessage[0];

        public Explorer(ApplicationClass application) {
            _application = application;
            CommandBars = new Office.CommandBars();
            CommandBars.Controls.Add(new Office.CommandBarControl(1, 5488, "Send/Receive All", () => application.Profile.RunTransport()));
            CommandBars.Controls.Add(new Office.CommandBarControl(1, 7095, "Send/Receive", () => application.Profile.RunTransport()));
        }

        /// <summary>Host side: the window's handle (GetOutlookWindowHandle gives it to the add-in).</summary>
        public IntPtr WindowHandle { get; set; }

        /// <summary>Host side: the folder the explorer shows.</summary>
        public Folder CurrentFolder { get; set; }

        /// <summary>Host side: the selected messages, in order.</summary>
        public void SetSelection(IEnumerable<StoredMessage> messages) {
            lock (_syncRoot) {
                _selection = new List<StoredMessage>(messages).ToArray();
            }
        }

        public Selection Selection {
            get {
                lock (_syncRoot) {
                    return new Selection(_application, _selection);
                }
            }
        }

        public Office.CommandBars CommandBars { get; }

        /// <summary>Only the Outlook 2000/2002 Send/Receive calls it, and the host plays neither: nothing to do.</summary>
        public void Activate() {
        }
    }

    public class Selection {
        private readonly ApplicationClass _application;
        private readonly StoredMessage[] _messages;

        internal Selection(ApplicationClass application, StoredMessage[] messages) {
            _application = application;
            _messages = messages;
        }

        public int Count {
            get { return _messages.Length; }
        }

        /// <summary>1-based; a MailItem or a PostItem.</summary>
        public object Item(object Index) {
            return _application.GetItem(_messages[Convert.ToInt32(Index) - 1]);
        }
    }

    public class Inspector {
        private readonly ApplicationClass _application;

        /// <summary>An inspector window that shows the message.</summary>
        public Inspector(ApplicationClass application, StoredMessage message) {
            _application = application;
            Message = message;
        }

        /// <summary>Host side: the message shown.</summary>
        public StoredMessage Message { get; }

        /// <summary>Host side: the window's handle (GetOutlookWindowHandle gives it to the add-in).</summary>
        public IntPtr WindowHandle { get; set; }

        /// <summary>Host side: raised when the add-in closes the item shown, so the window goes.</summary>
        public event EventHandler Closed;

        public object CurrentItem {
            get { return _application.GetItem(Message); }
        }

        internal void OnClosed() {
            EventHandler handler = Closed;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
