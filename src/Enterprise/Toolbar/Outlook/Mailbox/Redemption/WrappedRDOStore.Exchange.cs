using System;
using System.Runtime.InteropServices;
using PellaLor.Exchange.Platform.Exchange.Client.Redemption;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Enterprise.Toolbar.Outlook.Mailbox.Redemption {
    public sealed partial class WrappedRDOStore {
        #region Exchange store members
        /// <summary>
        /// Unknown for a store that is not an Exchange mailbox store.
        /// </summary>
        public TriState IsCached {
            get {
                RDOExchangeMailboxStore exchangeStore = BaseObject.Ptr as RDOExchangeMailboxStore;
                if (exchangeStore == null) {
                    return TriState.Unknown;
                }
                return exchangeStore.IsCached ? TriState.True : TriState.False;
            }
            set {
                RDOExchangeMailboxStore exchangeStore = BaseObject.Ptr as RDOExchangeMailboxStore;
                if (exchangeStore != null && value != TriState.Unknown) {
                    exchangeStore.IsCached = (value == TriState.True);
                }
            }
        }
        /// <summary>
        /// The SMTP address of the mailbox owner, empty for a store that is not an Exchange
        /// mailbox store. When the owner cannot be read, the sentinel text that
        /// UserHasDelegatedAccess tests is returned.
        /// </summary>
        public string OwnerSMTPAddress {
            get {
                RDOExchangeMailboxStore exchangeStore = BaseObject.Ptr as RDOExchangeMailboxStore;
                if (exchangeStore == null) {
                    return string.Empty;
                }
                try {
                    return exchangeStore.Owner.SMTPAddress;
                } catch (COMException coex) {
                    TraceManager.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "WrappedRDOStore.OwnerSMTPAddress() ; Failed to read the owner of mailbox store with identification = \"{0}\". ; COMException ; {1}", StoreID, coex.Message);
                    // Must match the literal tested in UserHasDelegatedAccess.
                    return "Not allowed to read SMTP address";
                }
            }
        }
        public string ServerName {
            get {
                RDOExchangeMailboxStore exchangeStore = BaseObject.Ptr as RDOExchangeMailboxStore;
                return exchangeStore == null ? string.Empty : exchangeStore.ServerName;
            }
        }
        public string ServerDN {
            get {
                RDOExchangeMailboxStore exchangeStore = BaseObject.Ptr as RDOExchangeMailboxStore;
                return exchangeStore == null ? string.Empty : exchangeStore.ServerDN;
            }
        }
        #endregion
    }
}
