namespace PellaLor.Enterprise.Toolbar.Outlook.Mailbox.Redemption {
    using PellaLor.Exchange.Platform.Exchange.Client.Redemption;

    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using PellaLor.Common.Interop.Win32;
    using PellaLor.Common.Diagnostics;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Net.Mail.Mime;
    using PellaLor.Common.Net.Mail.Mime.Mapi;
    using PellaLor.Common.Net.Mail;


    /// <summary>
    /// Factory methods/converters for Redemption objects.
    /// </summary>
    [ComVisible(false)]
    public static class RedemptionHelper {

        #region Convert

        /// <summary>
        /// Convert FolderTypes
        /// </summary>
        /// <param name="folderType">The folder type to be converted.</param>
        /// <returns>Converted folder type</returns>
        public static rdoDefaultFolders Convert(DefaultFolderTypeEnum folderType) {
            // Every DefaultFolderTypeEnum value needs its own case here. A value with no case
            // throws instead of mapping to a fallback folder.
            switch (folderType) {
                case DefaultFolderTypeEnum.Calendar:
                    return rdoDefaultFolders.rdoDefaultFolderCalendar;
                case DefaultFolderTypeEnum.Conflict:
                    return rdoDefaultFolders.rdoDefaultFolderConflicts;
                case DefaultFolderTypeEnum.Contact:
                    return rdoDefaultFolders.rdoDefaultFolderContacts;
                case DefaultFolderTypeEnum.DeletedItems:
                    return rdoDefaultFolders.rdoDefaultFolderDeletedItems;
                case DefaultFolderTypeEnum.Drafts:
                    return rdoDefaultFolders.rdoDefaultFolderDrafts;
                case DefaultFolderTypeEnum.Inbox:
                    return rdoDefaultFolders.rdoDefaultFolderInbox;
                case DefaultFolderTypeEnum.Journal:
                    return rdoDefaultFolders.rdoDefaultFolderJournal;
                case DefaultFolderTypeEnum.Junk:
                    return rdoDefaultFolders.rdoDefaultFolderJunk;
                case DefaultFolderTypeEnum.LocalFailures:
                    return rdoDefaultFolders.rdoDefaultFolderLocalFailures;
                case DefaultFolderTypeEnum.ManagedEmail:
                    return rdoDefaultFolders.rdoDefaultFolderManagedEmail;
                case DefaultFolderTypeEnum.Notes:
                    return rdoDefaultFolders.rdoDefaultFolderNotes;
                case DefaultFolderTypeEnum.Outbox:
                    return rdoDefaultFolders.rdoDefaultFolderOutbox;
                // The two public-folder values map to the matching public-folder locations.
                case DefaultFolderTypeEnum.PublicFoldersAllPublicFolders:
                    return rdoDefaultFolders.rdoDefaultFolderPublicFoldersAllPublicFolders;
                case DefaultFolderTypeEnum.PublicFoldersFavorites:
                    return rdoDefaultFolders.rdoDefaultFolderPublicFoldersFavorites;
                case DefaultFolderTypeEnum.RssSubscriptions:
                    return rdoDefaultFolders.rdoDefaultFolderRssFeeds;
                case DefaultFolderTypeEnum.SentMail:
                    return rdoDefaultFolders.rdoDefaultFolderSentMail;
                case DefaultFolderTypeEnum.ServerFailure:
                    return rdoDefaultFolders.rdoDefaultFolderServerFailures;
                case DefaultFolderTypeEnum.SuggestedContacts:
                    return rdoDefaultFolders.rdoDefaultFolderSuggestedContacts;
                case DefaultFolderTypeEnum.SyncIssues:
                    return rdoDefaultFolders.rdoDefaultFolderSyncIssues;
                case DefaultFolderTypeEnum.Tasks:
                    return rdoDefaultFolders.rdoDefaultFolderTasks;
                case DefaultFolderTypeEnum.ToDo:
                    return rdoDefaultFolders.rdoDefaultFolderToDo;
                default:
                    // Reached by any enum value without a case, including numbers cast into the
                    // enum. Callers get an ArgumentException, not a default folder.
                    throw new ArgumentException("Unknown type");
            }
        }

