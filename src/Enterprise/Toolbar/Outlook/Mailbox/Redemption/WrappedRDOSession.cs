using System.Reflection;
using PellaLor.Exchange.Platform.Exchange.Client.Redemption;
using PellaLor.Common.Interop.Win32;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Enterprise.Toolbar.Outlook.Mailbox.Redemption {
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class WrappedRDOSession
        : WrappedObject<RDOSession>, ISession {
        #region Constructor(s)
        public WrappedRDOSession(ComWrapper<RDOSession> session)
            : base(session) {

        }
        #endregion
        #region ISession implementation
        /// <summary>
        /// Builds one store wrapper per entry in the session's store collection. An empty
        /// collection gives an empty array, not null. Each element owns its own COM wrapper, so the
        /// caller disposes them.
        /// </summary>
        public IStore[] Stores {
            get {
                using (ComWrapper<RDOStores> rdoStores = new ComWrapper<RDOStores>(((IRDOSession)(BaseObject.Ptr)).Stores)) {
                    int storeCount = ((iRDOStores)rdoStores.Ptr).Count;
                    IStore[] arrStores = new IStore[storeCount];
                    int index = 0;
                    while (index != storeCount) {
                        // The collection is 1-based: the pre-increment passes 1..Count while
                        // writing slots 0..Count-1. With Count = 3, slot 0 gets Item(1) and slot 2
                        // gets Item(3).
                        arrStores[index] = new WrappedRDOStore(new ComWrapper<RDOStore>(((iRDOStores)rdoStores.Ptr).Item(++index, Missing.Value)));
                    }
                    return arrStores;
                }
            }
        }
        public RDOAddressBook AddressBook {
            get {
                return ((IRDOSession)BaseObject.Ptr).AddressBook;
            }
        }
        public IStore GetStoreFromID(string storeEntryId) {
            // The Stores collection fetched here is not wrapped, unlike in Stores above.
            return new WrappedRDOStore(new ComWrapper<RDOStore>(((iRDOStores)((IRDOSession)BaseObject.Ptr).Stores).GetStoreFromID(storeEntryId, Missing.Value)));
        }
        #endregion
        #region WrappedObject Override(s)
        protected override void Dispose(bool disposing) {
            // Logs off only when this wrapper holds the last reference, so disposing one of
            // several wrappers sharing a session leaves it logged on for the others.
            if (disposing && BaseObject.ReferenceCount == 1L && ((IRDOSession)BaseObject.Ptr).LoggedOn) {
                ((IRDOSession)BaseObject.Ptr).Logoff();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
