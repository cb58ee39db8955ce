/*
 * Builds and serves the add-in's view of the Outlook profile's mail stores using Redemption RDO
 * objects, and moves mails for the block and unblock actions. LoadMailboxStores opens its own
 * session, enumerates the accessible stores and records, per store id and type, the SMTP addresses
 * that belong to it. For public folder stores it walks the folder tree breadth-first and
 * blacklists folders that are slow to answer. GetCachedMailboxStores holds those records in the
 * toolbar environment's cache, and the lookup methods read from that cache. The block and unblock
 * methods fetch mails by entry id, move them, and return one information record per mail. The
 * Outlook-folder helpers read MAPI properties through a Redemption MAPIFolder wrapper and climb
 * the parent chain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using System.Runtime.InteropServices;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Interop.Win32;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail.Mime.Mapi;
using PellaLor.Common.Platform;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls;
using PellaLor.Common.Threading;
using PellaLor.Enterprise.Toolbar.Outlook;
using PellaLor.Enterprise.Toolbar.Outlook.Mailbox;
using PellaLor.Enterprise.Toolbar.Outlook.Mailbox.Redemption;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;

using PellaLor.Exchange.Platform.Exchange.Client.Redemption;

using RedemptionMAPIFolder = PellaLor.Exchange.Platform.Exchange.Client.Redemption.MAPIFolder;

namespace PellaLor.Exchange.Toolbar.Outlook.Mailbox.Redemption
{
    /// <summary>
    /// Sessions that this class opens through GetSession are disposed by the method that opened
    /// them. Sessions passed in by a caller stay owned by that caller. Each COM object fetched
    /// inside a method is released in that method's finally block.
    /// </summary>
    [ComVisible(false)]
    internal sealed class RedemptionProvider : ExDisposable, IMailboxProvider
    {
        /// <summary>
        /// Supplies the Outlook profile name for GetSession and the simulated Send/Receive click,
        /// and is handed to every RedemptionEventHandler. It is set to null by Dispose(true).
        /// </summary>
        private IAddinModule _addinModule;

        /// <summary>
        /// Being private, this constructor leaves the internal one as the only way to build an
        /// instance from outside the class.
        /// </summary>
        private RedemptionProvider() {}

        /// <summary>
        /// The module is stored without a null check; its members are first used when GetSession or
        /// SendConfigurationMail_v2 runs.
        /// </summary>
        internal RedemptionProvider(IAddinModule addinModule) {
            _addinModule = addinModule;
        }

        #region Constants

        /// <summary>
        /// A property-tag name in the MAPI proptag namespace for the Internet message id, typed as
        /// an 8-bit string. It is passed to get_Fields to read that id from a mail before or after
        /// it is moved.
        /// </summary>
        private static readonly string PropInternetMessageIdA = "http://schemas.microsoft.com/mapi/proptag/" + MapiPropertyTypeEnum.PidTagInternetMessageId.ToMapiHex(MapiDataTypeEnum.PtypString8);
        /// <summary>
        /// A property-tag name for the search key, using the default type of ToMapiHex. The value
        /// comes back from get_Fields as an object array and is turned into bytes by
        /// ConvertMapiObjectArrayToByteArray.
        /// </summary>
        private static readonly string PidTagSearchKey = "http://schemas.microsoft.com/mapi/proptag/" + MapiPropertyTypeEnum.PidTagSearchKey.ToMapiHex();

        #endregion

        /// <summary>
        /// Reports the file version of whichever Redemption DLL matches the process bitness: the
        /// 64-bit path in 64-bit mode, otherwise the 32-bit path.
        /// </summary>
        public string ProviderVersionDetails {
            get {
                return ("SEMOTREM v" + FileHelper.FileVersion(EnvironmentEx.Is64BitMode ? RedemptionLoader.DllLocation64Bit : RedemptionLoader.DllLocation32Bit));
            }
        }
        
        #region IMailboxProvider Members

        /// <summary>
        /// Chooses the address source by store type. For Exchange mailboxes it uses a configured
        /// override address, and falls back to the store owner's address. For ANSI and Unicode PST
        /// files it uses the address of the matching account. For public folders it runs the folder
        /// walk, which replaces both out lists. Any other store type gets two empty lists. The
        /// public-folder entry id list is filled only for public folder stores.
        /// </summary>
        public void GetSmtpAddressList(ISession session, Enterprise.Toolbar.Outlook.Mailbox.IStore store, out List<string> smtpAddressList, out List<string> publicFolderEntryIdList) {
            smtpAddressList = new List<string>(1);
            publicFolderEntryIdList = new List<string>(0);

            StoreTypeEnum storeType = store.StoreType;

            if (storeType == StoreTypeEnum.PrimaryExchangeMailbox || storeType == StoreTypeEnum.DelegateExchangeMailbox) {
                try {
                    string exchangeStoreId = store.StoreID;

                    // The override is looked up by the Exchange store id. An empty or null
                    // override means the owner address is used.
                    string smtpAddress = AddinConfiguration.GetOverrideSmtpAddress(exchangeStoreId, true);
                    if (String.IsNullOrEmpty(smtpAddress)) {
                        smtpAddressList.Add(store.OwnerSMTPAddress);
                    } else {
                        smtpAddressList.Add(smtpAddress);
                    }
                } catch(COMException exception) {
                    // Only this one COM error code is swallowed, which leaves the address list
                    // empty. Any other COM error propagates; LoadMailboxStores catches it and
                    // leaves that store out.
                    if (exception.ErrorCode != unchecked((int)0x80040115) /*-2147221227*/) {
                        throw;
                    }
                }
            } else if (storeType == StoreTypeEnum.PstAnsi || storeType == StoreTypeEnum.PstUnicode) {
                // A null result from the account search leaves the list empty, so the store is
                // still recorded, but with no address.
                string smtpAddress = GetSimpleSmtpAddress(session, store);

                if (!String.IsNullOrEmpty(smtpAddress)) {
                    smtpAddressList.Add(smtpAddress);
                    return;
                }
            } else if (storeType == StoreTypeEnum.PublicFolders) {
                // Both out lists allocated at the top are replaced by the ones this call creates.
                GetPublicFolderSmtpAddressAndEntryIdList(session, store, out smtpAddressList, out publicFolderEntryIdList);
            }
        }

        /// <summary>
        /// Starts the breadth-first walk. The IPM root is processed with firstCall set to true, so
        /// the root is entered even if it is flagged as a system folder. The queue of sub-folder
        /// entry ids is then drained, and each folder is opened by id, processed and disposed. Both
        /// lists are created at the start and shared by every step, so an exception part-way
        /// through still returns whatever was collected before it.
        /// </summary>
        private static void GetPublicFolderSmtpAddressAndEntryIdList(ISession session, Enterprise.Toolbar.Outlook.Mailbox.IStore store, out List<string> smtpAddressList, out List<string> entryIdList) {
            smtpAddressList = new List<string>(0);
            entryIdList = new List<string>(0);

            // When public folders are disabled in configuration, the root is never opened and both
            // lists stay empty.
            if(AddinConfiguration.GetDisablePublicFolders()) {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Warning, 0, "RedemptionProvider.GetPublicFolderSmtpAddressAndEntryIdList() :: Bypassed all public folders because they are forcefully disabled in Windows Registry");
                return;
            }

            IFolder publicFolder = null;
            try {
                publicFolder = store.IPMRootFolder;

                if (publicFolder != null) {
                    // A queue of entry ids replaces recursion. The walk depth therefore does not
                    // grow the call stack, and this method holds at most one folder open at a
                    // time.
                    Queue<string> subFolderEntryIDs = new Queue<string>();

                    GetPublicFolderSmtpAddressAndEntryIdList(session, publicFolder, smtpAddressList, entryIdList, true, subFolderEntryIDs);
                    // The root is disposed and nulled before the loop, so it is not held while the
                    // loop runs and the outer finally does not dispose it a second time.
                    publicFolder.Dispose();
                    publicFolder = null;

                    while(subFolderEntryIDs.Count != 0) {
                        string subFolderEntryID = subFolderEntryIDs.Dequeue();
                        try {
                            // Any entry id whose folder cannot be opened returns null and is
                            // simply skipped. The inner finally disposes each opened folder before
                            // the next id is dequeued.
                            publicFolder = store.GetFolderFromId(subFolderEntryID);

                            if(publicFolder != null) {
                                GetPublicFolderSmtpAddressAndEntryIdList(session, publicFolder, smtpAddressList, entryIdList, false, subFolderEntryIDs);
                            }
                        } finally {
                            if(publicFolder != null) {
                                publicFolder.Dispose();
                                publicFolder = null;
                            }
                        }
                    }
                }
            } catch(Exception exception) {
                // A failure here ends the walk but is not rethrown, so the caller records the
                // store with the addresses found so far.
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.GetPublicFolderSmtpAddressAndEntryIdList() failed ; {0} ;\n{1}", exception.Message, exception.StackTrace);
            } finally {
                if (publicFolder != null) {
                    publicFolder.Dispose();
                    publicFolder = null;
                }
            }
        }

        /// <summary>
        /// Processes a single public folder and queues the entry identifications of its sub-folders for later processing.
        /// </summary>
        private static void GetPublicFolderSmtpAddressAndEntryIdList(ISession session, IFolder folder, List<string> smtpAddressList, List<string> entryIdList, bool firstCall, Queue<string> subFolderEntryIDs) {
            // Works on one folder. It may add one address and entry-id pair to the shared lists,
            // and it enqueues the entry ids of the folder's children so the caller can visit them
            // later. Every exception is caught and traced, so one bad folder never stops the walk.
            RDOAddressBook addressBook = null;
            RDOAddressEntry addressEntry = null;

            try {
                // The entry id is read first because the blacklist check and the trace messages
                // both need it. The disable switch is checked again for every folder, so setting
                // it during a walk stops the remaining folders.
                string entryId = folder.EntryID;

                // Test if all public folders are disabled.
                if(AddinConfiguration.GetDisablePublicFolders()) {
                    TraceManager.TraceSource.TraceEvent(TraceEventType.Warning, 0, "RedemptionProvider.GetPublicFolderSmtpAddressAndEntryIdList(recursive) :: Bypassed all public folders because they are forcefully disabled in Windows Registry", entryId);
                    return;
                }

                // Bypass a specific public folder because it is defined to be in the blacklist.
                List<string> blacklistedPublicFolders = AddinConfiguration.GetBlacklistedPublicFolders();
                // The blacklist is matched by exact entry-id string. A folder added by an earlier
                // walk is skipped here, and so are its children, which are never enqueued.
                if (blacklistedPublicFolders.Contains(entryId)) {
                    TraceManager.TraceSource.TraceEvent(TraceEventType.Warning, 0, "RedemptionProvider.GetPublicFolderSmtpAddressAndEntryIdList(recursive) :: Bypassed unresponsive public folder with entry identification: \"{0}\"", entryId);
                    return;
                }

                // The Name read is timed as a responsiveness probe. If it takes 10000 ms or more,
                // the folder counts as unresponsive. For example, a 12-second read sends the
                // folder to the else branch, where it is blacklisted and its sub-folders are not
                // enqueued.
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                // Get folder's name. If it takes too long the folder is considered unresponsive.
                string folderName = folder.Name;
                stopWatch.Stop();
                bool folderIsResponsive = (stopWatch.ElapsedMilliseconds < 10000);

                if (folderIsResponsive) {
                    // The root folder is entered on the first call; otherwise system folders are skipped.
                    if(firstCall || folder.IsSystemFolder == TriState.False) {
                        // All three conditions must be exactly True or False as written: a
                        // TriState of Unknown for mail-enabled, or for the parent's system flag,
                        // excludes the folder.
                        if (folder.IsPublicFolderMailEnabled == TriState.True && folder.Parent != null && folder.Parent.IsSystemFolder == TriState.False) {
                            // Process mail-enabled public folders that have a parent which is not a system folder.
                            string entryIdOfAddressBook = folder.PublicFolderAddressBookEntryId;

                            // The address book and address entry are released in the finally block
                            // below, even when SMTPAddress throws.
                            addressBook = session.AddressBook;
                            addressEntry = addressBook.GetAddressEntryFromID(entryIdOfAddressBook);

                            string smtpAddress = addressEntry.SMTPAddress;
                            // Addresses are de-duplicated, and an entry id is added only together
                            // with its address. The two lists therefore stay index-aligned:
                            // entryIdList[i] is the folder whose address is smtpAddressList[i].
                            if (!String.IsNullOrEmpty(smtpAddress) && !smtpAddressList.Contains(smtpAddress)) {
                                smtpAddressList.Add(smtpAddress);
                                entryIdList.Add(entryId);
                            }
                        }

                        // Children are enqueued only when this folder is itself entered. So the
                        // subtree under a system folder, other than the root, is never visited.
                        foreach (IFolder subfolder in folder.Folders) {
                            subFolderEntryIDs.Enqueue(subfolder.EntryID);
                        }
                    }
                } else {
                    // The blacklist entry is written to configuration, so later walks and
                    // IsSelfOrAncestorPublicFolderMailEnabled also skip this folder.
                    AddinConfiguration.SetBlacklistedPublicFolder(entryId);
                    TraceManager.TraceSource.TraceEvent(TraceEventType.Warning, 0, "RedemptionProvider.GetPublicFolderSmtpAddressAndEntryIdList(recursive) :: Blacklisted unresponsive public folder with entry identification: \"{0}\"", entryId);
                }
            } catch(Exception exception) {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.GetPublicFolderSmtpAddressAndEntryIdList(recursive) failed ; {0} ;\n{1}", exception.Message, exception.StackTrace);
            } finally {
                // RELEASE
                if (addressEntry != null && Marshal.IsComObject(addressEntry)) {
                    Marshal.ReleaseComObject(addressEntry);
                    addressEntry = null;
                }
                if (addressBook != null && Marshal.IsComObject(addressBook)) {
                    Marshal.ReleaseComObject(addressBook);
                    addressBook = null;
                }
                // RELEASE
            }
        }

        /// <summary>
        /// Returns the address of the first POP3, IMAP or HTTP account whose delivery store has
        /// both the same store id and the same store type. Other account types are ignored. Errors
        /// are traced with the account name, or "NULL" if the name was never read, and the search
        /// moves on to the next account. The result is null when nothing matches.
        /// </summary>
        private static string GetSimpleSmtpAddress(ISession session, Enterprise.Toolbar.Outlook.Mailbox.IStore store) {
            string storeID = store.StoreID;
            StoreTypeEnum storeType = store.StoreType;

            foreach (Enterprise.Toolbar.Outlook.Mailbox.IAccount account in session.Accounts) {
                string accountName = null;

                try {
                    accountName = account.Name;
                    AccountTypeEnum accountType = account.AccountType;

                    // POP3 accounts expose their store as DeliverToStore, while IMAP and HTTP
                    // accounts expose it as Store. The matching rule is the same for all three.
                    if (accountType == AccountTypeEnum.Pop3) {
                        IPOP3Account pop3Account = account as IPOP3Account;

                        if (pop3Account.DeliverToStore.StoreID == storeID && pop3Account.DeliverToStore.StoreType == storeType) {
                            return pop3Account.SmtpAddress;
                        }
                    } else if (accountType == AccountTypeEnum.Imap) {
                        IIMAPAccount imapAccount = account as IIMAPAccount;

                        if (imapAccount.Store.StoreID == storeID && imapAccount.Store.StoreType == storeType) {
                            return imapAccount.SmtpAddress;
                        }
                    } else if (accountType == AccountTypeEnum.Http) {
                        IHTTPAccount httpAccount = account as IHTTPAccount;

                        if (httpAccount.Store.StoreID == storeID && httpAccount.Store.StoreType == storeType) {
                            return httpAccount.SmtpAddress;
                        }
                    }
                } catch (Exception exception) {
                    TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.GetSimpleSmtpAddress(ISession session, IStore store) failed ; accountName={0} ; {1} ;\n{2}", String.IsNullOrEmpty(accountName) ? "NULL" : accountName, exception.Message, exception.StackTrace);
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a fresh store dictionary from a new session. The result is null if no valid
        /// session is obtained, or if an exception occurs before the dictionary exists. Stores the
        /// user cannot access are skipped. For a duplicate store id and type, the first store is
        /// kept and the rest are traced. A store whose address lookup fails is traced and left out,
        /// and the others are still added.
        /// </summary>
        public Dictionary<Pair<string, StoreTypeEnum>, MailboxStore> LoadMailboxStores() {
            Dictionary<Pair<string, StoreTypeEnum>, MailboxStore> mailboxStoreList = null;

            ISession session = null;
            IStore[] storeList = null;

            try {
                session = GetSession();

                if (session != null && session.IsValidObject) {
                    storeList = session.Stores;

                    // The capacity is the raw store count, which is an upper bound because
                    // inaccessible stores and duplicates are skipped.
                    mailboxStoreList = new Dictionary<Pair<string, StoreTypeEnum>, MailboxStore>(storeList.Length);

                    foreach (IStore store in storeList) {
                        if (store.UserHasStoreAccess) {
                            string storeId = store.StoreID;
                            string storeName = store.Name;
                            StoreTypeEnum storeType = store.StoreType;
                            TriState storeIsDefault = store.IsDefault;
                            bool storeIsExchange = store.IsExchange;
                            string storeServerName = store.ServerName;

                            Pair<string, StoreTypeEnum> pair = new Pair<string, StoreTypeEnum>(storeId, storeType, null);

                            if (mailboxStoreList.ContainsKey(pair)) {
                                TraceManager.TraceSource.TraceEvent(TraceEventType.Warning, 0, "RedemptionProvider.LoadMailboxStores() :: Tried to add the same store twice. {0}: \"{1}\" ; Type: \"{2}\" ; Id: \"{3}\"", storeIsDefault == TriState.True ? "Default store" : "Store", storeName, Enum.GetName(typeof(StoreTypeEnum), storeType), storeId);
                            } else {
                                try {
                                    List<string> smtpAddressList;
                                    List<string> publicFolderEntryIdList;
                                    GetSmtpAddressList(session, store, out smtpAddressList, out publicFolderEntryIdList);

                                    mailboxStoreList.Add(pair, new MailboxStore(storeId, storeName, storeType, storeIsDefault, smtpAddressList, publicFolderEntryIdList, storeIsExchange, storeServerName));
                                } catch (Exception exception) {
                                    TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.LoadMailboxStores().GetSmtpAddressList() failed ; {0} ;\n{1}", exception.Message, exception.StackTrace);
                                }
                            }
                        }
                    }
                } else {
                    TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.LoadMailboxStores() :: Failed to acquire Session object");
                }
            } catch (Exception exception) {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.LoadMailboxStores() failed ; {0} ;\n{1}", exception.Message, exception.StackTrace);
            } finally {
                if (storeList != null) {
                    // The stores are disposed from the last to the first: the index is decremented
                    // before use, so for a length of 3 the order is 2, 1, 0. Each slot is then
                    // cleared. The session is disposed only after all of its stores.
                    for (int index = storeList.Length; index != 0; ) {
                        IStore store = storeList[--index];
                        store.Dispose();
                        storeList[index] = null;
                    }
                    storeList = null;
                }

                if (session != null) {
                    session.Dispose();
                    session = null;
                }
            }

            return mailboxStoreList;
        }

        /// <summary>
        /// The cache is filled with a double check. An unlocked read is tried first. If it comes
        /// back empty, the writer lock is taken and the cache is read again, and it is loaded only
        /// if still empty, so callers that arrive together trigger one load. A missing environment
        /// yields a new empty dictionary that is not cached. An empty load leaves the cache empty,
        /// so the next call loads again.
        /// </summary>
        private Dictionary<Pair<string, StoreTypeEnum>, MailboxStore> GetCachedMailboxStores() {
            OutlookToolbarEnvironment environment = ObjectContainer.ResolveSingleton<PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls.ToolbarEnvironment>(true) as OutlookToolbarEnvironment;

            if (environment == null) {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.GetCachedMailboxStores() :: Failed to acquire OutlookToolbarEnvironment object");
                return new Dictionary<Pair<string, StoreTypeEnum>, MailboxStore>(0);
            }

            Dictionary<Pair<string, StoreTypeEnum>, MailboxStore> mailboxStoreList = environment.GetCachedMailboxStores();

            if (mailboxStoreList.Count == 0) {
                using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(environment.MailboxStoreListCache.SyncObject, ReaderWriterLockTypeEnum.WriterLock)) {
                    mailboxStoreList = environment.GetCachedMailboxStores();

                    if (mailboxStoreList.Count == 0) {
                        environment.SetCachedMailboxStores(LoadMailboxStores());

                        mailboxStoreList = environment.GetCachedMailboxStores();
                    }
                }
            }

            return mailboxStoreList;
        }

        /// <summary>
        /// The keys are copied into a new list, so a caller can change the list without touching
        /// the cached dictionary.
        /// </summary>
        public List<Pair<string, StoreTypeEnum>> GetMailboxStoreIdAndTypeList() {
            List<Pair<string, StoreTypeEnum>> mailboxStoreIdAndTypeList = new List<Pair<string, StoreTypeEnum>>(GetCachedMailboxStores().Keys);

            return mailboxStoreIdAndTypeList;
        }

        /// <summary>
        /// The values are copied into a new list for the same reason; the MailboxStore objects
        /// themselves are shared with the cache.
        /// </summary>
        private List<MailboxStore> GetMailboxStoreList() {
            List<MailboxStore> mailboxStoreList = new List<MailboxStore>(GetCachedMailboxStores().Values);

            return mailboxStoreList;
        }

        /// <summary>
        /// Exact-key lookup only, with no heuristics and no session.
        /// </summary>
        public MailboxStore GetCachedMailboxStore(Pair<string, StoreTypeEnum> storeIdAndType) {
            return GetCachedMailboxStore(storeIdAndType, false, null);
        }

        /// <summary>
        /// Searches in three steps: an exact key match, then a cached store of the same type whose
        /// id is a strict prefix of the requested id, then a live lookup in the given session. A
        /// store found live is added to the returned dictionary. The result is null for a null key
        /// or null id, when no step matches, or after an exception in the live lookup.
        /// </summary>
        public MailboxStore GetCachedMailboxStore(Pair<string, StoreTypeEnum> storeIdAndType, bool useHeuristicsInSearch, ISession session) {
            if(storeIdAndType == null || storeIdAndType.First == null) {
                return null;
            }

            Dictionary<Pair<string,StoreTypeEnum>, MailboxStore> lookup = GetCachedMailboxStores();

            MailboxStore mailboxStore;
            if(lookup.TryGetValue(storeIdAndType, out mailboxStore)) {
                return mailboxStore;
            }

            if(useHeuristicsInSearch) {
                // Match a cached store of the same type whose store id is a prefix of the requested one.
                foreach (MailboxStore store in lookup.Values) {
                    // Example: a cached id "AB12" of the same type matches a requested "AB12XY".
                    // An id of equal length is never matched here, since the exact lookup above
                    // already covered it. The first matching value in enumeration order is
                    // returned.
                    if(store.Type == storeIdAndType.Second && store.StoreID != null && store.StoreID.Length < storeIdAndType.First.Length && storeIdAndType.First.StartsWith(store.StoreID)) {
                        return store;
                    }
                }

                // Look the store up in the session, because the cache might be outdated.
                IStore refreshedStore = null;
                try {
                    if(session != null && session.IsValidObject) {
                        // The live store must be accessible and of the requested type; otherwise
                        // the method falls through and returns null.
                        refreshedStore = session.GetStoreFromID(storeIdAndType.First);

                        if(refreshedStore != null && refreshedStore.UserHasStoreAccess && refreshedStore.StoreType == storeIdAndType.Second) {
                            string storeId = refreshedStore.StoreID;
                            string storeName = refreshedStore.Name;
                            StoreTypeEnum storeType = refreshedStore.StoreType;
                            TriState storeIsDefault = refreshedStore.IsDefault;
                            bool storeIsExchange = refreshedStore.IsExchange;
                            string storeServerName = refreshedStore.ServerName;
                            List<string> smtpAddressList;
                            List<string> publicFolderEntryIdList;
                            GetSmtpAddressList(session, refreshedStore, out smtpAddressList, out publicFolderEntryIdList);

                            MailboxStore result = new MailboxStore(storeId, storeName, storeType, storeIsDefault, smtpAddressList, publicFolderEntryIdList, storeIsExchange, storeServerName);
                            // The entry is added under the requested key and pair, not under a key
                            // rebuilt from the live store's id.
                            lookup.Add(storeIdAndType, result);

                            return result;
                        }
                    }
                } catch(Exception exception) {
                    TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.GetCachedMailboxStore(GetCachedMailboxStore(storeIdAndType,useHeuristicsInSearch)) failed ; {0} ;\n{1}", exception.Message, exception.StackTrace);
                } finally {
                    if (refreshedStore != null) {
                        // Only the store fetched here is disposed; the session belongs to the
                        // caller.
                        refreshedStore.Dispose();
                        refreshedStore = null;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the id and type of the first cached store whose IsDefault is exactly True, or
        /// null when there is none.
        /// </summary>
        public Pair<string, StoreTypeEnum> GetDefaultMailboxStoreIdAndType() {
            foreach (MailboxStore store in GetMailboxStoreList()) {
                if (store.IsDefault == TriState.True) {
                    return new Pair<string,StoreTypeEnum>(store.StoreID, store.Type, null);
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the stores live from a new session rather than from the cache. Accessible stores
        /// are listed once each, with duplicates removed through List.Contains. The result is null
        /// if the session is unavailable or an exception occurs.
        /// </summary>
        public List<Pair<string, StoreTypeEnum>> GetCurrentMailboxStoreIdAndTypeList() {
            ISession session = null;
            IStore[] storeList = null;

            try {
                session = GetSession();

                if (session != null && session.IsValidObject) {
                    storeList = session.Stores;

                    List<Pair<string,StoreTypeEnum>> mailboxStoreIdAndTypeList = new List<Pair<string,StoreTypeEnum>>(storeList.Length);

                    foreach (IStore store in storeList) {
                        if (store.UserHasStoreAccess) {
                            string storeId = store.StoreID;
                            StoreTypeEnum storeType = store.StoreType;
                            Pair<string,StoreTypeEnum> pair = new Pair<string,StoreTypeEnum>(storeId, storeType, null);

                            if (!mailboxStoreIdAndTypeList.Contains(pair)) {
                                mailboxStoreIdAndTypeList.Add(pair);
                            }
                        }
                    }

                    // The finally block still runs after this return, disposing every store and
                    // then the session. The returned list holds only ids and enum values, so it
                    // stays usable.
                    return mailboxStoreIdAndTypeList;
                }

                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.GetCurrentMailboxStoreIdAndTypeList() :: Failed to acquire Session object");
            } catch (Exception exception) {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.GetCurrentMailboxStoreIdAndTypeList() failed ; {0} ;\n{1}", exception.Message, exception.StackTrace);
            } finally {
                if (storeList != null) {
                    for (int index = storeList.Length; index != 0; ) {
                        IStore store = storeList[--index];
                        store.Dispose();
                        storeList[index] = null;
                    }
                    storeList = null;
                }

                if (session != null) {
                    session.Dispose();
                    session = null;
                }
            }

            return null;
        }

        /// <summary>
        /// Passes the cached store list, which is loaded on first use, to configuration, and
        /// returns configuration's result.
        /// </summary>
        public bool RegisterMailboxStores() {
            // Gather current mailboxes
            List<MailboxStore> currentMailboxStoreList = GetMailboxStoreList();

            // Sync
            return AddinConfiguration.MailboxStoresEnsureExists(currentMailboxStoreList);
        }

        #region IMailboxProvider :: ApplyUnblockAction & ApplyBlockAction

        /// <summary>
        /// LeaveIntact skips both branches of the read-state step in the move, so the mail's UnRead
        /// flag is not touched.
        /// </summary>
        [ComVisible(false)]
        private enum ReadStatusEnum {
            /// <summary>
            /// The numeric values are never read in this class; only the names are compared.
            /// </summary>
            MarkAsUnread = 0,
            MarkAsRead = 1,
            LeaveIntact = 2,
        }

        /// <summary>
        /// Block-side entry point; the source folder is actually where the mail should end up. If
        /// the mail's parent already is that folder, a record is built without moving, with the
        /// public folder id set only for public folder stores. Otherwise the call falls through to
        /// the general move, with the source folder as destination and a null source. A mail that
        /// is already in place but lacks a message id or a search-key array also falls through.
        /// </summary>
        private static ApplyActionReturnValueEnum MoveMailsToActionFolder(WrappedRDOSession session, StoreTypeEnum storeType, bool isStoreCached, IFolder sourceFolder, ref RDOMail mail, ReadStatusEnum readStatus, out UserOutlookToolbarMailActionInformation mailInfo) {
            object parent = mail.Parent;
            try {
                // The mail already resides in the action folder, so it is reported without being moved.
                if (parent != null && parent is RDOFolder && session.BaseObject.Ptr.CompareEntryIDs((parent as RDOFolder).EntryID, sourceFolder.EntryID)) {
                    string entryId = mail.EntryID;
                    string subject = mail.Subject;
                    object internetMessageId = mail.get_Fields(PropInternetMessageIdA);
                    object searchKey = mail.get_Fields(PidTagSearchKey);

                    string publicFolderEntryId = (storeType == StoreTypeEnum.PublicFolders) ? sourceFolder.EntryID : null;

                    string destinationFolderEntryId = null;

                    bool isPstUnicode = (storeType == StoreTypeEnum.PstUnicode);

                    if (internetMessageId != null && searchKey != null && searchKey is object[]) {
                        mailInfo = new UserOutlookToolbarMailActionInformation(entryId, subject, internetMessageId.ToString(), ConvertMapiObjectArrayToByteArray(searchKey as object[]), publicFolderEntryId, destinationFolderEntryId, isPstUnicode);
                        return ApplyActionReturnValueEnum.Success;
                    }
                }
            } finally {
                // The parent COM object is released on both the early return and the fall-through
                // path.
                if (parent != null && Marshal.IsComObject(parent)) {
                    Marshal.ReleaseComObject(parent);
                    parent = null;
                }
            }

            // The mail is passed by ref. The callee releases it and sets the caller's variable to
            // null, so the null checks in the callers' finally blocks skip a second release.
            return MoveMailsToActionFolder(storeType, isStoreCached, null, sourceFolder, ref mail, readStatus, out mailInfo);
        }

        /// <summary>
        /// Moves one mail and describes it. The mail is handed in by ref and is always released and
        /// nulled here. The destination must be a WrappedRDOFolder, since it is cast with "as" and
        /// then dereferenced before the try. The result is Success only when a record could be
        /// built. When the move is tolerated as failed, or skipped for Unicode PST, the record
        /// describes the unmoved mail.
        /// </summary>
        private static ApplyActionReturnValueEnum MoveMailsToActionFolder(StoreTypeEnum storeType, bool isStoreCached, IFolder sourceFolder, IFolder destinationFolder, ref RDOMail mail, ReadStatusEnum readStatus, out UserOutlookToolbarMailActionInformation mailInfo) {
            mailInfo = null;

            // For a store in cached mode, the destination folder is switched to bypass cache mode
            // before the mail is moved.
            if (isStoreCached) {
                (destinationFolder as WrappedRDOFolder).BypassCacheMode();
            }

            RDOFolder destinationWrappedRDOFolder = (destinationFolder as WrappedRDOFolder).BaseObject.Ptr;

            // The read state is set before the move, so the moved item carries it. A Unicode PST
            // mail is not moved, but its flag is still set.
            if (readStatus == ReadStatusEnum.MarkAsUnread) {
                // Ensure mail is unread.
                mail.UnRead = true;
            } else if (readStatus == ReadStatusEnum.MarkAsRead) {
                // Ensure mail is read.
                mail.UnRead = false;
            }

            RDOMail movedMail = null;

            try {
                try {
                    bool isPstUnicode = false;
                    try {
                        // Unicode PST stores skip the client-side move. isPstUnicode becomes true
                        // and is recorded in the information record.
                        if (storeType != StoreTypeEnum.PstUnicode) {
                            movedMail = mail.Move(destinationWrappedRDOFolder);
                        } else {
                            // Moving (IMAP) mails is not done client-side; the action is done server-side instead.
                            isPstUnicode = true;
                            TraceManager.TraceSource.TraceEvent(TraceEventType.Warning, 0, "RedemptionProvider.MoveMailsToActionFolder() ; Does not support moving (IMAP) mails client-side. Instead the 'block' / 'unblock' action will be done server-side.");
                        }
                    } catch (COMException exception) {
                        // Only this one COM error code is tolerated. It is traced as a permission
                        // problem, the mail stays where it is, and its details are read from the
                        // original below. Other COM errors are rethrown to the outer catch, which
                        // leaves mailInfo null.
                        if (exception.ErrorCode == unchecked((int)0x8000FFFF) /*-2147418113*/) {
                            TraceManager.TraceSource.TraceEvent(TraceEventType.Warning, 0, "RedemptionProvider.MoveMailsToActionFolder() ; Failed to unblock mail client-side, because the end-users does not have adequate permissions to delete mail ; COMException ; {0}", exception.Message);
                        } else {
                            throw;
                        }
                    }

                    string entryId = null;
                    string subject = null;
                    object internetMessageId = null;
                    object searchKey = null;

                    // After a successful move, the original is released and nulled, which through
                    // ref also clears the caller's variable. All details are then read from the
                    // moved item.
                    if (movedMail != null) {
                        if (Marshal.IsComObject(mail)) Marshal.ReleaseComObject(mail);
                        mail = null;

                        entryId = movedMail.EntryID;
                        subject = movedMail.Subject;
                        internetMessageId = movedMail.get_Fields(PropInternetMessageIdA);
                        searchKey = movedMail.get_Fields(PidTagSearchKey);
                    } else {
                        entryId = mail.EntryID;
                        subject = mail.Subject;
                        internetMessageId = mail.get_Fields(PropInternetMessageIdA);
                        searchKey = mail.get_Fields(PidTagSearchKey);
                    }

                    string sourceFolderEntryId = null;
                    string destinationFolderEntryId = null;

                    // Folder entry ids are recorded only for public folder stores; otherwise both
                    // stay null.
                    if (storeType == StoreTypeEnum.PublicFolders) {
                        if (sourceFolder != null) {
                            sourceFolderEntryId = sourceFolder.EntryID;
                        }
                        if (destinationFolder != null) {
                            destinationFolderEntryId = destinationFolder.EntryID;
                        }
                    }

                    // A record is created only when the entry id, the message id and a search-key
                    // object array are all present. A mail that moved but lacks any of them
                    // returns NoValidEmailsToProcess.
                    if (entryId != null && internetMessageId != null && searchKey != null && searchKey is object[]) {
                        mailInfo = new UserOutlookToolbarMailActionInformation(entryId, subject, internetMessageId.ToString(), ConvertMapiObjectArrayToByteArray(searchKey as object[]), sourceFolderEntryId, destinationFolderEntryId, isPstUnicode);
                    }
                } catch (COMException exception) {
                    TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.MoveMailsToActionFolder() COM failed ; {0} ;\n{1}", exception.Message, exception.StackTrace);
                } catch (Exception exception) {
                    TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.MoveMailsToActionFolder() failed ; {0} ;\n{1}", exception.Message, exception.StackTrace);
                }
            } finally {
                // Both COM references are released on every path, including after the catches
                // above.
                if (movedMail != null && Marshal.IsComObject(movedMail)) {
                    Marshal.ReleaseComObject(movedMail);
                    movedMail = null;
                }

                if (mail != null && Marshal.IsComObject(mail)) {
                    Marshal.ReleaseComObject(mail);
                    mail = null;
                }
            }

            if (mailInfo != null) {
                return ApplyActionReturnValueEnum.Success;
            }

            return ApplyActionReturnValueEnum.NoValidEmailsToProcess;
        }

        /// <summary>
        /// Turns the object array that get_Fields returns for the search key into bytes, element by
        /// element with Convert.ToByte. Example: {1, 255} becomes {0x01, 0xFF}, and an empty array
        /// gives an empty array. An element above 255 would make Convert.ToByte throw an
        /// OverflowException.
        /// </summary>
        private static byte[] ConvertMapiObjectArrayToByteArray(object[] objectArray) {
            int count = objectArray.Length;
            byte[] byteArray = new byte[count];
            for (int index = 0; index != count; index++) {
                byteArray[index] = Convert.ToByte(objectArray[index]);
            }
            return byteArray;
        }

        /// <summary>
        /// Moves the listed mails into the Inbox, or into the given public folder for public folder
        /// stores, and marks them unread. Entry ids are processed from the last to the first. If
        /// any mail is found already in the destination, the call returns MailAlreadyInInbox with a
        /// null list, even if mails processed before it were already moved. A COM failure on a
        /// single mail is traced and the next mail is tried.
        /// </summary>
        public ApplyActionReturnValueEnum ApplyUnblockAction(ISession session, string storeId, StoreTypeEnum storeType, string destinationPublicFolderEntryId, List<string> entryIDList, out List<UserOutlookToolbarMailActionInformation> mailInfoList) {
            // The session must be a WrappedRDOSession, since its base RDOSession is used to fetch
            // mails and compare entry ids.
            WrappedRDOSession wrappedRDOSession = (session as WrappedRDOSession);

            IStore store = null;
            IFolder sourceFolder = null, destinationFolder = null;

            mailInfoList = null;
            try {
                store = session.GetStoreFromID(storeId);

                if (store != null && store.IsValidObject) {
                    // Only an exact True counts as cached; Unknown is treated like False.
                    bool isExchangeStoreCached = (store.IsCached == TriState.True);

                    if (storeType == StoreTypeEnum.PublicFolders) {
                        destinationFolder = store.GetFolderFromId(destinationPublicFolderEntryId);
                    } else {
                        destinationFolder = store.GetDefaultFolder(DefaultFolderTypeEnum.Inbox);
                    }

                    if (destinationFolder != null && destinationFolder.IsValidObject) {
                        // Example: with 3 ids the loop visits indices 2, 1 and 0, and the list is
                        // sized for 3 records.
                        int entryIDIndex = entryIDList.Count;
                        mailInfoList = new List<UserOutlookToolbarMailActionInformation>(entryIDIndex);

                        while (entryIDIndex != 0) { // Use of while to optimise speed
                            entryIDIndex--;
                            RDOMail singleMail = null;
                            object parent = null;
                            try {
                                singleMail = (wrappedRDOSession.BaseObject.Ptr.GetMessageFromID(entryIDList[entryIDIndex]) as RDOMail);

                                if (singleMail != null) {
                                    string parentEntryId = null;

                                    try {
                                        parent = singleMail.Parent;

                                        if (parent != null && parent is RDOFolder) {
                                            parentEntryId = (parent as RDOFolder).EntryID;

                                            if (wrappedRDOSession.BaseObject.Ptr.CompareEntryIDs(parentEntryId, destinationFolder.EntryID)) {
                                                // Mail is already in ACTION FOLDER, so don't do move operation for any of the items
                                                mailInfoList = null;
                                                // This return runs the outer finally, which disposes
                                                // both folders and the store.
                                                return ApplyActionReturnValueEnum.MailAlreadyInInbox;
                                            }
                                        }
                                    } finally {
                                        if (parent != null && Marshal.IsComObject(parent)) {
                                            Marshal.ReleaseComObject(parent);
                                            parent = null;
                                        }
                                    }

                                    // For public folder stores, the mail's parent is opened as the
                                    // source folder, so that its id is recorded in the information
                                    // record.
                                    if(storeType == StoreTypeEnum.PublicFolders && parentEntryId != null) {
                                        sourceFolder = store.GetFolderFromId(parentEntryId);
                                    }

                                    UserOutlookToolbarMailActionInformation mailInfo;
                                    // Only records for Success are added; a mail that yields no
                                    // record is skipped silently.
                                    if (MoveMailsToActionFolder(storeType, isExchangeStoreCached, sourceFolder, destinationFolder, ref singleMail, ReadStatusEnum.MarkAsUnread, out mailInfo) == ApplyActionReturnValueEnum.Success) {
                                        mailInfoList.Add(mailInfo);
                                    }
                                }
                            } catch (COMException exception) {
                                // Only COM errors are caught per mail. Any other exception leaves
                                // the loop and is handled by the outer catch, which keeps the
                                // records gathered so far.
                                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.ApplyUnblockAction() ;; GetMessageFromID failed ; {0} ; {1}", exception.Message, exception.StackTrace);
                            } finally {
                                if (singleMail != null && Marshal.IsComObject(singleMail)) {
                                    Marshal.ReleaseComObject(singleMail);
                                    singleMail = null;
                                }
                            }
                        }

                        return (mailInfoList.Count == 0) ? ApplyActionReturnValueEnum.NoValidEmailsToProcess : ApplyActionReturnValueEnum.Success;
                    } else {
                        // This exception and the one below are caught by the general catch.
                        // Because the list is still null at that point, the method returns
                        // NoValidEmailsToProcess.
                        throw new Exception("RedemptionProvider.ApplyUnblockAction() ; Failed to acquire inbox folder");
                    }
                } else {
                    throw new Exception("RedemptionProvider.ApplyUnblockAction() ; Failed to acquire exchange store");
                }
            } catch (COMException exception) {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.ApplyUnblockAction() COM failed ; {0} ;\n{1}", exception.Message, exception.StackTrace);
            } catch (Exception exception) {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.ApplyUnblockAction() failed ; {0} ;\n{1}", exception.Message, exception.StackTrace);
            } finally {
                if (sourceFolder != null) {
                    sourceFolder.Dispose();
                    sourceFolder = null;
                }

                if (destinationFolder != null) {
                    destinationFolder.Dispose();
                    destinationFolder = null;
                }

                if (store != null) {
                    store.Dispose();
                    store = null;
                }
            }

            // Reached only after an exception. A list that already holds records from earlier
            // mails still gives Success.
            if (mailInfoList != null && mailInfoList.Count != 0) {
                return ApplyActionReturnValueEnum.Success;
            }

            return ApplyActionReturnValueEnum.NoValidEmailsToProcess;
        }

        /// <summary>
        /// Moves the listed mails into Deleted Items, or into the given public folder for public
        /// folder stores, leaving their read state unchanged. Ids are processed from the last to
        /// the first. Unlike unblock, a mail already in that folder does not abort the batch; it is
        /// reported without being moved. A COM failure on a single mail is traced and skipped.
        /// </summary>
        public ApplyActionReturnValueEnum ApplyBlockAction(ISession session, string storeId, StoreTypeEnum storeType, string sourcePublicFolderEntryId, List<string> entryIDList, out List<UserOutlookToolbarMailActionInformation> mailInfoList) {
            WrappedRDOSession wrappedRDOSession = (session as WrappedRDOSession);

            IStore store = null;
            IFolder sourceFolder = null;

            mailInfoList = null;
            try {
                store = session.GetStoreFromID(storeId);

                if (store != null && store.IsValidObject) {
                    bool isExchangeStoreCached = (store.IsCached == TriState.True);

                    if (storeType == StoreTypeEnum.PublicFolders) {
                        sourceFolder = store.GetFolderFromId(sourcePublicFolderEntryId);
                    } else {
                        sourceFolder = store.GetDefaultFolder(DefaultFolderTypeEnum.DeletedItems);
                    }

                    if (sourceFolder != null && sourceFolder.IsValidObject) {
                        int entryIDIndex = entryIDList.Count;
                        mailInfoList = new List<UserOutlookToolbarMailActionInformation>(entryIDIndex);

                        while (entryIDIndex != 0) { // Use of while to optimise speed
                            entryIDIndex--;
                            RDOMail singleMail = null;
                            try {
                                singleMail = (wrappedRDOSession.BaseObject.Ptr.GetMessageFromID(entryIDList[entryIDIndex]) as RDOMail);

                                if (singleMail != null) {
                                    UserOutlookToolbarMailActionInformation mailInfo;
                                    if (MoveMailsToActionFolder(wrappedRDOSession, storeType, isExchangeStoreCached, sourceFolder, ref singleMail, ReadStatusEnum.LeaveIntact, out mailInfo) == ApplyActionReturnValueEnum.Success) {
                                        mailInfoList.Add(mailInfo);
                                    }
                                }
                            } catch (COMException exception) {
                                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.ApplyBlockAction; GetMessageFromID failed ; {0} ; {1}", exception.Message, exception.StackTrace);
                            } finally {
                                if (singleMail != null && Marshal.IsComObject(singleMail)) {
                                    Marshal.ReleaseComObject(singleMail);
                                    singleMail = null;
                                }
                            }
                        }

                        return (mailInfoList.Count == 0) ? ApplyActionReturnValueEnum.NoValidEmailsToProcess : ApplyActionReturnValueEnum.Success;
                    }

                    // Reached only when the folder is missing or invalid. Like the exception
                    // below, it is caught, traced, and turned into NoValidEmailsToProcess.
                    throw new Exception("RedemptionProvider.ApplyBlockAction() ; Failed to acquire deletedItems folder");
                } else {
                    throw new Exception("RedemptionProvider.ApplyBlockAction() ; Failed to acquire exchange store");
                }
            } catch (COMException exception) {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.ApplyBlockAction() COM failed ; {0} ;\n{1}", exception.Message, exception.StackTrace);
            } catch (Exception exception) {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.ApplyBlockAction() failed ; {0} ;\n{1}", exception.Message, exception.StackTrace);
            } finally {
                if (sourceFolder != null) {
                    sourceFolder.Dispose();
                    sourceFolder = null;
                }

                if (store != null) {
                    store.Dispose();
                    store = null;
                }
            }

            if (mailInfoList != null && mailInfoList.Count != 0) {
                return ApplyActionReturnValueEnum.Success;
            }

            return ApplyActionReturnValueEnum.NoValidEmailsToProcess;
        }

        #endregion

        /// <summary>
        /// Returns true only when the store is valid and IsCached is exactly True; a missing store
        /// or an Unknown value gives false. Exceptions are not caught; the store is disposed, and
        /// the exception then propagates.
        /// </summary>
        public bool IsExchangeStoreWithCacheMode(ISession session, string storeId) {
            IStore store = null;
            try {
                store = session.GetStoreFromID(storeId);

                if (store != null && store.IsValidObject) {
                    return (store.IsCached == TriState.True);
                }
            } finally {
                if (store != null) {
                    store.Dispose();
                    store = null;
                }
            }

            return false;
        }

        /// <summary>
        /// Enabled maps to True, and every other cache mode maps to False. A missing or invalid
        /// store is ignored. A null pair, or a failure while setting the flag, propagates after the
        /// store is disposed.
        /// </summary>
        public void SetExchangeCacheMode(ISession session, Pair<string, StoreTypeEnum> storeIdAndType, ExchangeCacheModeEnum cacheMode) {
            IStore store = null;
            try {
                string storeId = storeIdAndType.First;

                store = session.GetStoreFromID(storeId);

                if (store != null && store.IsValidObject) {
                    store.IsCached = (cacheMode == ExchangeCacheModeEnum.Enabled) ? TriState.True : TriState.False;
                }
            } finally {
                if (store != null) {
                    store.Dispose();
                    store = null;
                }
            }
        }

        #endregion

        #region Clunky Outlook Interface

        /// <summary>
        /// Climbs from the folder through its MAPIFolder parents. It returns True at the first
        /// folder that is mail-enabled, has a non-system parent, and whose address is enabled for
        /// the toolbar in configuration. A disabled switch, or a blacklisted folder at any level,
        /// stops the climb with False. Any error, or a parent that is not a MAPIFolder, also gives
        /// False.
        /// </summary>
        public TriState IsSelfOrAncestorPublicFolderMailEnabled(global::Outlook.MAPIFolder folder) {
            string entryId = folder.EntryID;

            try {
                // Test if all public folders are disabled.
                if(AddinConfiguration.GetDisablePublicFolders()) {
                    TraceManager.TraceSource.TraceEvent(TraceEventType.Warning, 0, "RedemptionProvider.GetPublicFolderSmtpAddressAndEntryIdList(recursive) :: Bypassed all public folders because they are forcefully disabled in Windows Registry", entryId);
                    return TriState.False;
                }

                // Bypass a specific public folder because it is defined to be in the blacklist.
                List<string> blacklistedPublicFolders = AddinConfiguration.GetBlacklistedPublicFolders();
                if (blacklistedPublicFolders.Contains(entryId)) {
                    TraceManager.TraceSource.TraceEvent(TraceEventType.Warning, 0, "RedemptionProvider.IsSelfOrAncestorPublicFolderMailEnabled() :: Bypassed unresponsive public folder with entry identification: \"{0}\"", entryId);
                    return TriState.False;
                }

                string publicFolderSmtpAddress;
                // The out-of-range parent check uses IsSystemFolder, whose Unknown result counts
                // as not eligible because only an exact False passes.
                if (IsPublicFolderMailEnabled(folder) == TriState.True && folder.Parent != null && folder.Parent is global::Outlook.MAPIFolder && RedemptionProvider.IsSystemFolder(folder.Parent as global::Outlook.MAPIFolder) == TriState.False) {
                    // Process mail-enabled public folders that have a parent which is not a system folder.
                    publicFolderSmtpAddress = GetPublicFolderSmtpAddress(folder);

                    // Children can disable their validity despite that a parent is valid.
                    if (AddinConfiguration.GetToolbarEnabledState(publicFolderSmtpAddress) == TriState.True) {
                        return TriState.True;
                    }
                }
          
                // The recursion continues even after a mail-enabled folder whose address is not
                // enabled in configuration, so that an ancestor can still qualify.
                if (folder.Parent != null && folder.Parent is global::Outlook.MAPIFolder) {
                    return IsSelfOrAncestorPublicFolderMailEnabled(folder.Parent as global::Outlook.MAPIFolder);
                }
            } catch(COMException exception) {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.IsSelfOrAncestorPublicFolderMailEnabled(Recursive) failed ; COMException ; {0} ; {1} ;\n{2}", exception.ErrorCode, exception.Message, exception.StackTrace);
            } catch (Exception exception) {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.IsSelfOrAncestorPublicFolderMailEnabled(Recursive) failed ; {0} ;\n{1}", exception.Message, exception.StackTrace);
            }

            return TriState.False;
        }

        /// <summary>
        /// Wraps the Outlook folder in a Redemption MAPIFolder by assigning Item, then reads
        /// PidTagAttributeSystem. A boolean maps to True or False. A missing value, a non-boolean
        /// value or an error gives Unknown.
        /// </summary>
        private static TriState IsSystemFolder(global::Outlook.MAPIFolder folder) {
            RedemptionMAPIFolder safeRDOFolder = null;
            try {
                safeRDOFolder = RedemptionLoader.new_MAPIFolder();
                safeRDOFolder.Item = folder;

                object val = safeRDOFolder.get_Fields(MapiPropertyTypeEnum.PidTagAttributeSystem.FullPropertyValue);

                if (val != null && val is bool) {
                    return ((bool) val ? TriState.True : TriState.False);
                }
            } catch (Exception exception) {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.IsSystemFolder() failed ; {0} ;\n{1}", exception.Message, exception.StackTrace);
            } finally {
                if (safeRDOFolder != null && Marshal.IsComObject(safeRDOFolder)) {
                    Marshal.ReleaseComObject(safeRDOFolder);
                    safeRDOFolder = null;
                }
            }

            return TriState.Unknown;
        }
        
        /// <summary>
        /// Works the same way as IsSystemFolder but reads PidTagPublicFolderProxyRequired. The
        /// result is True only for a boolean true; anything unreadable is Unknown.
        /// </summary>
        public TriState IsPublicFolderMailEnabled(global::Outlook.MAPIFolder folder) {
            RedemptionMAPIFolder folderMapping = null;
            try {
                folderMapping = RedemptionLoader.new_MAPIFolder();
                folderMapping.Item = folder;

                object val = folderMapping.get_Fields(MapiPropertyTypeEnum.PidTagPublicFolderProxyRequired.FullPropertyValue);

                if (val != null && val is bool) {
                    return ((bool) val ? TriState.True : TriState.False);
                }
            } catch (Exception exception) {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.IsPublicFolderMailEnabled() failed ; {0} ;\n{1}", exception.Message, exception.StackTrace);
            } finally {
                if (folderMapping != null && Marshal.IsComObject(folderMapping)) {
                    Marshal.ReleaseComObject(folderMapping);
                    folderMapping = null;
                }
            }

            return TriState.Unknown;
        }

        /// <summary>
        /// Climbs the parent chain and returns the address of the first mail-enabled folder whose
        /// address is enabled for the toolbar in configuration, or null at the top. Unlike
        /// IsSelfOrAncestorPublicFolderMailEnabled, it skips the disable and blacklist checks and
        /// the parent system-folder test, and it catches no exceptions.
        /// </summary>
        public string GetSmtpAddressOfSelfOrAncestorMailEnabledPublicFolder(global::Outlook.MAPIFolder folder) {
            if (IsPublicFolderMailEnabled(folder) == TriState.True) {
                string smtpAddress = GetPublicFolderSmtpAddress(folder);

                // Children can disable their validity despite that a parent is valid.
                if (AddinConfiguration.GetToolbarEnabledState(smtpAddress) == TriState.True) {
                    return smtpAddress;
                }
            }

            if (folder.Parent != null && folder.Parent is global::Outlook.MAPIFolder) {
                return GetSmtpAddressOfSelfOrAncestorMailEnabledPublicFolder(folder.Parent as global::Outlook.MAPIFolder);
            }

            return null;
        }

        /// <summary>
        /// Reads the folder's address-book entry id property, an object array, converts it to an
        /// entry-id string with HrArrayToString, and resolves it through a session opened just for
        /// this call. It returns that entry's SMTP address, or null when the property is missing or
        /// any step throws. Every COM object and the session are released in the finally block,
        /// even after the return inside try.
        /// </summary>
        public string GetPublicFolderSmtpAddress(global::Outlook.MAPIFolder folder) {
            RedemptionMAPIFolder folderMapping = null;
            MAPIUtils mapiUtils = null;

            RDOAddressBook addressBook = null;
            RDOAddressEntry addressEntry = null;

            Enterprise.Toolbar.Outlook.Mailbox.ISession session = null;

            try {
                folderMapping = RedemptionLoader.new_MAPIFolder();
                folderMapping.Item = folder;

                object val = folderMapping.get_Fields(MapiPropertyTypeEnum.PidTagAddressBookEntryId.FullPropertyValue);

                if (val != null && val is object[]) {
                    mapiUtils = RedemptionLoader.new_MAPIUtils();

                    string entryID = mapiUtils.HrArrayToString(val);

                    session = GetSession();

                    addressBook = session.AddressBook;
                    addressEntry = addressBook.GetAddressEntryFromID(entryID);

                    string smtpAddress = addressEntry.SMTPAddress;

                    return smtpAddress;
                }
            } catch (Exception exception) {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionProvider.GetPublicFolderSmtpAddress() failed ; {0} ;\n{1}", exception.Message, exception.StackTrace);
            } finally {
                if (addressEntry != null && Marshal.IsComObject(addressEntry)) {
                    Marshal.ReleaseComObject(addressEntry);
                    addressEntry = null;
                }

                if (addressBook != null && Marshal.IsComObject(addressBook)) {
                    Marshal.ReleaseComObject(addressBook);
                    addressBook = null;
                }

                if (mapiUtils != null && Marshal.IsComObject(mapiUtils)) {
                    Marshal.ReleaseComObject(mapiUtils);
                    mapiUtils = null;
                }

                if (folderMapping != null && Marshal.IsComObject(folderMapping)) {
                    Marshal.ReleaseComObject(folderMapping);
                    folderMapping = null;
                }

                if (session != null) {
                    session.Dispose();
                    session = null;
                }
            }

            return null;
        }

        #endregion

        #region IMailboxProviderObjectmodel

        /// <summary>
        /// Creates an RDOSession, sets the short MAPI timeout before Logon, and logs on to the
        /// add-in's Outlook profile. It returns a WrappedRDOSession only if logon succeeded, and
        /// null otherwise; Logon failures propagate. The local wrapper is disposed in finally on
        /// every path, and on success AddReference is called on it before the WrappedRDOSession is
        /// built from it. The caller disposes the returned session.
        /// </summary>
        public ISession GetSession() {
            ComWrapper<RDOSession> session = null;
            try {
                session = new ComWrapper<RDOSession>(RedemptionLoader.new_RDOSession());

                if (session.Ptr != null) {
                    string profile = _addinModule.OutlookProfileName;

                    session.Ptr.MAPITimeoutShort = AddinConfiguration.MAPITimeoutShort;

                    session.Ptr.Logon(profile);

                    if (session.Ptr.LoggedOn) {
                        session.AddReference();
                        return new WrappedRDOSession(session);
                    }
                }

                return null;
            } finally {
                if (session != null) {
                    session.Dispose();
                    session = null;
                }
            }
        }

        /// <summary>
        /// Sends a plain-text configuration mail, with an optional attachment named Config.dat,
        /// through the session's Outbox, and always returns true when no exception occurs.
        /// Exceptions propagate after every wrapper and the store are disposed. When the store is
        /// neither an Exchange type nor in cached mode, delivery is triggered with DeliverNow.
        /// Otherwise, a Send/Receive click is simulated only if forceSendImmediately is set, and
        /// this is reported through the out flag.
        /// </summary>
        public bool SendConfigurationMail_v2(ISession session, Pair<string, StoreTypeEnum> storeIdAndType, string smtpAddress, string subject, string body, byte[] attachmentData, bool forceSendImmediately, out bool usedSimulatedSendReceiveClick) {
            usedSimulatedSendReceiveClick = false;

            ComWrapper<RDOMail> mail = null;
            ComWrapper<RDOFolder> sentItems = null;
            ComWrapper<MAPIUtils> mapiUtils = null;
            ComWrapper<RDOAttachment> attachment = null;

            Enterprise.Toolbar.Outlook.Mailbox.IStore store = null;

            try {
                string storeId = storeIdAndType.First;
                // The store is used only for the ServerDN trace and for the type and cached-mode
                // decision after sending. The mail itself is created through the session's default
                // Outbox.
                store = session.GetStoreFromID(storeId);
                
                // Outbox folder, in which the message is created before it is submitted.
                sentItems = new ComWrapper<RDOFolder>((((session as WrappedRDOSession).BaseObject.Ptr) as RDOSession).GetDefaultFolder(rdoDefaultFolders.olFolderOutbox));

                // Each COM object is held in a ComWrapper so that the finally block can dispose it
                // whether or not sending succeeds.
                mail = new ComWrapper<RDOMail>((sentItems.Ptr.Items).Add("IPM.Note"));

                // Populate mail
                mail.Ptr.To = smtpAddress;

                mail.Ptr.Subject = subject;

                // This mail is for internal use, so plain text with an attachment is sufficient.
                mail.Ptr.BodyFormat = (int) global::Outlook.OlBodyFormat.olFormatPlain; // BodyFormat = 1 ; http://msdn.microsoft.com/en-us/library/microsoft.office.interop.outlook.olbodyformat(v=office.11).aspx
                // The body is assigned after the format is set to plain text.
                mail.Ptr.Body = body;

                // Once submitted, the message is deleted rather than kept as a sent copy.
                mail.Ptr.DeleteAfterSubmit = true;

                // A null attachment array sends the mail without an attachment.
                if (attachmentData != null) {
                    attachment = new ComWrapper<RDOAttachment>(mail.Ptr.Attachments.Add(attachmentData));
                    attachment.Ptr.FileName = "Config.dat";
                }

                // If the store is not a WrappedRDOStore, or reading ServerDN throws, the trace is
                // written without it. Any failure in the fallback trace is swallowed, so tracing
                // can never prevent the send.
                try {
                    TraceManager.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "SendSystemMail e-mail address: \"{0}\" ; serverDN: \"{1}\"", smtpAddress, (store as WrappedRDOStore).ServerDN);
                } catch {
                    try {
                        TraceManager.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "SendSystemMail e-mail address: \"{0}\"", smtpAddress);
                    } catch {}
                }

                mail.Ptr.Send();

                StoreTypeEnum storeType = store.StoreType;
                // Public folder stores count as Exchange here, so they never use DeliverNow.
                bool isExchangeStore = (storeType == StoreTypeEnum.PrimaryExchangeMailbox || storeType == StoreTypeEnum.DelegateExchangeMailbox || storeType == StoreTypeEnum.PublicFolders);
                bool isExchangeStoreInCacheMode = (store.IsCached == TriState.True);

                if (!isExchangeStore && !isExchangeStoreInCacheMode) {
                    mapiUtils = new ComWrapper<MAPIUtils>(RedemptionLoader.new_MAPIUtils());
                    mapiUtils.Ptr.DeliverNow(3 /*asyncMode == MAPI_ASYNC, does not block*/, 0);
                } else if(forceSendImmediately) {
                    _addinModule.OnSimultateClickOnSendReceive();
                    usedSimulatedSendReceiveClick = true;
                }

                return true;
            } finally {
                if (attachment != null) {
                    attachment.Dispose();
                    attachment = null;
                }

                if (store != null) {
                    store.Dispose();
                    store = null;
                }

                if (mapiUtils != null) {
                    mapiUtils.Dispose();
                    mapiUtils = null;
                }

                if (mail != null) {
                    mail.Dispose();
                    mail = null;
                }

                if (sentItems != null) {
                    sentItems.Dispose();
                    sentItems = null;
                }
            }
        }

        /// <summary>
        /// Both objects must be non-null and valid; otherwise null is returned. They are passed on
        /// with "as" casts, so a session or store of another type reaches the handler as null.
        /// </summary>
        public IMailboxEventHandler CreateMailboxEventHandler(ISession session, Enterprise.Toolbar.Outlook.Mailbox.IStore store) {
            if (session != null && session.IsValidObject && store != null && store.IsValidObject) {
                return new RedemptionEventHandler(_addinModule, session as WrappedRDOSession, store as WrappedRDOStore);
            }

            return null;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Only the module reference is dropped. The provider holds no other resources; sessions
        /// and stores are opened and released within each method.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                _addinModule = null;
            }
        }

        #endregion
    }
}
