/*
 * Adapts a Redemption store to IStore by reading its entry ID, name, default flag and kind. Each
 * call that returns a folder wraps it in a new WrappedRDOFolder. When reading the name fails with
 * MAPI_E_FAILONEPROVIDER, Name returns the fixed text "Not allowed to read store name".
 * UserHasStoreAccess compares against that exact text, so the two literals must stay identical. A
 * static list shared by all instances makes sure each store's name-read failure is traced only
 * once per application domain.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;
using PellaLor.Exchange.Platform.Exchange.Client.Redemption;
using PellaLor.Common.Interop.Win32;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Enterprise.Toolbar.Outlook.Mailbox.Redemption {
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed partial class WrappedRDOStore
        : WrappedObject<RDOStore>, IStore {
        #region Constructor(s)
        public WrappedRDOStore(ComWrapper<RDOStore> store)
            : base(store) {

        }
        #endregion
        #region Attribute(s)
        /// <summary>
        /// Holds the entry IDs of stores whose name-read failure has already been traced; the list
        /// only grows and is shared by every instance.
        /// </summary>
        private static readonly List<string> FirstTimeLoadFailure = new List<string>(0);
        #endregion
        #region IStore implementation
        public string StoreID {
            get {
                return ((IRDOStore)BaseObject.Ptr).EntryID;
            }
        }
        public TriState IsDefault {
            get {
                return ((IRDOStore)BaseObject.Ptr).Default ? TriState.True : TriState.False;
            }
        }
        public string Name {
            get {
                // Read before the try, so a failure while fetching the entry ID is not turned into
                // the placeholder and goes straight to the caller.
                string storeId = ((IRDOStore)BaseObject.Ptr).EntryID;
                try {
                    return ((IRDOStore)BaseObject.Ptr).Name;
                } catch (COMException coex) {
                    // Only this error is mapped to the placeholder text. The ID is recorded so
                    // that later failures for the same store return quietly, without another
                    // trace.
                    if (coex.ErrorCode == unchecked((int)0x8004011D)) { //MAPI_E_FAILONEPROVIDER
                        if (FirstTimeLoadFailure.Contains(storeId) == false) {
                            FirstTimeLoadFailure.Add(storeId);
                            TraceManager.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "WrappedRDOStore.Name() ; Failed to load mailbox store with identification = \"{0}\". ; COMException ; {1}", storeId, coex.Message);
                        }
                        return "Not allowed to read store name";
                    }
                    // Any other COM error is rethrown unchanged.
                    throw;
                }
            }
        }
        public bool UserHasStoreAccess {
            get {
                // Starts as placeholder text so the trace messages still show something if reading
                // StoreID itself throws.
                string storeId = "UNKNOWN STORE ID";
                try {
                    storeId = this.StoreID;
                    // Name already turns a failed name read into this text, so the catch below
                    // sees only entry-ID read errors and the errors Name rethrows.
                    if (this.Name == "Not allowed to read store name") {
                        return false;
                    }
                } catch (COMException coex) {
                    // Each of the three listed codes is logged as a warning and gives false; the
                    // third one is labelled ERROR_BAD_EXE_FORMAT in its trace text.
                    if (coex.ErrorCode == unchecked((int)0x8004011D)) { //MAPI_E_FAILONEPROVIDER
                        TraceManager.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "WrappedRDOStore.UserHasStoreAccess() ; Failed to load mailbox store with identification = \"{0}\". ; COMException MAPI_E_FAILONEPROVIDER ; {1}", storeId, coex.Message);
                        return false;
                    } else if (coex.ErrorCode == unchecked((int)0x8004011C)) { //MAPI_E_UNCONFIGURED
                        TraceManager.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "WrappedRDOStore.UserHasStoreAccess() ; Failed to load mailbox store with identification = \"{0}\". ; COMException MAPI_E_UNCONFIGURED ; {1}", storeId, coex.Message);
                        return false;
                    } else if (coex.ErrorCode == unchecked((int)0x800700C1)) {
                        TraceManager.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "WrappedRDOStore.UserHasStoreAccess() ; Failed to load mailbox store with identification = \"{0}\". ; COMException ERROR_BAD_EXE_FORMAT ; {1}", storeId, coex.Message);
                        return false;
                    }
                    // Any other COM error propagates; exceptions that are not COMExceptions are
                    // never caught here.
                    throw;
                }
                return true;
            }
        }
        public bool IsExchange {
            get {
                // A type test on the underlying COM object; it is true only when that object is an
                // Exchange mailbox store.
                return ((RDOStore)BaseObject.Ptr) is RDOExchangeMailboxStore;
            }
        }
        public StoreTypeEnum StoreType {
            get {
                return RedemptionHelper.Convert(((IRDOStore)BaseObject.Ptr).StoreKind);
            }
        }
        /// <summary>
        /// RedemptionHelper.Convert maps this layer's enum to Redemption's; every call makes a new
        /// folder wrapper.
        /// </summary>
        public IFolder GetDefaultFolder(DefaultFolderTypeEnum folderType) {
            return new WrappedRDOFolder(new ComWrapper<RDOFolder>(((IRDOStore)BaseObject.Ptr).GetDefaultFolder(RedemptionHelper.Convert(folderType))));
        }
        public IFolder GetFolderFromId(string entryId) {
            return new WrappedRDOFolder(new ComWrapper<RDOFolder>(((IRDOStore)BaseObject.Ptr).GetFolderFromID(entryId, Missing.Value)));
        }
        public bool UserHasDelegatedAccess {
            get {
                // True for any owner address other than the fixed text that marks an unreadable
                // one, and that includes null or empty.
                return (OwnerSMTPAddress != "Not allowed to read SMTP address");
            }
        }
        public IFolder IPMRootFolder {
            get {
                return new WrappedRDOFolder(new ComWrapper<RDOFolder>(((IRDOStore)BaseObject.Ptr).IPMRootFolder));
            }
        }
        #endregion
    }
}