        /// <summary>
        /// Converts StoreType
        /// </summary>
        /// <param name="storeKind">The mailbox store kind.</param>
        /// <returns>Converted store type</returns>
        public static StoreTypeEnum Convert(TxStoreKind storeKind) {
            // Unlike the other two Convert overloads, this one never throws. Any kind without a
            // case, including a new one, becomes Unknown.
            switch (storeKind) {
                case TxStoreKind.olBCMStore:
                    return StoreTypeEnum.BCM;
                case TxStoreKind.olDelegateExchangeMailboxStore:
                    return StoreTypeEnum.DelegateExchangeMailbox;
                case TxStoreKind.olPrimaryExchangeMailboxStore:
                    return StoreTypeEnum.PrimaryExchangeMailbox;
                case TxStoreKind.olPSTAnsi:
                    return StoreTypeEnum.PstAnsi;
                case TxStoreKind.olPSTUnicode:
                    return StoreTypeEnum.PstUnicode;
                case TxStoreKind.olPublicFoldersStore:
                    return StoreTypeEnum.PublicFolders;
                // rdoWebStore is reported as EAS, not as a web or HTTP store.
                case TxStoreKind.rdoWebStore:
                    return StoreTypeEnum.EAS;
                case TxStoreKind.rdoHotmail:
                    return StoreTypeEnum.Hotmail;
                case TxStoreKind.rdoIMAP:
                    return StoreTypeEnum.IMAP;
                case TxStoreKind.olStoreUnknown:
                    return StoreTypeEnum.Unknown;
                default:
                    return StoreTypeEnum.Unknown;
            }
        }

        /// <summary>
        /// Converts AccountType.
        /// </summary>
        /// <param name="accountType">The account type.</param>
        /// <returns>Converted store type.</returns>
        public static AccountTypeEnum Convert(rdoAccountType accountType) {
            // A rdoAccountType with no case throws. Every account wrapper's AccountType getter
            // calls this, so a new account kind makes that getter throw ArgumentException.
            switch (accountType) {
                case rdoAccountType.rdoAccountTypeExchange:
                    return AccountTypeEnum.Exchange;
                case rdoAccountType.rdoAccountTypeHTTP:
                    return AccountTypeEnum.Http;
                case rdoAccountType.rdoAccountTypeIMAP:
                    return AccountTypeEnum.Imap;
                case rdoAccountType.rdoAccountTypeLDAP:
                    return AccountTypeEnum.Ldap;
                case rdoAccountType.rdoAccountTypeMAPI:
                    return AccountTypeEnum.Mapi;
                case rdoAccountType.rdoAccountTypeOther:
                    return AccountTypeEnum.Other;
                case rdoAccountType.rdoAccountTypePOP3:
                    return AccountTypeEnum.Pop3;
                case rdoAccountType.rdoAccountTypePST:
                    return AccountTypeEnum.PST;
                default:
                    throw new ArgumentException("Unknown type");
            }
        }

        #endregion

    }

    /// <summary>
    /// Represents Outlook Account object
    /// </summary>
    [ComVisible(false)]
    public sealed class WrappedRDOAccount : WrappedObject<IRDOAccount>, IAccount {

        /// <summary>
        /// Creates WrappedRDOAccount object
        /// </summary>
        /// <param name="account">The Redemption COM wrapper for the IRDOAccount object.</param>
        public WrappedRDOAccount(ComWrapper<IRDOAccount> account) : base(account) {
        }

        #region IAccount Members

        /// <summary>Specifies the display name of the account.</summary>
        /// <returns>The account name.</returns>
        public string Name {
            get { return this.BaseObject.Ptr.Name; }
        }

        /// <summary>Specifies the type of the account.</summary>
        /// <returns>An AccountType value that represents the account type.</returns>
        public AccountTypeEnum AccountType {
            // A new value is converted on every read; nothing is cached, so a change on the
            // underlying account shows up on the next read.
            get { return RedemptionHelper.Convert(this.BaseObject.Ptr.AccountType); }
        }

