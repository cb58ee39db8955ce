using System;
using System.Diagnostics;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Exchange.Toolbar.Outlook.Mailbox.Redemption
{
    internal partial class RedemptionEventHandler
    {
        private bool _listening;

        /// <summary>
        /// Remembers the watched store's Inbox and subscribes to the store's new-message event.
        /// Returns false when there is no session or store to watch.
        /// </summary>
        public bool BeginListening()
        {
            if (_session == null || _store == null)
            {
                return false;
            }

            try
            {
                if (!_listening)
                {
                    _inboxFolderEntryID = GetInboxFolderEntryId(_store);
                    _store.BaseObject.Ptr.OnMessageCreatedEx += Store_OnMessageCreatedEx;
                    _listening = true;
                }
                return true;
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionEventHandler.BeginListening() ; Failed to listen to the mailbox store ; {0}", ex.Message);
                return false;
            }
        }

        public void EndListening()
        {
            if (_listening && _store != null)
            {
                _store.BaseObject.Ptr.OnMessageCreatedEx -= Store_OnMessageCreatedEx;
            }
            _listening = false;
        }
    }
}
