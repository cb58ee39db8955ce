/*
 * Adapts a Redemption RDO session to the ISession interface, so callers work with interface types
 * rather than raw COM objects. Each store and account in the session's 1-based collections is put
 * in its own ComWrapper and then in a Wrapped* class. Stores and Accounts build a new array of new
 * wrappers on every read. On explicit disposal the session may be logged off, and this happens
 * before the base class releases the underlying wrapper.
 */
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
        public IStore[] Stores {
            get {
                // The temporary collection wrapper is disposed when the using block ends, after
                // each store has been given its own ComWrapper.
                using (ComWrapper<RDOStores> rdoStores = new ComWrapper<RDOStores>(((IRDOSession)(BaseObject.Ptr)).Stores)) {
                    int storeCount = ((iRDOStores)rdoStores.Ptr).Count;
                    IStore[] arrStores = new IStore[storeCount];
                    int index = 0;
                    while (index != storeCount) {
                        // C# evaluates operands left to right, so the array slot is fixed before
                        // ++index runs. Slot 0 gets Item(1), slot 1 gets Item(2), and the loop
                        // stops when index reaches storeCount; with no stores the array is empty.
                        // Missing.Value fills the optional second argument.
                        arrStores[index] = new WrappedRDOStore(new ComWrapper<RDOStore>(((iRDOStores)rdoStores.Ptr).Item(++index, Missing.Value)));
                    }
                    return arrStores;
                }
            }
        }
        /// <summary>
        /// Builds one account wrapper per entry in the session's account collection, each of the
        /// wrapper class that matches the account's type.
        /// </summary>
        public IAccount[] Accounts {
            get {
                using (ComWrapper<RDOAccounts> rdoAccounts = new ComWrapper<RDOAccounts>(((IRDOSession)(BaseObject.Ptr)).Accounts)) {
                    int accountCount = rdoAccounts.Ptr.Count;
                    IAccount[] arrAccounts = new IAccount[accountCount];
                    for (int index = 0; index != accountCount; index++) {
                        // The collection is 1-based, as the store collection is.
                        arrAccounts[index] = Wrap(rdoAccounts.Ptr.Item(index + 1));
                    }
                    return arrAccounts;
                }
            }
        }
        /// <summary>
        /// Picks the wrapper class from AccountType and casts the same COM object to the matching
        /// typed interface; any other or newer account type falls to the generic WrappedRDOAccount.
        /// </summary>
        private static IAccount Wrap(IRDOAccount account) {
            switch (account.AccountType) {
                case rdoAccountType.rdoAccountTypePOP3:
                    return new WrappedRDOPOP3Account(new ComWrapper<IRDOPOP3Account>((IRDOPOP3Account)account));
                case rdoAccountType.rdoAccountTypeIMAP:
                    return new WrappedRDOIMAPAccount(new ComWrapper<IRDOIMAPAccount>((IRDOIMAPAccount)account));
                case rdoAccountType.rdoAccountTypeHTTP:
                    return new WrappedRDOHTTPAccount(new ComWrapper<IRDOHTTPAccount>((IRDOHTTPAccount)account));
                case rdoAccountType.rdoAccountTypeLDAP:
                    return new WrappedRDOLDAPAccount(new ComWrapper<IRDOLDAPAccount>((IRDOLDAPAccount)account));
                case rdoAccountType.rdoAccountTypeMAPI:
                    return new WrappedRDOMAPIAccount(new ComWrapper<IRDOMAPIAccount>((IRDOMAPIAccount)account));
                case rdoAccountType.rdoAccountTypePST:
                    return new WrappedRDOPSTAccount(new ComWrapper<IRDOPSTAccount>((IRDOPSTAccount)account));
                default:
                    return new WrappedRDOAccount(new ComWrapper<IRDOAccount>(account));
            }
        }
        /// <summary>
        /// Returned as the raw Redemption object, without the ComWrapper used for stores and
        /// accounts.
        /// </summary>
        public RDOAddressBook AddressBook {
            get {
                return ((IRDOSession)BaseObject.Ptr).AddressBook;
            }
        }
        /// <summary>
        /// Resolves an entry ID through the session's store collection and wraps the result the
        /// same way as an entry of Stores.
        /// </summary>
        public IStore GetStoreFromID(string storeEntryId) {
            return new WrappedRDOStore(new ComWrapper<RDOStore>(((iRDOStores)((IRDOSession)BaseObject.Ptr).Stores).GetStoreFromID(storeEntryId, Missing.Value)));
        }
        #endregion
        #region WrappedObject Override(s)
        protected override void Dispose(bool disposing) {
            // Logoff runs only on explicit disposal, when the wrapper's ReferenceCount is exactly
            // 1 and the session is still logged on. It must come before base.Dispose, which
            // disposes BaseObject and sets it to null.
            if (disposing && BaseObject.ReferenceCount == 1L && ((IRDOSession)BaseObject.Ptr).LoggedOn) {
                ((IRDOSession)BaseObject.Ptr).Logoff();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