        #endregion
    }
    
    /// <summary>
    /// Represents BaseFolder object
    /// </summary>
    [ComVisible(false)]
    public sealed class WrappedRDOFolder : WrappedObject<RDOFolder>, IFolder {

        /// <summary>Returns a flag, if attempt to cast to interface type IRDOFolder has failed at some point
        /// as this causes E_NOINTERFACE  cast exception which is very expensive operation performance wise.</summary>
        private static bool _firstTimeCastFailure = true;
        
        /// <summary>
        /// Creates WrappedRDOFolder object
        /// </summary>
        /// <param name="folder">The Redemption COM wrapper for the RDOFolder object.</param>
        public WrappedRDOFolder(ComWrapper<RDOFolder> folder) : base(folder) {
        }

        #region IFolder Members

        /// <summary>The parent of folder</summary>
        /// <returns>IFolder, which returns the wrapped parent folder.</returns>
        public IFolder Parent {
            get {
                // A new wrapper is built on every read, so two reads give two separate objects,
                // each owned by the caller.
                return new WrappedRDOFolder(new ComWrapper<RDOFolder>(((IRDOFolder)this.BaseObject.Ptr).Parent));
            }
        }

        /// <summary>
        /// The name of the folder
        /// </summary>
        /// <returns>The folder name.</returns>
        public string Name {
            get {
                try {
                    RDOFolder folder = this.BaseObject.Ptr;
                    return ((IRDOFolder)folder).Name;
                }
                catch (Exception ex) {
                    // Two shapes of the same E_NOINTERFACE failure count as a failed cast: a
                    // COMException carrying HRESULT 0x80004002, or an InvalidCastException whose
                    // message ends with this exact text. Because && binds tighter than ||, each
                    // pair is tested on its own. Any other exception, including an
                    // InvalidCastException with different message text, takes the error branch.
                    if ((ex is System.Runtime.InteropServices.COMException) &&
                        (((System.Runtime.InteropServices.COMException)ex).ErrorCode == unchecked((int)0x80004002)) ||
                        ex is InvalidCastException && ex.Message.EndsWith("No such interface supported (Exception from HRESULT: 0x80004002 (E_NOINTERFACE)).", StringComparison.InvariantCulture)
                        ) {
                        // The flag is static, so the warning is written at most once per process
                        // for all folders, not once per folder. Nothing ever sets it back to true,
                        // so later cast failures return null without any trace.
                        if (_firstTimeCastFailure) {
                            TraceManager.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "WrappedRDOFolder.Name() :: Failed to cast COM object of type 'RDOFolder' to interface type 'IRDOFolder'");
                            _firstTimeCastFailure = false;
                        }
                    }
                    else {
                        // Unexpected failures are traced on every call, with the stack trace, and
                        // still end in a null name.
                        TraceManager.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "WrappedRDOFolder.Name() failed ; {0} ;\n{1}",
                            ex.Message, ex.StackTrace);
                    }
                }
                // Every failure path returns null, so callers must handle a null name rather than
                // expect an exception.
                return null;
            }
        }

        /// <summary>
        /// The EntryID of the folder.
        /// </summary>
        /// <returns>The folder EntryID.</returns>
        public string EntryID {
            // Unlike Name, a failed cast or COM error here reaches the caller.
            get { return ((IRDOFolder)this.BaseObject.Ptr).EntryID; }
        }

        /// <summary>Reopens the underlying folder with the cache mode turned off.</summary>        
        public void BypassCacheMode() {
            // The replacement is opened before anything is released, because EntryID, StoreID and
            // Session are all read through the current object. If GetFolderFromID throws,
            // BaseObject is left as it was. The flags value 0x210 is passed through unchanged.
            ComWrapper<RDOFolder> nonCachedFolder = new ComWrapper<RDOFolder>(((IRDOFolder)this.BaseObject.Ptr).Session.GetFolderFromID(((IRDOFolder)this.BaseObject.Ptr).EntryID, ((IRDOFolder)this.BaseObject.Ptr).StoreID, 0x210));
            // The old wrapper is disposed only after the new folder exists. Moving this line above
            // the call would leave nothing to read the IDs from.
            this.BaseObject.Dispose();
            // From here on every member of this instance works on the reopened folder; wrappers
            // already handed out by Parent or Folders still hold their own objects.
            this.BaseObject = nonCachedFolder;

        }

        /// <summary>Gets the folder collection contained in the folder.</summary>
        /// <returns>The collection of folders in the store object. This collection can contain public, mailbox and IMAP folders.
        /// Each folder in the list will be WrappedRDOFolder objects.</returns>
        public List<IFolder> Folders {
            get {
                // Folders is fetched twice, once here for Count as the list capacity and again for
                // the loop. An empty folder gives an empty list, never null.
                List<IFolder> ret = new List<IFolder>(((IRDOFolders)((IRDOFolder)this.BaseObject.Ptr).Folders).Count);
                foreach (RDOFolder folder in ((IRDOFolders)((IRDOFolder)this.BaseObject.Ptr).Folders)) {
                    // Each child gets its own ComWrapper, and the returned wrappers belong to the
                    // caller; this object keeps no reference to them.
                    ret.Add(new WrappedRDOFolder(new ComWrapper<RDOFolder>(folder)));
                }
                return ret;
            }
        }

        /// <summary>
        /// Gets IS PublicFolderMailEnabled status of a public folder.
        /// </summary>
        public TriState IsPublicFolderMailEnabled {
            get {
                // Only a bool value is trusted. A null result or any other type becomes Unknown
                // rather than False, so callers must treat Unknown as its own case.
                object v = ((IRDOFolder)this.BaseObject.Ptr).get_Fields(MapiPropertyTypeEnum.PidTagPublicFolderProxyRequired.FullPropertyValue);
                if (v != null && v is bool) {
                    if ((bool)v == false) {
                        return TriState.False;
                    }
                    else {
                        return TriState.True;
                    }
                }
                return TriState.Unknown;
            }
        }

        /// <summary>
        /// Gets IS SystemFolder status of a public folder.
        /// </summary>
        public TriState IsSystemFolder {
            get {
                // Same three-way rule as IsPublicFolderMailEnabled: true gives True, false gives
                // False, and anything else gives Unknown.
                object v = ((IRDOFolder)this.BaseObject.Ptr).get_Fields(MapiPropertyTypeEnum.PidTagAttributeSystem.FullPropertyValue);
                if(v != null && v is bool) {
                    if((bool)v == false) {
                        return TriState.False;
                    } else {
                        return TriState.True;
                    }
                }
                return TriState.Unknown;
            }
        }

        /// <summary>
        /// Gets PublicFolderAddressBookEntryId status of a public folder.
        /// </summary>
        public string PublicFolderAddressBookEntryId {
            get {
                MAPIUtils mapiutils = null;
                try {
                    object v = ((IRDOFolder)this.BaseObject.Ptr).get_Fields(MapiPropertyTypeEnum.PidTagAddressBookEntryId.FullPropertyValue);
                    // Only an object[] value is converted; any other value, including null, falls
                    // through to the null return without being traced.
                    if (v != null && v is object[]) {
                        mapiutils = RedemptionLoader.new_MAPIUtils();
                        // The return value is taken before the finally block runs, so the
                        // MAPIUtils instance is released on success, on exception and on the
                        // non-array path alike.
                        string s = mapiutils.HrArrayToString(v);
                        return s; 
                    }

                }
                catch (Exception ex) {
                    TraceManager.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "WrappedRDOFolder.GetPublicFolderAddressBookEntryId() failed ; {0} ;\n{1}",
                        ex.Message, ex.StackTrace);
                } finally {
                    // mapiutils stays null unless the array branch was reached, so this check
                    // keeps Marshal.ReleaseComObject from being called with null.
                    if (mapiutils != null && Marshal.IsComObject(mapiutils)) {
                        Marshal.ReleaseComObject(mapiutils);
                        mapiutils = null;
                    }                    
                }           
                // Null covers both a missing or non-array value and a traced exception; callers
                // cannot tell the two apart.
                return null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Represents http mail account in Outlook
    /// </summary>
    [ComVisible(false)]
    public sealed class WrappedRDOHTTPAccount : WrappedObject<IRDOHTTPAccount>, IAccount, IHTTPAccount {

        /// <summary>
        /// Creates WrappedRDOHTTPAccount object
        /// </summary>
        /// <param name="account">The Redemption COM wrapper for the IRDOHTTPAccount object.</param>
        public WrappedRDOHTTPAccount(ComWrapper<IRDOHTTPAccount> account) : base(account) {
        }

        #region IHTTPAccount Members

        /// <summary>Specifies the display name of the account.</summary>
        /// <returns>The account name.</returns>
        public string Name {
            get { return this.BaseObject.Ptr.Name; }
        }

        /// <summary>Specifies the type of the account.</summary>
        /// <returns>An AccountType value that represents the account type.</returns>
        public AccountTypeEnum AccountType {
            get { return RedemptionHelper.Convert(this.BaseObject.Ptr.AccountType); }
        }

        /// <summary>Gets the SMTP protocol e-mail address for the account.</summary>
        /// <returns>An SMTP e-mail address.</returns>
        public string SmtpAddress {
            get { return this.BaseObject.Ptr.SMTPAddress; }
        }

        /// <summary>
        /// Gets store
        /// </summary>
        public IStore Store {
            get {
                // A new RDOStore wrapper is created on each read and owned by the caller; repeated
                // reads do not share one object.
                return new WrappedRDOStore(new ComWrapper<RDOStore>(this.BaseObject.Ptr.Store));
            }
        }

        #endregion

    }

    /// <summary>
    /// Represents imap account in Outlook
    /// </summary>
    [ComVisible(false)]
    public sealed class WrappedRDOIMAPAccount : WrappedObject<IRDOIMAPAccount>, IAccount, IIMAPAccount {

        /// <summary>
        /// Creates WrappedRDOIMAPAccount object
        /// </summary>
        /// <param name="account">The Redemption COM wrapper for the IRDOIMAPAccount object.</param>
        public WrappedRDOIMAPAccount(ComWrapper<IRDOIMAPAccount> account) : base(account) {
        }

        #region IIMAPAccount Members

        /// <summary>Specifies the display name of the account.</summary>
        /// <returns>The account name.</returns>
        public string Name {
            get { return this.BaseObject.Ptr.Name; }
        }

        /// <summary>Specifies the type of the account.</summary>
        /// <returns>An AccountType value that represents the account type.</returns>
        public AccountTypeEnum AccountType {
            get { return RedemptionHelper.Convert(this.BaseObject.Ptr.AccountType); }
        }

        /// <summary>Gets the SMTP protocol e-mail address for the account.</summary>
        /// <returns>An SMTP e-mail address.</returns>
        public string SmtpAddress {
            get { return this.BaseObject.Ptr.SMTPAddress; }
        }

        /// <summary>
        /// Gets store
        /// </summary>
        public IStore Store {
            get {
                // As in the HTTP account, each read gives the caller a new store wrapper to own.
                return new WrappedRDOStore(new ComWrapper<RDOStore>(this.BaseObject.Ptr.Store));
            }
        }

        #endregion

    }

    /// <summary>
    /// Represents ldap mail account in Outlook
    /// </summary>
    [ComVisible(false)]
    public sealed class WrappedRDOLDAPAccount : WrappedObject<IRDOLDAPAccount>, IAccount, ILDAPAccount, IMAPIAccount {

        /// <summary>
        /// Creates WrappedRDOLDAPAccount object
        /// </summary>
        /// <param name="account">The Redemption COM wrapper for the IRDOLDAPAccount object.</param>
        public WrappedRDOLDAPAccount(ComWrapper<IRDOLDAPAccount> account) : base(account) {
        }

        #region ILDAPAccount Members

        /// <summary>Specifies the display name of the account.</summary>
        /// <returns>The account name.</returns>
        public string Name {
            get { return this.BaseObject.Ptr.Name; }
        }

        /// <summary>Specifies the type of the account.</summary>
        /// <returns>An AccountType value that represents the account type.</returns>
        public AccountTypeEnum AccountType {
            get { return RedemptionHelper.Convert(this.BaseObject.Ptr.AccountType); }
        }

        #endregion

    }

    /// <summary>
    /// Represents generic mapi account in Outlook
    /// </summary>
    [ComVisible(false)]
    public sealed class WrappedRDOMAPIAccount : WrappedObject<IRDOMAPIAccount>, IAccount, IMAPIAccount {

        /// <summary>
        /// Creates WrappedRDOMAPIAccount object
        /// </summary>
        /// <param name="account">The Redemption COM wrapper for the IRDOMAPIAccount object.</param>
        public WrappedRDOMAPIAccount(ComWrapper<IRDOMAPIAccount> account) : base(account) {
        }

        #region IMAPIAccount Members

        /// <summary>Specifies the display name of the account.</summary>
        /// <returns>The account name.</returns>
        public string Name {
            get { return this.BaseObject.Ptr.Name; }
        }

        /// <summary>Specifies the type of the account.</summary>
        /// <returns>An AccountType value that represents the account type.</returns>
        public AccountTypeEnum AccountType {
            get { return RedemptionHelper.Convert(this.BaseObject.Ptr.AccountType); }
        }

        #endregion
    }

    /// <summary>
    /// Represents pop3 mail account in Outlook
    /// </summary>
    [ComVisible(false)]
    public sealed class WrappedRDOPOP3Account : WrappedObject<IRDOPOP3Account>, IAccount, IPOP3Account {

        /// <summary>
        /// Creates WrappedRDOPOP3Account object
        /// </summary>
        /// <param name="account">The Redemption COM wrapper for the IRDOPOP3Account object.</param>
        public WrappedRDOPOP3Account(ComWrapper<IRDOPOP3Account> account) : base(account) {
        }

        #region IPOP3Account Members

        /// <summary>Specifies the display name of the account.</summary>
        /// <returns>The account name.</returns>
        public string Name {
            get { return this.BaseObject.Ptr.Name; }
        }

        /// <summary>Specifies the type of the account.</summary>
        /// <returns>An AccountType value that represents the account type.</returns>
        public AccountTypeEnum AccountType {
            get { return RedemptionHelper.Convert(this.BaseObject.Ptr.AccountType); }
        }

        /// <summary>Gets the SMTP protocol e-mail address for the account.</summary>
        /// <returns>An SMTP e-mail address.</returns>
        public string SmtpAddress {
            get { return this.BaseObject.Ptr.SMTPAddress; }
        }

        /// <summary>
        /// Gets store
        /// </summary>
        public IStore DeliverToStore {
            get {
                // DeliverToStore is wrapped afresh on every read, like Store on the other account
                // wrappers.
                return new WrappedRDOStore(new ComWrapper<RDOStore>(this.BaseObject.Ptr.DeliverToStore));
            }
        }

        #endregion

    }

    /// <summary>
    /// Represents pst account in Outlook
    /// </summary>
    [ComVisible(false)]
    public sealed class WrappedRDOPSTAccount : WrappedObject<IRDOPSTAccount>, IAccount, IPSTAccount {

        /// <summary>
        /// Creates WrappedRDOPSTAccount object
        /// </summary>
        /// <param name="account">The Redemption COM wrapper for the IRDOPSTAccount object.</param>
        public WrappedRDOPSTAccount(ComWrapper<IRDOPSTAccount> account) : base(account) {
        }

        #region IPSTAccount Members

        /// <summary>Specifies the display name of the account.</summary>
        /// <returns>The account name.</returns>
        public string Name {
            get { return this.BaseObject.Ptr.Name; }
        }

        /// <summary>Specifies the type of the account.</summary>
        /// <returns>An AccountType value that represents the account type.</returns>
        public AccountTypeEnum AccountType {
            get { return RedemptionHelper.Convert(this.BaseObject.Ptr.AccountType); }
        }

        #endregion

    }

}
