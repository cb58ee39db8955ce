/*
 * Keeps per-address mail filter settings, exchanges toolbar commands with a server and switches
 * the toolbar's enabled state as the user moves between folders and stores. FastStartup creates
 * mailbox event handlers. BeginEventHandling then wires the primary one, ranks addresses and sends
 * each address's settings via CommunicateWithServer, which tries an HTTP web proxy before falling
 * back to system mail. Server answers arrive in the proxy response or through mailbox events, and
 * both end in the ParsedToolbarCommand overload, which enables, disables or applies configuration.
 * SyncObject guards the current-store state and the settings map.
 */
namespace PellaLor.Exchange.Toolbar.Outlook
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;

    using PellaLor.Common;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Datatypes.Collections;
    using PellaLor.Common.Diagnostics;
    using PellaLor.Common.IO;
    using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
    using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls;
    using PellaLor.Common.Threading;
    using PellaLor.Enterprise.Toolbar.Outlook.Mailbox;
    using PellaLor.Enterprise.Toolbar.Outlook.Mailbox.Redemption;
    using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService;
    using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;
    using PellaLor.Exchange.Toolbar.Outlook.Mailbox;

    /// <summary>
    /// Singleton that owns the add-in's mailbox event handlers, the plugin filter settings of every
    /// address and the per-address transport and failure state. Its Dispose override detaches and
    /// disposes the event handlers and disposes both timeout caches. Most operations open a
    /// provider and session of their own and dispose them in finally blocks before returning.
    /// </summary>
    [ComVisible(false)]
    internal sealed class SettingsManager : ExDisposable, ISingleton
    {
        #region Constants

        /// <summary>
        /// Lifetime for folder-entry-ID cache items: 60 * 60 = 3600, one hour when counted in
        /// seconds as the constant's name states.
        /// </summary>
        private const int FOLDER_ENTRYID_SMTPADDRESS_MAP_TIMEOUT_SECONDS = 60 * 60;
        /// <summary>
        /// Lifetime for store-ID cache items: 10 * 60 * 60 = 36000, ten hours in seconds, ten times
        /// the folder cache lifetime.
        /// </summary>
        private const int MAILBOXSTORE_ENTRY_MAP_TIMEOUT_SECONDS = 10 * 60 * 60;

        /// <summary>
        /// Limit for the per-address counter that the mail-event handler raises each time a
        /// received command mail leaves the address's toolbar state Unknown; reaching 25 disables
        /// the toolbar for that address. GetStoreFailureCountIncremented also returns this value
        /// for an address it does not track, so such an address reaches the limit at once.
        /// </summary>
        private const int MAX_FAILURE_COUNT_BEFORE_TOOLBAR_DISABLING = 25;

        private const ToolbarClientTypeEnum TOOLBAR_CLIENTTYPE = ToolbarClientTypeEnum.Outlook;

        internal const bool FastStartupEnabled = true;

        #endregion Constants

        #region Fields

        /// <summary>
        /// Product version reduced to a single long once per process and embedded in every outgoing
        /// command payload that CommunicateWithServer builds.
        /// </summary>
        private static readonly long TOOLBAR_VERSION = Conversion.ConvertVersionNumberToLong(AddinConfiguration.ProductVersion);

        /// <summary>
        /// Add-in that holds the per-address toolbar enabled state; it is also passed to
        /// MailboxProviderFactory every time a provider is requested.
        /// </summary>
        private readonly AddinModule _addinModule;

        /// <summary>
        /// Counter per SMTP address of received command mails that left the toolbar state Unknown.
        /// The constructor seeds it with 0 for every known address, or null if that lookup fails,
        /// and every applied server command resets the address to 0.
        /// </summary>
        private readonly Dictionary<string, int> _smtpAddressStoreFailureCount;
        /// <summary>
        /// Transport last seen working for each address, seeded from configuration.
        /// CommunicateWithServer reads it when the web proxy cannot be used, and the receive paths
        /// overwrite it with WebProxy, AttachmentOnly or BodyAndAttachment according to how the
        /// server answered.
        /// </summary>
        private readonly Dictionary<string, ToolbarSettingsVersionTypeEnum> _smtpAddressSettingsVersionUsed;

        /// <summary>
        /// Mailbox event handlers keyed by store ID. FastStartup fills it with handlers that
        /// started listening, BeginEventHandling enables and subscribes the primary one, and
        /// Dispose detaches and disposes them, then sets the field to null, which FastStartup and
        /// BeginEventHandling test for.
        /// </summary>
        private Dictionary<string, IMailboxEventHandler> _eventHandler = new Dictionary<string, IMailboxEventHandler>(0);

        /// <summary>
        /// Current folder's store, SMTP address and public-folder flag, set on each folder switch
        /// and read by the actions; accessed through the locked properties below.
        /// </summary>
        private Pair<string, StoreTypeEnum> _currentMailboxStoreIdAndType;
        private string _currentSmtpAddress;
        private bool _currentSelfOrAncestorPublicFolderIsMailEnabled;

        /// <summary>
        /// Folder entry ID to resolved address, store data and public-folder flag, so a repeated
        /// switch to the same folder needs no provider or session.
        /// </summary>
        private TimeoutDictionaryCache<string, ToolbarEnableStateFolderCacheItem> _folderEntryIDSMTPAddressMap = new TimeoutDictionaryCache<string, ToolbarEnableStateFolderCacheItem>(FOLDER_ENTRYID_SMTPADDRESS_MAP_TIMEOUT_SECONDS);
        /// <summary>
        /// Store ID to name, type and first SMTP address, shared by every folder of that store; a
        /// miss here is what makes a folder switch reconcile stores and open a session.
        /// </summary>
        private TimeoutDictionaryCache<string, MailboxStoreCacheItem> _storeInfoMap = new TimeoutDictionaryCache<string, MailboxStoreCacheItem>(MAILBOXSTORE_ENTRY_MAP_TIMEOUT_SECONDS);

        /// <summary>
        /// Plugin module GUID to implementing type, filled once by DiscoverPlugins. Only GUIDs
        /// present here can be instantiated when the server sends filter settings.
        /// </summary>
        private readonly Dictionary<Guid, Type> _typeMap = new Dictionary<Guid, Type>(0);
        /// <summary>
        /// Per SMTP address, the settings object of each plugin GUID. ProcessConfiguration stores
        /// the inner dictionary, SetMailFilterUserSettings swaps single entries, and the getters
        /// hand out the stored instances themselves.
        /// </summary>
        private readonly Dictionary<string, Dictionary<Guid, IMailFilterUserSettingsOutlookToolbar>> _smtpAddressFilterSettingsMap = new Dictionary<string, Dictionary<Guid, IMailFilterUserSettingsOutlookToolbar>>(0);

        /// <summary>
        /// Reader/writer lock shared by the three current-state properties and every access to the
        /// filter settings map; the mail-event handler holds the writer side for its whole run,
        /// including the failure-count update.
        /// </summary>
        private readonly IReaderWriterLock SyncObject = new MonitorReaderWriterLock();

        /// <summary>
        /// Set after the first assembly scan whether or not any plugin was found, so later
        /// DiscoverPlugins calls return at once.
        /// </summary>
        private bool _pluginsDiscovered;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Builds the manager for the given add-in. Stores are registered first; the default store,
        /// the current address and both per-address dictionaries are then looked up through the
        /// provider's store data. Each of these steps catches and traces its own errors, so a
        /// failing lookup leaves null in its field instead of stopping construction.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exceptions are handled properly")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP002:Don't ignore created IDisposable.", Justification = "<Pending>")]
        internal SettingsManager(AddinModule addinModule)
            : base(false)
        {
            this._addinModule = addinModule;

            this.RegisterMailboxes();

            this.CurrentMailboxStoreIdAndType = this.GetDefaultMailboxStoreIdAndType();
            // The current address starts as the first SMTP address of the default store.
            this.CurrentSmtpAddress = this.GetSmtpAddressFromStoreIdAndType(this.CurrentMailboxStoreIdAndType);

            this._smtpAddressStoreFailureCount = this.GetSmtpAddressDefaultFailureCount();
            this._smtpAddressSettingsVersionUsed = this.GetSmtpAddressDefaultToolbarSettingsVersionUsed();
        }

        /// <summary>
        /// Parameterless constructor that leaves _addinModule and both per-address dictionaries
        /// null; the field initializers still create the caches, maps and lock.
        /// </summary>
        private SettingsManager()
        {
        }

        #endregion Constructors

        #region Internal Properties

        /// <summary>
        /// Each getter copies the field under SyncObject's reader lock and returns the copy after
        /// release; each setter takes the writer lock. In this class the pair is only ever replaced
        /// whole, so a reader sees either the old or the new store.
        /// </summary>
        internal Pair<string, StoreTypeEnum> CurrentMailboxStoreIdAndType
        {
            get
            {
                Pair<string, StoreTypeEnum> resultValue;
                using (ReaderWriterLockManager readerWriterLockManager = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
                {
                    resultValue = this._currentMailboxStoreIdAndType;
                }

                return resultValue;
            }

            set
            {
                using (ReaderWriterLockManager readerWriterLockManager = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
                {
                    this._currentMailboxStoreIdAndType = value;
                }
            }
        }

        /// <summary>
        /// Action address used by block, unblock, empty-folder and settings operations. It is null
        /// when the current folder's store has no resolvable address, as for a public folder with
        /// no mail-enabled self or ancestor.
        /// </summary>
        internal string CurrentSmtpAddress
        {
            get
            {
                string resultValue;
                using (ReaderWriterLockManager readerWriterLockManager = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
                {
                    resultValue = this._currentSmtpAddress;
                }

                return resultValue;
            }

            set
            {
                using (ReaderWriterLockManager readerWriterLockManager = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
                {
                    this._currentSmtpAddress = value;
                }
            }
        }

        /// <summary>
        /// True when the current folder or one of its ancestors is a mail-enabled public folder;
        /// set by OutlookExplorerBeforeFolderSwitch and cached per folder together with the
        /// address.
        /// </summary>
        internal bool CurrentSelfOrAncestorPublicFolderIsMailEnabled
        {
            get
            {
                bool resultValue;
                using (ReaderWriterLockManager readerWriterLockManager = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
                {
                    resultValue = this._currentSelfOrAncestorPublicFolderIsMailEnabled;
                }

                return resultValue;
            }

            set
            {
                using (ReaderWriterLockManager readerWriterLockManager = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
                {
                    this._currentSelfOrAncestorPublicFolderIsMailEnabled = value;
                }
            }
        }

        #endregion Internal Properties

        #region Private Methods

        /// <summary>
        /// Asks a short-lived provider for the default store's ID and type and disposes the
        /// provider before returning. Null comes back when no provider can be created, when the
        /// provider reports no default, or when it throws; each case is traced separately.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        private Pair<string, StoreTypeEnum> GetDefaultMailboxStoreIdAndType()
        {
            IMailboxProvider provider = null;
            try
            {
                provider = MailboxProviderFactory.GetProvider(this._addinModule);
                if (provider != null)
                {
                    Pair<string, StoreTypeEnum> storeIdAndType = provider.GetDefaultMailboxStoreIdAndType();

                    if (storeIdAndType != null)
                    {
                        return storeIdAndType;
                    }

                    TraceManager.TraceSource.TraceEvent(
                        TraceEventType.Error, 0,
                        "SettingsManager.GetDefaultMailboxStoreIdAndType() :: Failed to acquire default mailbox storeID object");
                }
                else
                {
                    TraceManager.TraceSource.TraceEvent(
                        TraceEventType.Error, 0,
                        "SettingsManager.GetDefaultMailboxStoreIdAndType() :: Failed to acquire MailboxProvider object");
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.GetDefaultMailboxStoreIdAndType() failed ; {0} ;\n{1}",
                    ex.Message, ex.StackTrace);
            }
            finally
            {
                if (provider != null)
                {
                    provider.Dispose();
                    provider = null;
                }
            }

            return null;
        }

        /// <summary>
        /// Opens its own provider, resolves the address through the static overload with no
        /// heuristics and no session, and disposes the provider; any failure gives null. Used where
        /// no provider is at hand, as in the constructor and the mail-event handler.
        /// </summary>
        private string GetSmtpAddressFromStoreIdAndType(Pair<string, StoreTypeEnum> storeIdAndType)
        {
            IMailboxProvider provider = null;
            try
            {
                provider = MailboxProviderFactory.GetProvider(this._addinModule);
                if (provider != null)
                {
                    return GetSmtpAddressFromStoreIdAndType(storeIdAndType, provider, false, null);
                }

                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.GetSmtpAddressFromStoreIdAndType(storeIdAndType) :: Failed to acquire MailboxProvider object");
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.GetSmtpAddressFromStoreIdAndType(storeIdAndType) failed ; {0} ;\n{1}",
                    ex.Message, ex.StackTrace);
            }
            finally
            {
                if (provider != null)
                {
                    provider.Dispose();
                    provider = null;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first entry of the cached store's SMTP address list, so a store with several
        /// addresses is represented by that one alone. Null when the store is not cached, has no
        /// addresses or the lookup throws. useHeuristicsInSearch and session go straight to the
        /// provider.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        private static string GetSmtpAddressFromStoreIdAndType(Pair<string, StoreTypeEnum> storeIdAndType, IMailboxProvider provider, bool useHeuristicsInSearch, ISession session)
        {
            try
            {
                MailboxStore mailboxStore = provider.GetCachedMailboxStore(storeIdAndType, useHeuristicsInSearch, session);
                if (mailboxStore != null)
                {
                    if (mailboxStore.SmtpAddressList.Count > 0)
                    {
                        return mailboxStore.SmtpAddressList[0];
                    }

                    TraceManager.TraceSource.TraceEvent(
                        TraceEventType.Error, 0,
                        "SettingsManager.GetSmtpAddressFromStoreIdAndType(storeIdAndType,provider,useHeuristicsInSearch) :: Failed to acquire mailbox SMTP address (SmtpAddressList.Count=0) (\"{0}\",{1})",
                        storeIdAndType.First, Enum.GetName(typeof(StoreTypeEnum), storeIdAndType.Second), useHeuristicsInSearch);
                }
                else
                {
                    TraceManager.TraceSource.TraceEvent(
                        TraceEventType.Error, 0,
                        "SettingsManager.GetSmtpAddressFromStoreIdAndType(storeIdAndType,provider,useHeuristicsInSearch) :: Failed to acquire cached mailbox store (\"{0}\",{1},{2})",
                        storeIdAndType.First, Enum.GetName(typeof(StoreTypeEnum), storeIdAndType.Second), useHeuristicsInSearch);
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.GetSmtpAddressFromStoreIdAndType(storeIdAndType,provider,useHeuristicsInSearch) failed ; (\"{0}\",{1},{2}) {3} ;\n{4}",
                    storeIdAndType.First, Enum.GetName(typeof(StoreTypeEnum), storeIdAndType.Second), useHeuristicsInSearch, ex.Message, ex.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Lets a short-lived provider register the session's mailbox stores. A false result, a
        /// missing provider or an exception is only traced, so construction continues in every
        /// case.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        private void RegisterMailboxes()
        {
            IMailboxProvider provider = null;
            try
            {
                provider = MailboxProviderFactory.GetProvider(this._addinModule);
                if (provider != null)
                {
                    if (!provider.RegisterMailboxStores())
                    {
                        TraceManager.TraceSource.TraceEvent(
                            TraceEventType.Error, 0,
                            "SettingsManager.RegisterMailboxes() :: Failed to register mailboxes");
                    }
                }
                else
                {
                    TraceManager.TraceSource.TraceEvent(
                        TraceEventType.Error, 0,
                        "SettingsManager.RegisterMailboxes() :: Failed to acquire MailboxProvider object");
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.RegisterMailboxes() failed ; {0} ;\n{1}",
                    ex.Message, ex.StackTrace);
            }
            finally
            {
                if (provider != null)
                {
                    provider.Dispose();
                    provider = null;
                }
            }
        }

        /// <summary>
        /// Builds a zero counter for every SMTP address of every known store; an address listed by
        /// two stores is added once. Example: store 1 with A and B and store 2 with B and C give
        /// {A:0, B:0, C:0}. No provider, or any exception during the walk, returns null rather than
        /// a partial dictionary.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        private Dictionary<string, int> GetSmtpAddressDefaultFailureCount()
        {
            Dictionary<string, int> resultValue = new Dictionary<string, int>(0);

            IMailboxProvider provider = null;

            try
            {
                provider = MailboxProviderFactory.GetProvider(this._addinModule);
                if (provider != null)
                {
                    List<Pair<string, StoreTypeEnum>> mailboxStoreIdAndTypeList = provider.GetMailboxStoreIdAndTypeList();
                    foreach (Pair<string, StoreTypeEnum> mailboxStoreIdAndType in mailboxStoreIdAndTypeList)
                    {
                        MailboxStore mailboxStore = provider.GetCachedMailboxStore(mailboxStoreIdAndType);
                        foreach (string smtpAddress in mailboxStore.SmtpAddressList)
                        {
                            if (!resultValue.ContainsKey(smtpAddress))
                            {
                                resultValue.Add(smtpAddress, 0);
                            }
                        }
                    }

                    return resultValue;
                }

                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.GetSmtpAddressDefaultFailureCount() :: Failed to acquire MailboxProvider object");
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.GetSmtpAddressDefaultFailureCount() failed ; {0} ;\n{1}",
                    ex.Message, ex.StackTrace);
            }
            finally
            {
                if (provider != null)
                {
                    provider.Dispose();
                    provider = null;
                }
            }

            return null;
        }

        /// <summary>
        /// Same walk as the failure-count seed, but each address maps to the transport type
        /// configuration holds for it. The value depends only on the address, so the first store
        /// listing it decides nothing beyond its presence; failures return null.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        private Dictionary<string, ToolbarSettingsVersionTypeEnum> GetSmtpAddressDefaultToolbarSettingsVersionUsed()
        {
            Dictionary<string, ToolbarSettingsVersionTypeEnum> resultValue = new Dictionary<string, ToolbarSettingsVersionTypeEnum>(0);

            IMailboxProvider provider = null;

            try
            {
                provider = MailboxProviderFactory.GetProvider(this._addinModule);
                if (provider != null)
                {
                    List<Pair<string, StoreTypeEnum>> mailboxStoreIdAndTypeList = provider.GetMailboxStoreIdAndTypeList();
                    foreach (Pair<string, StoreTypeEnum> mailboxStoreIdAndType in mailboxStoreIdAndTypeList)
                    {
                        MailboxStore mailboxStore = provider.GetCachedMailboxStore(mailboxStoreIdAndType);
                        foreach (string smtpAddress in mailboxStore.SmtpAddressList)
                        {
                            if (!resultValue.ContainsKey(smtpAddress))
                            {
                                resultValue.Add(smtpAddress, AddinConfiguration.GetToolbarSettingsVersionType(smtpAddress));
                            }
                        }
                    }

                    return resultValue;
                }

                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.GetSmtpAddressDefaultToolbarSettingsVersionUsed() :: Failed to acquire MailboxProvider object");
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.GetSmtpAddressDefaultToolbarSettingsVersionUsed() failed ; {0} ;\n{1}",
                    ex.Message, ex.StackTrace);
            }
            finally
            {
                if (provider != null)
                {
                    provider.Dispose();
                    provider = null;
                }
            }

            return null;
        }

        /// <summary>
        /// Scans the executing assembly once for types implementing the toolbar filter-settings
        /// interface and creates one instance of each only to read its ModuleGuid. A type that
        /// fails to instantiate, or whose GUID is already registered (Dictionary.Add throws on a
        /// duplicate key), is skipped by the empty catch, so the first type found for a GUID wins.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        private void DiscoverPlugins()
        {
            if (!this._pluginsDiscovered)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Verbose, 0,
                    "SettingsManager.DiscoverPlugins() :: Begin");

                Assembly ac = System.Reflection.Assembly.GetExecutingAssembly();

                foreach (string typeName in AssemblyInspector.PerformSearch(ac, new Type[] { typeof(IMailFilterUserSettingsOutlookToolbar) }, false))
                {
                    try
                    {
                        object obj = AssemblyInspector.CreateInstance(typeName, ac);
                        if (obj != null && obj is IMailFilterUserSettingsOutlookToolbar)
                        {
                            IMailFilterUserSettingsOutlookToolbar mailFilterUserSettingsOutlookToolbar = obj as IMailFilterUserSettingsOutlookToolbar;

                            this._typeMap.Add(mailFilterUserSettingsOutlookToolbar.ModuleGuid, mailFilterUserSettingsOutlookToolbar.GetType());

                            TraceManager.TraceSource.TraceEvent(
                                TraceEventType.Information, 0,
                                @"Plugin found: ""{0}""",
                                mailFilterUserSettingsOutlookToolbar.ModuleGuid);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                this._pluginsDiscovered = true;

                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Verbose, 0,
                    "SettingsManager.DiscoverPlugins() :: End");
            }
        }

        /// <summary>
        /// Sends the filter settings of every address that uses communicationSmtpAddress as its
        /// server channel, one serialized block per address, in a single FilterSettings command. If
        /// any address lacks a block, or the send fails, the toolbar is disabled for the
        /// communication address. usedSimulatedSendReceiveClick carries what the send reported;
        /// exceptions are traced and swallowed.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        private void InitializeServerCommunication(IMailboxProvider provider, ISession session, string communicationSmtpAddress, List<string> allMailboxSMTPAddressList, out bool usedSimulatedSendReceiveClick)
        {
            usedSimulatedSendReceiveClick = false;
            try
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Verbose, 0,
                    "SettingsManager.InitializeServerCommunication() :: Begin ; E-mail address: \"{0}\"",
                    communicationSmtpAddress);

                // Plugins must be known before GetSmtpAddressFilterSettings, which yields one
                // entry per discovered plugin type; with none discovered every address has zero
                // settings and the toolbar is disabled further down.
                this.DiscoverPlugins();

                List<string> actionSmtpAddressList = new List<string>(allMailboxSMTPAddressList.Count);
                // Keeps addresses with no override channel and those whose override equals this
                // communication address, ignoring case. Example: addresses A, B and C, with B
                // overridden to X and communication address A, give [A, C].
                foreach (string smtpAddress in allMailboxSMTPAddressList)
                {
                    string overrideCommunicationSmtpAddress = AddinConfiguration.GetOverrideCommunicationSmtpAddressForActionSmtpAddress(smtpAddress);
                    if (string.IsNullOrEmpty(overrideCommunicationSmtpAddress) ||
                        Functions.StringCompareIgnoreCase(overrideCommunicationSmtpAddress, communicationSmtpAddress))
                    {
                        actionSmtpAddressList.Add(smtpAddress);
                    }
                }

                // data[i] must describe actionSmtpAddressList[i]; the send below requires both
                // lists to have the same count.
                List<string> data = new List<string>(actionSmtpAddressList.Count);

                List<IMailFilterUserSettingsOutlookToolbar> filterSettings = this.GetSmtpAddressFilterSettings(communicationSmtpAddress);
                // The first block added is always the communication address's own settings, so
                // that address is moved to index 0 to keep the index pairing.
                if (!string.IsNullOrEmpty(communicationSmtpAddress) && filterSettings.Count > 0)
                {
                    string overrideCommunicationSmtpAddress = AddinConfiguration.GetOverrideCommunicationSmtpAddressForActionSmtpAddress(communicationSmtpAddress);
                    // Finds the communication address or its override. Index 0 needs no move and
                    // -1 leaves the list as built; otherwise the entry is removed and the
                    // override, or the communication address when there is no override, is
                    // inserted at the front. Example: [C, A] with communication A and no override
                    // becomes [A, C].
                    int indexToPutCommunicationSMTPAddressFirst = actionSmtpAddressList.FindIndex(delegate(
                        string current)
                        {
                            return (current == communicationSmtpAddress) || (current == overrideCommunicationSmtpAddress);
                        });
                    if (indexToPutCommunicationSMTPAddressFirst > 0)
                    {
                        actionSmtpAddressList.RemoveAt(indexToPutCommunicationSMTPAddressFirst);
                        actionSmtpAddressList.Insert(0, string.IsNullOrEmpty(overrideCommunicationSmtpAddress) ? communicationSmtpAddress : overrideCommunicationSmtpAddress);
                    }

                    // When configuration says the server owns the settings, every entry is flagged
                    // IsNullSettings just while the list is serialized and set to false right
                    // after.
                    if (AddinConfiguration.PrimaryOwnerOfSettings == ToolbarClientPrimaryOwnerOfSettingsEnum.Server)
                    {
                        SetIsNullSettings(filterSettings, true);
                    }

                    IMailFilterUserSettingsOutlookToolbar[] filterSettingsArray = filterSettings.ToArray();
                    // FormatFilterSettingsData turns the whole list into one string, so one data
                    // entry covers every plugin of an address.
                    data.Add(UserOutlookToolbarConfigurationMailHandler.FormatFilterSettingsData(filterSettingsArray));

                    if (AddinConfiguration.PrimaryOwnerOfSettings == ToolbarClientPrimaryOwnerOfSettingsEnum.Server)
                    {
                        SetIsNullSettings(filterSettings, false);
                    }

                    // Secondary addresses add a block only when plugins produced settings for
                    // them; an address with none is traced and leaves data one entry short, which
                    // later stops the send. This comparison with the communication address is
                    // exact and case-sensitive, unlike the override checks above.
                    foreach (string smtpAddress in actionSmtpAddressList)
                    {
                        if (smtpAddress != communicationSmtpAddress)
                        {
                            filterSettings = this.GetSmtpAddressFilterSettings(smtpAddress);
                            if (!string.IsNullOrEmpty(smtpAddress) && filterSettings.Count > 0)
                            {
                                if (AddinConfiguration.PrimaryOwnerOfSettings == ToolbarClientPrimaryOwnerOfSettingsEnum.Server)
                                {
                                    SetIsNullSettings(filterSettings, true);
                                }

                                filterSettingsArray = filterSettings.ToArray();
                                data.Add(UserOutlookToolbarConfigurationMailHandler.FormatFilterSettingsData(filterSettingsArray));

                                if (AddinConfiguration.PrimaryOwnerOfSettings == ToolbarClientPrimaryOwnerOfSettingsEnum.Server)
                                {
                                    SetIsNullSettings(filterSettings, false);
                                }
                            }
                            else
                            {
                                TraceManager.TraceSource.TraceEvent(
                                    TraceEventType.Error, 0,
                                    "SettingsManager.InitializeServerCommunication() :: No secondary settings found" + (!string.IsNullOrEmpty(smtpAddress) ? (" for SMTP address: \"" + smtpAddress + "\"") : string.Empty));
                            }
                        }
                    }
                }
                else
                {
                    TraceManager.TraceSource.TraceEvent(
                        TraceEventType.Error, 0,
                        "SettingsManager.InitializeServerCommunication() :: No primary settings found" + (!string.IsNullOrEmpty(communicationSmtpAddress) ? (" for SMTP address: \"" + communicationSmtpAddress + "\"") : string.Empty));
                }

                // Sends only with a non-empty communication address and exactly one block per
                // action address. Example: list [A, C] where C had no settings gives a data count
                // of 1 against 2, so nothing is sent and A's toolbar is disabled.
                if (!string.IsNullOrEmpty(communicationSmtpAddress) && data.Count == actionSmtpAddressList.Count)
                {
                    bool succeeded = this.CommunicateWithServer(provider, session, communicationSmtpAddress, actionSmtpAddressList, ToolbarCommandTypeEnum.FilterSettings, data, true, out usedSimulatedSendReceiveClick);
                    if (!succeeded)
                    {
                        TraceManager.TraceSource.TraceEvent(
                            TraceEventType.Error, 0,
                            "SettingsManager.InitializeServerCommunication() :: Failed to notify the server about initialization - Failed to send initializing system mail - Disabling toolbar");

                        this._addinModule.SetToolbarEnabledState(communicationSmtpAddress, TriState.False, CurrentSmtpAddress);
                    }
                }
                else
                {
                    TraceManager.TraceSource.TraceEvent(
                        TraceEventType.Error, 0,
                        "SettingsManager.InitializeServerCommunication() :: Settings missing" + (!string.IsNullOrEmpty(communicationSmtpAddress) ? (" for SMTP address: \"" + communicationSmtpAddress + "\"") : string.Empty) + " - Disabling toolbar");

                    this._addinModule.SetToolbarEnabledState(communicationSmtpAddress, TriState.False, CurrentSmtpAddress);
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.InitializeServerCommunication() failed ; {0} ;\n{1}",
                    ex.Message, ex.StackTrace);
            }
            finally
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Verbose, 0,
                    "SettingsManager.InitializeServerCommunication() :: End");
            }
        }

        /// <summary>
        /// Sets the same IsNullSettings value on every plugin settings object in the list; called
        /// in pairs around serialization.
        /// </summary>
        private static void SetIsNullSettings(List<IMailFilterUserSettingsOutlookToolbar> list, bool isNullSetting)
        {
            foreach (IMailFilterUserSettingsOutlookToolbar filterSettings in list)
            {
                filterSettings.IsNullSettings = isNullSetting;
            }
        }

        /// <summary>
        /// Returns one settings object per discovered plugin type, in _typeMap order, for the
        /// address. A type with no stored settings for the address gets a fresh instance flagged
        /// IsNullSettings that is not added to the stored map. Stored instances are returned as
        /// they are, so flag changes made on the list reach the map; the reader lock covers only
        /// building the list.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        private List<IMailFilterUserSettingsOutlookToolbar> GetSmtpAddressFilterSettings(string smtpAddress)
        {
            using (ReaderWriterLockManager readerWriterLockManager = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
            {
                Dictionary<Guid, IMailFilterUserSettingsOutlookToolbar> filterSettingsMap = this.GetSmtpAddressFilterSettingsMap(smtpAddress);

                List<IMailFilterUserSettingsOutlookToolbar> filterSettings = new List<IMailFilterUserSettingsOutlookToolbar>();
                foreach (KeyValuePair<Guid, Type> keyValuePair in this._typeMap)
                {
                    IMailFilterUserSettingsOutlookToolbar instance;
                    if (filterSettingsMap.TryGetValue(keyValuePair.Key, out instance) == false)
                    {
                        instance = AssemblyInspector.CreateInstance(keyValuePair.Value) as IMailFilterUserSettingsOutlookToolbar;
                        instance.IsNullSettings = true;
                    }

                    if (instance != null)
                    {
                        filterSettings.Add(instance);
                    }
                }

                return filterSettings;
            }
        }

        /// <summary>
        /// Sends a toolbar command for the listed action addresses through the channel of
        /// communicationSmtpAddress and returns whether a transport reported success. The web proxy
        /// is tried first; if it has no URL or fails, the address's remembered transport is used,
        /// with WebProxy itself mapped to AttachmentOnly, and the payload goes out as system mail
        /// from that address's store.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        private bool CommunicateWithServer(IMailboxProvider provider, ISession session, string communicationSmtpAddress, List<string> actionSmtpAddressList, ToolbarCommandTypeEnum actionType, List<string> actionData, bool forceSendImmediately, out bool usedSimulatedSendReceiveClick)
        {
            TraceManager.TraceSource.TraceEvent(
                TraceEventType.Verbose, 0,
                "SettingsManager.CommunicateWithServer() :: Begin ; E-mail address: \"{0}\" ; Action type: \"{1}\" ; Action e-mail addresses: \"{2}\"",
                communicationSmtpAddress, Enum.GetName(typeof(ToolbarCommandTypeEnum), actionType), string.Join(",", actionSmtpAddressList.ToArray()));

            bool succeeded = false;

            usedSimulatedSendReceiveClick = false;

            // The value starts at WebProxy, so every call enters the web proxy case first; the
            // fallback transport is chosen inside it.
            ToolbarSettingsVersionTypeEnum toolbarSettingsVersionType = ToolbarSettingsVersionTypeEnum.WebProxy;
            switch (toolbarSettingsVersionType)
            {
                case ToolbarSettingsVersionTypeEnum.WebProxy:
                    {
                        // Use web proxy if defined (or try autodetect)
                        string toolbarWebProxyUrl = AddinConfiguration.GetWebProxyUrl(communicationSmtpAddress);

                        // Configured URL and registry override for this address; when both are
                        // empty a default URL is tried.
                        string overrideToolbarWebProxyUrl = AddinConfiguration.GetOverrideWebProxyUrl(communicationSmtpAddress);

                        if (string.IsNullOrEmpty(toolbarWebProxyUrl) && string.IsNullOrEmpty(overrideToolbarWebProxyUrl))
                        {
                            try
                            {
                                MailboxStore mailboxStore = provider.GetCachedMailboxStore(this.GetDefaultMailboxStoreIdAndType(), true, session);
                                if ((mailboxStore != null) && mailboxStore.IsExchange)
                                {
                                    Uri toolbarWebProxyUri;
                                    if (Uri.TryCreate("http://" + UserOutlookToolbarConfigurationMailHandler.FormatWebProxyUrl(mailboxStore.ServerName, 5000), UriKind.Absolute, out toolbarWebProxyUri))
                                    {
                                        toolbarWebProxyUrl = "http://" + UserOutlookToolbarConfigurationMailHandler.FormatWebProxyUrl(mailboxStore.ServerName, 5000);

                                        TraceManager.TraceSource.TraceInformation(
                                            "Attempting default web proxy URL: \"{0}\", for communication SMTP address: \"{1}\"",
                                            toolbarWebProxyUrl, communicationSmtpAddress);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                TraceManager.TraceSource.TraceEvent(
                                    TraceEventType.Error, 0,
                                    "Failed to retrieve default web proxy URL ; {0} ;\n{1}",
                                    ex.Message, ex.StackTrace);
                            }
                        }

                        // When both a URL and an override exist, the override is normalised
                        // through FormatWebProxyUrl and replaces the URL if the two differ
                        // ignoring case.
                        if (!string.IsNullOrEmpty(toolbarWebProxyUrl) && !string.IsNullOrEmpty(overrideToolbarWebProxyUrl))
                        {
                            overrideToolbarWebProxyUrl = UserOutlookToolbarConfigurationMailHandler.FormatWebProxyUrl(new Uri(overrideToolbarWebProxyUrl));

                            if (!Functions.StringCompareIgnoreCase(toolbarWebProxyUrl, overrideToolbarWebProxyUrl))
                            {
                                toolbarWebProxyUrl = overrideToolbarWebProxyUrl;
                                TraceManager.TraceSource.TraceInformation(
                                    "Using registry assigned override web proxy URL: \"{0}\", for the communication SMTP address: \"{1}\"",
                                    overrideToolbarWebProxyUrl, communicationSmtpAddress);
                            }
                        }

                        // Proxy path: every action address and data block is packed, wrapped for
                        // the proxy and posted, and SendSystemMail_ViaWebProxy also applies any
                        // commands in the reply. With no URL, or after a failed post, the
                        // remembered transport of the communication address is read instead.
                        if (!string.IsNullOrEmpty(toolbarWebProxyUrl))
                        {
                            byte[] dataToSend = UserOutlookToolbarConfigurationMailHandler.FormatConfigurationForTransfer_ViaWebProxy(ToolbarCommandDirectionEnum.ToolbarToServer, actionType, ToolbarClientTypeEnum.Outlook, TOOLBAR_VERSION, actionSmtpAddressList, actionData);

                            byte[] webProxyGetData;
                            UserOutlookToolbarConfigurationMailHandler.CreateToolbarFilterConfigurationChangedMail_ViaWebProxy(dataToSend, out webProxyGetData);

                            if (!this.SendSystemMail_ViaWebProxy(provider, session, communicationSmtpAddress, toolbarWebProxyUrl, webProxyGetData))
                            {
                                toolbarSettingsVersionType = this._smtpAddressSettingsVersionUsed[communicationSmtpAddress];
                            }
                            else
                            {
                                succeeded = true;
                            }
                        }
                        else
                        {
                            toolbarSettingsVersionType = this._smtpAddressSettingsVersionUsed[communicationSmtpAddress];
                        }
                    }

                    // None of the mail branches below handles WebProxy, so a failed proxy with
                    // WebProxy remembered becomes AttachmentOnly; a successful proxy keeps
                    // WebProxy and skips all of them.
                    if (!succeeded)
                    {
                        if (toolbarSettingsVersionType == ToolbarSettingsVersionTypeEnum.WebProxy)
                        {
                            toolbarSettingsVersionType = ToolbarSettingsVersionTypeEnum.AttachmentOnly;
                        }
                    }

                    break;
            }

            // The body transport passes only actionData[0] and no address list to the formatter.
            if (toolbarSettingsVersionType == ToolbarSettingsVersionTypeEnum.BodyOnly)
            {
                // Use only e-mail body
                string dataToSend = UserOutlookToolbarConfigurationMailHandler.FormatConfigurationForTransfer_WithBody(ToolbarCommandDirectionEnum.ToolbarToServer, actionType, ToolbarClientTypeEnum.Outlook, TOOLBAR_VERSION, actionData[0]);

                string subject;
                string body;
                UserOutlookToolbarConfigurationMailHandler.CreateToolbarFilterConfigurationChangedMail_WithBody(dataToSend, out subject, out body);

                succeeded = SendSystemMail(provider, session, communicationSmtpAddress, subject, body, forceSendImmediately, out usedSimulatedSendReceiveClick);
            }
            else if (toolbarSettingsVersionType == ToolbarSettingsVersionTypeEnum.AttachmentOnly)
            {
                // Use only attachments
                byte[] dataToSend = UserOutlookToolbarConfigurationMailHandler.FormatConfigurationForTransfer_WithAttachment(
                    ToolbarCommandDirectionEnum.ToolbarToServer,
                    actionType,
                    ToolbarClientTypeEnum.Outlook,
                    TOOLBAR_VERSION,
                    actionSmtpAddressList,
                    actionData);

                // The attachment transport packs the full address list and every data block, as
                // the proxy payload does, into one attachment.
                string subject;
                string body;
                byte[] attachmentData;
                UserOutlookToolbarConfigurationMailHandler.CreateToolbarFilterConfigurationChangedMail_WithAttachment(dataToSend, out subject, out body, out attachmentData);

                succeeded = SendSystemMail_WithAttachment(provider, session, communicationSmtpAddress, subject, body, attachmentData, forceSendImmediately, out usedSimulatedSendReceiveClick);
            }
            else if (toolbarSettingsVersionType == ToolbarSettingsVersionTypeEnum.BodyAndAttachment)
            {
                // Use both e-mail body and attachments
                string bodyTxt;
                // The body-and-attachment transport also uses only actionData[0]; the formatter
                // splits it into body text and attachment bytes, and the final mail is built from
                // both.
                byte[] attachmentData;
                UserOutlookToolbarConfigurationMailHandler.FormatConfigurationForTransfer_WithBodyAndAttachment(
                    ToolbarCommandDirectionEnum.ToolbarToServer,
                    actionType,
                    ToolbarClientTypeEnum.Outlook,
                    TOOLBAR_VERSION,
                    actionData[0],
                    out bodyTxt,
                    out attachmentData);

                string subject;
                string body;
                byte[] finalAttachmentData;
                UserOutlookToolbarConfigurationMailHandler.CreateToolbarFilterConfigurationChangedMail_WithBodyAndAttachment(bodyTxt, attachmentData, out subject, out body, out finalAttachmentData);

                succeeded = SendSystemMail_WithAttachment(provider, session, communicationSmtpAddress, subject, body, finalAttachmentData, forceSendImmediately, out usedSimulatedSendReceiveClick);
            }

            TraceManager.TraceSource.TraceEvent(
                TraceEventType.Verbose, 0,
                "SettingsManager.CommunicateWithServer() :: End{0}",
                succeeded ? string.Empty : " ; Send successful: \"False\"");

            return succeeded;
        }

        /// <summary>
        /// Starts a mailbox event handler for each store the user reaches with both store and
        /// delegated access, excluding public folder stores and stores already in _eventHandler. A
        /// handler is kept only when BeginListening returns true; otherwise, or when creating it
        /// throws, the inner finally disposes it. Returns true once a valid session was walked,
        /// even if no handler started.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP002:Don't ignore created IDisposable.", Justification = "<Pending>")]
        internal bool FastStartup()
        {
            TraceManager.TraceSource.TraceEvent(
                TraceEventType.Verbose, 0,
                "SettingsManager.FastStartup() :: Begin");

            bool resultValue = false;

            IMailboxProvider provider = null;
            ISession session = null;
            IStore[] stores = null;

            try
            {
                provider = MailboxProviderFactory.GetProvider(this._addinModule);
                if (provider != null)
                {
                    session = provider.GetSession();
                    if (session != null && session.IsValidObject)
                    {
                        stores = session.Stores;
                        foreach (IStore store in stores)
                        {
                            // Unlike BeginEventHandling, stores without delegated access are
                            // skipped here without changing any toolbar state.
                            if (store.UserHasStoreAccess && store.UserHasDelegatedAccess)
                            {
                                StoreTypeEnum storeType = store.StoreType;
                                if (storeType != StoreTypeEnum.PublicFolders)
                                {
                                    string storeId = store.StoreID;
                                    if (storeId != null)
                                    {
                                        // Stores that already have a handler are left alone, so
                                        // calling this again adds handlers only for stores not
                                        // seen before.
                                        if (_eventHandler != null && !_eventHandler.ContainsKey(storeId))
                                        {
                                            IMailboxEventHandler eventHandler = null;
                                            try
                                            {
                                                eventHandler = provider.CreateMailboxEventHandler(session, store);
                                                if (eventHandler.BeginListening())
                                                {
                                                    _eventHandler.Add(storeId, eventHandler);
                                                    // Clearing the local hands ownership to the
                                                    // dictionary, so the finally below disposes only a
                                                    // handler that was not stored.
                                                    eventHandler = null;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                TraceManager.TraceSource.TraceEvent(
                                                    TraceEventType.Error, 0,
                                                    "SettingsManager.FastStartup() failed to start listening on {2} ; {0} ;\n{1}",
                                                    ex.Message, ex.StackTrace, storeId);
                                            }
                                            finally
                                            {
                                                if (eventHandler != null)
                                                {
                                                    eventHandler.Dispose();
                                                    eventHandler = null;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        resultValue = true;
                    }
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.FastStartup() failed ; {0} ;\n{1}",
                    ex.Message, ex.StackTrace);
            }
            finally
            {
                if (session != null)
                {
                    session.Dispose();
                    session = null;
                }

                if (provider != null)
                {
                    provider.Dispose();
                    provider = null;
                }

                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Verbose, 0,
                    "SettingsManager.FastStartup() :: End");
            }

            return resultValue;
        }

        /// <summary>
        /// Main startup pass over all stores of a fresh session, relying on handlers FastStartup
        /// created. The first loop records each accessible store and its addresses in the
        /// environment; the second assigns priorities, disables addresses that cannot communicate
        /// and wires the primary store's handler. Settings then go to the server for the primary
        /// address and for other primary Exchange stores. Returns true when any address sits in a
        /// store type that supports communication.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP002:Don't ignore created IDisposable.", Justification = "<Pending>")]
        internal bool BeginEventHandling(out bool usedSimulatedSendReceiveClick)
        {
            bool resultValue = false;

            usedSimulatedSendReceiveClick = false;

            IMailboxProvider provider = null;
            ISession session = null;
            IStore[] stores = null;

            try
            {
                provider = MailboxProviderFactory.GetProvider(this._addinModule);
                if (provider != null)
                {
                    session = provider.GetSession();
                    if (session != null && session.IsValidObject)
                    {
                        // Without the environment singleton the method returns false before any
                        // store is touched; the finally still disposes session and provider.
                        OutlookToolbarEnvironment enviroment = ObjectContainer.ResolveSingleton<ToolbarEnvironment>(true) as OutlookToolbarEnvironment;
                        if (enviroment == null)
                        {
                            TraceManager.TraceSource.TraceEvent(
                                TraceEventType.Error, 0,
                                "SettingsManager.BeginEventHandling() :: Failed to acquire OutlookToolbarEnvironment object");

                            return false;
                        }

                        List<WrappedRDOStore> delegatedInboxFolderStores = new List<WrappedRDOStore>(0);
                        IMailboxEventHandler primaryEventHandler = null;
                        string primaryStoreId = null;
                        string primaryMailboxName = null;
                        string primarySmtpAddress = null;
                        // Used only to mark the default store in the trace, by comparing pair hash
                        // codes.
                        Pair<string, StoreTypeEnum> defaultStoreIdAndType = provider.GetDefaultMailboxStoreIdAndType();
                        List<string> allMailboxSMTPAddressList = new List<string>(0);

                        stores = session.Stores;

                        TraceManager.TraceSource.TraceEvent(
                            TraceEventType.Verbose, 0,
                            "SettingsManager.BeginEventHandling() :: Discover store and mailboxes :: Begin");

                        foreach (IStore store in stores)
                        {
                            if (store.UserHasStoreAccess)
                            {
                                string storeId = store.StoreID;
                                StoreTypeEnum storeType = store.StoreType;
                                Pair<string, StoreTypeEnum> storeIdAndType = new Pair<string, StoreTypeEnum>(storeId, storeType);

                                string overrideSmtpAddress = AddinConfiguration.GetOverrideSmtpAddress(storeId, true);
                                List<string> smtpAddressList = new List<string>(0);
                                List<string> publicFolderEntryIDList = new List<string>(0);
                                // A registry override replaces the store's address list with that
                                // one address; otherwise the provider's cached store supplies
                                // addresses and public folder entry IDs, and both stay empty when
                                // the store is not cached.
                                if (string.IsNullOrEmpty(overrideSmtpAddress))
                                {
                                    MailboxStore mailboxStore = provider.GetCachedMailboxStore(storeIdAndType);
                                    if (mailboxStore != null)
                                    {
                                        smtpAddressList = mailboxStore.SmtpAddressList;
                                        publicFolderEntryIDList = mailboxStore.PublicFolderEntryIdList;
                                    }
                                }
                                else
                                {
                                    smtpAddressList.Add(overrideSmtpAddress);
                                }

                                string mailboxName = store.Name;
                                bool isExchange = store.IsExchange;
                                string serverName = store.ServerName;

                                // A fresh MailboxStore snapshot per store is handed to the
                                // environment, which later lookups such as
                                // GetMailboxStoreSmtpAddressList and
                                // GetStoreIdAndTypeOfSmtpAddress read.
                                MailboxStore mbStore = new MailboxStore(storeId, mailboxName, storeType, store.IsDefault, smtpAddressList, publicFolderEntryIDList, isExchange, serverName);

                                enviroment.SetInitializedStore(storeIdAndType, mbStore);

                                TraceManager.TraceSource.TraceEvent(
                                    TraceEventType.Information, 0,
                                    "{0} found: \"{1}\" ; Type: \"{2}\" ; E-mail address{3}: \"{4}\" ; StoreID: {5}",
                                    (storeIdAndType.GetHashCode() == defaultStoreIdAndType.GetHashCode()) ? "Default store" : "Store",
                                    mailboxName, Enum.GetName(typeof(StoreTypeEnum), storeType), smtpAddressList.Count > 1 ? "es" : string.Empty, string.Join(",", smtpAddressList.ToArray()), storeId);
                            }
                        }

                        TraceManager.TraceSource.TraceEvent(
                            TraceEventType.Verbose, 0,
                            "SettingsManager.BeginEventHandling() :: Discover store and mailboxes :: End");

                        TraceManager.TraceSource.TraceEvent(
                            TraceEventType.Verbose, 0,
                            "SettingsManager.BeginEventHandling() :: Initialize event handlers :: Begin");

                        foreach (IStore store in stores)
                        {
                            if (store.UserHasStoreAccess)
                            {
                                // The store type is read here only when public folders are
                                // disabled, to skip them; otherwise it is read below, so each
                                // store's type is fetched once per loop.
                                StoreTypeEnum tmpStoreType = StoreTypeEnum.Unknown;

                                if (AddinConfiguration.GetDisablePublicFolders())
                                {
                                    tmpStoreType = store.StoreType;
                                    if (tmpStoreType == StoreTypeEnum.PublicFolders)
                                    {
                                        continue;
                                    }
                                }

                                // Without delegated access the owner's address is disabled and the
                                // store gets no priority, handler or place in the address list.
                                if (!store.UserHasDelegatedAccess)
                                {
                                    this._addinModule.SetToolbarEnabledState(store.OwnerSMTPAddress, TriState.False, CurrentSmtpAddress);
                                }
                                else
                                {
                                    bool setCurrentMailboxStore = false;
                                    string storeId = store.StoreID;
                                    if (tmpStoreType == StoreTypeEnum.Unknown)
                                    {
                                        tmpStoreType = store.StoreType;
                                    }

                                    Pair<string, StoreTypeEnum> storeIdAndType = new Pair<string, StoreTypeEnum>(storeId, tmpStoreType);
                                    // Addresses come from the snapshot recorded in the first loop,
                                    // including registry overrides.
                                    List<string> smtpAddressList = enviroment.GetMailboxStoreSmtpAddressList(storeIdAndType);
                                    foreach (string smtpAddress in smtpAddressList)
                                    {
                                        PriorityEnum priority = PriorityEnum.Undefined;

                                        // For an address already enabled and not yet seen, the
                                        // last command saved in configuration is replayed so its
                                        // filter settings exist before the server answers.
                                        if (this._addinModule.GetToolbarEnabledState(smtpAddress) == TriState.True &&
                                            !allMailboxSMTPAddressList.Contains(smtpAddress))
                                        {
                                            ParsedToolbarCommand parsedData = AddinConfiguration.GetParsedToolbarCommand(smtpAddress);
                                            if (parsedData != null)
                                            {
                                                this.DiscoverPlugins();
                                                this.ProcessConfiguration(parsedData, smtpAddress);
                                            }
                                        }

                                        // Priority per address: AboveNormal for a primary Exchange
                                        // mailbox, Normal for a delegate Exchange mailbox,
                                        // BelowNormal for a public folder store with addresses and
                                        // Lowest for anything else; the last two are also
                                        // disabled. SetCommunicationSmtpAddress later compares
                                        // these values when choosing a channel.
                                        if (IsStoreTypeCommunicationSupported(tmpStoreType))
                                        {
                                            if (tmpStoreType == StoreTypeEnum.PrimaryExchangeMailbox)
                                            {
                                                priority = PriorityEnum.AboveNormal;

                                                // Only a handler FastStartup created can serve a
                                                // primary store here; without one the store is
                                                // traced and gets no subscription.
                                                if (_eventHandler != null && _eventHandler.ContainsKey(storeId))
                                                {
                                                    IMailboxEventHandler mailboxEventHandler = _eventHandler[storeId];
                                                    mailboxEventHandler.Enabled = true;
                                                    // Until this subscription, commands seen by the
                                                    // FastStartup handlers reach no handler in this
                                                    // class.
                                                    mailboxEventHandler.OnToolbarCommandMessageReceived += new ToolbarCommandMessageReceived(this.OnToolbarCommandMessageReceived);

                                                    string currentMailboxName = store.Name;

                                                    TraceManager.TraceSource.TraceEvent(
                                                        TraceEventType.Information, 0,
                                                        "Event handler created for store: \"{0}\" ; Type: \"{1}\"",
                                                        currentMailboxName, Enum.GetName(typeof(StoreTypeEnum), tmpStoreType));

                                                    // The first primary handler is taken and the default
                                                    // store's handler replaces it when met later, so the
                                                    // default store wins if it has a handler.
                                                    // setCurrentMailboxStore then puts this store's
                                                    // addresses first in the overall list.
                                                    if (primaryEventHandler == null || storeIdAndType.GetHashCode() == defaultStoreIdAndType.GetHashCode())
                                                    {
                                                        primaryEventHandler = mailboxEventHandler;
                                                        primaryStoreId = storeId;
                                                        primaryMailboxName = currentMailboxName;
                                                        primarySmtpAddress = smtpAddress;
                                                        setCurrentMailboxStore = true;
                                                    }
                                                }
                                                else
                                                {
                                                    TraceManager.TraceSource.TraceEvent(
                                                        TraceEventType.Error, 0,
                                                        "SettingsManager.BeginEventHandling() :: Failed to create MailboxEventHandler object");
                                                }
                                            }
                                            else
                                            {
                                                priority = PriorityEnum.Normal;

                                                // Delegate mailboxes get no handler of their own;
                                                // they are collected and later handed to the primary
                                                // handler.
                                                delegatedInboxFolderStores.Add(store as WrappedRDOStore);
                                            }

                                            // Any address in a communication-capable store makes
                                            // the method report success.
                                            resultValue = true;
                                        }
                                        else if (tmpStoreType == StoreTypeEnum.PublicFolders && Convert.ToBoolean(smtpAddressList.Count) == true)
                                        {
                                            priority = PriorityEnum.BelowNormal;

                                            this._addinModule.SetToolbarEnabledState(smtpAddress, TriState.False, CurrentSmtpAddress);
                                        }
                                        else
                                        {
                                            priority = PriorityEnum.Lowest;

                                            this._addinModule.SetToolbarEnabledState(smtpAddress, TriState.False, CurrentSmtpAddress);
                                        }

                                        // The channel mapping is reset to an empty string in both
                                        // the environment and configuration;
                                        // SetCommunicationSmtpAddress sets it again when server
                                        // replies arrive.
                                        enviroment.SetCommunicationSmtpAddressForActionSmtpAddress(smtpAddress, string.Empty);
                                        AddinConfiguration.SetCommunicationSmtpAddressForActionSmtpAddress(smtpAddress, string.Empty);

                                        enviroment.SetSmtpAddressCommunicationPriority(smtpAddress, priority);
                                        AddinConfiguration.SetSmtpAddressCommunicationPriority(smtpAddress, priority);
                                    }

                                    // Addresses of the store chosen as primary go to the front in
                                    // their own order; other addresses are appended when not yet
                                    // present. Example: a delegate store [D] followed by the
                                    // primary store [P] gives [P, D].
                                    if (Convert.ToBoolean(smtpAddressList.Count) == true)
                                    {
                                        if (setCurrentMailboxStore)
                                        {
                                            allMailboxSMTPAddressList.InsertRange(0, smtpAddressList);
                                        }
                                        else
                                        {
                                            foreach (string smtpAddress in smtpAddressList)
                                            {
                                                if (!allMailboxSMTPAddressList.Contains(smtpAddress))
                                                {
                                                    allMailboxSMTPAddressList.Add(smtpAddress);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        TraceManager.TraceSource.TraceEvent(
                            TraceEventType.Verbose, 0,
                            "SettingsManager.BeginEventHandling() :: Initialize event handlers :: End");

                        // The chosen primary address is raised to Highest and its handler takes
                        // over the events of all collected delegate stores before its settings are
                        // sent.
                        if (primaryEventHandler != null)
                        {
                            enviroment.SetSmtpAddressCommunicationPriority(primarySmtpAddress, PriorityEnum.Highest);
                            AddinConfiguration.SetSmtpAddressCommunicationPriority(primarySmtpAddress, PriorityEnum.Highest);

                            if (delegatedInboxFolderStores.Count > 0)
                            {
                                primaryEventHandler.SetDelegatedInboxFolderStores(delegatedInboxFolderStores);

                                TraceManager.TraceSource.TraceEvent(
                                    TraceEventType.Information, 0,
                                    "Primary mailbox store event handler: \"{0}\", set to handle all delegated mailbox events.",
                                    primaryMailboxName);
                            }

                            if (primaryStoreId != null && primarySmtpAddress != null)
                            {
                                this.InitializeServerCommunication(provider, session, primarySmtpAddress, allMailboxSMTPAddressList, out usedSimulatedSendReceiveClick);
                            }
                        }

                        // With more than one address overall, other stores are revisited to start
                        // their own settings exchanges; usedSimulatedSendReceiveClick ends up
                        // holding the value from the last send.
                        if (allMailboxSMTPAddressList.Count > 1)
                        {
                            // Communicate with the other mailbox stores
                            foreach (IStore store in stores)
                            {
                                if (store.UserHasStoreAccess)
                                {
                                    string storeId = store.StoreID;
                                    StoreTypeEnum storeType = store.StoreType;
                                    Pair<string, StoreTypeEnum> storeIdAndType = new Pair<string, StoreTypeEnum>(storeId, storeType);
                                    // Only primary Exchange mailboxes other than the chosen
                                    // primary store qualify, and each of their addresses except
                                    // the primary address becomes its own communication address.
                                    if ((storeType == StoreTypeEnum.PrimaryExchangeMailbox) && (storeId != primaryStoreId))
                                    {
                                        List<string> smtpAddressList = enviroment.GetMailboxStoreSmtpAddressList(storeIdAndType);
                                        foreach (string smtpAddress in smtpAddressList)
                                        {
                                            if (smtpAddress != primarySmtpAddress)
                                            {
                                                this.InitializeServerCommunication(provider, session, smtpAddress, allMailboxSMTPAddressList, out usedSimulatedSendReceiveClick);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // When communication started, the session is left undisposed by the
                        // finally block below; otherwise it is disposed with the provider.
                        if (resultValue)
                        {
                            session = null;
                        }
                    }
                    else
                    {
                        TraceManager.TraceSource.TraceEvent(
                            TraceEventType.Error, 0,
                            "SettingsManager.BeginEventHandling() :: Failed to acquire Session object");
                    }
                }
                else
                {
                    TraceManager.TraceSource.TraceEvent(
                        TraceEventType.Error, 0,
                        "SettingsManager.BeginEventHandling() :: Failed to acquire MailboxProvider object");
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.BeginEventHandling() failed ; {0} ;\n{1}",
                    ex.Message, ex.StackTrace);
            }
            finally
            {
                if (session != null)
                {
                    session.Dispose();
                    session = null;
                }

                if (provider != null)
                {
                    provider.Dispose();
                    provider = null;
                }

                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Verbose, 0,
                    "SettingsManager.BeginEventHandling() :: End");
            }

            return resultValue;
        }

        /// <summary>
        /// Disables and unsubscribes every enabled handler without disposing it; Dispose calls this
        /// before disposing the handlers. Unsubscribing with a new delegate instance works because
        /// delegate equality compares target and method.
        /// </summary>
        private void EndEventHandling()
        {
            if (this._eventHandler != null)
            {
                foreach (KeyValuePair<string, IMailboxEventHandler> keyValuePair in this._eventHandler)
                {
                    if (keyValuePair.Value.Enabled)
                    {
                        keyValuePair.Value.Enabled = false;
                        keyValuePair.Value.OnToolbarCommandMessageReceived -= new ToolbarCommandMessageReceived(this.OnToolbarCommandMessageReceived);
                    }
                }
            }
        }

        /// <summary>
        /// Handles a command mail seen by a mailbox event handler for the given store. The
        /// attachment is parsed first, then the body if that failed; the addresses named in the
        /// mail, or the store's first address when none are named, get their transport recorded and
        /// each receives one command.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        private void OnToolbarCommandMessageReceived(
            ToolbarSettingsVersionTypeEnum settingsVersionType,
            string body,
            byte[] attachmentData,
            Pair<string, StoreTypeEnum> storeIdAndType)
        {
            // The store's first SMTP address is used when the mail itself names no addresses, and
            // for the failure-count check.
            string smtpAddress = GetSmtpAddressFromStoreIdAndType(storeIdAndType);

            TraceManager.TraceSource.TraceEvent(
                TraceEventType.Verbose, 0,
                "SettingsManager.OnToolbarCommandMessageReceived() :: Begin ; E-mail address: \"{0}\" ; hasBody=\"{1}\" ; hasAttachmentData=\"{2}\"",
                smtpAddress, body != null, attachmentData != null);

            List<string> notifiedSmtpAddressList = new List<string>(0);

            try
            {
                // The writer lock is taken by hand so it also spans the finally block's counter
                // updates; ProcessConfiguration, reached through dispatch, takes the writer lock
                // again on the same thread.
                this.SyncObject.AcquireWriterLock();

                bool retVal = false;
                int exceptionCount;

                List<ParsedToolbarCommand> parsedDataList = new List<ParsedToolbarCommand>(0);

                ParsedToolbarCommand parsedData;

                if (attachmentData != null)
                {
                    // Try to parse it as toolbar mail with attachment
                    retVal = UserOutlookToolbarConfigurationMailHandler.ParseConfigurationMailToolbar_WithAttachment(attachmentData, out notifiedSmtpAddressList, out parsedDataList);
                    // The attachment parse yields parallel address and command lists; an empty
                    // address list falls back to the store's address. These addresses are marked
                    // AttachmentOnly in memory and configuration whether or not the parse
                    // succeeded.
                    notifiedSmtpAddressList = GetSmtpAddressListIfMissing(smtpAddress, notifiedSmtpAddressList);
                    foreach (string addr in notifiedSmtpAddressList)
                    {
                        this._smtpAddressSettingsVersionUsed[addr] = ToolbarSettingsVersionTypeEnum.AttachmentOnly;
                        AddinConfiguration.SetToolbarSettingsVersionType(addr, ToolbarSettingsVersionTypeEnum.AttachmentOnly);
                    }
                }

                // A body mail carries a single command and no address list, so the addresses come
                // from the attachment step or the store's address; they are marked
                // BodyAndAttachment.
                if (!retVal && body != null)
                {
                    // Try to parse it as toolbar mail with body
                    retVal = UserOutlookToolbarConfigurationMailHandler.ParseConfigurationMailToolbar_WithBody(body, out parsedData);
                    notifiedSmtpAddressList = GetSmtpAddressListIfMissing(smtpAddress, notifiedSmtpAddressList);
                    foreach (string addr in notifiedSmtpAddressList)
                    {
                        this._smtpAddressSettingsVersionUsed[addr] = ToolbarSettingsVersionTypeEnum.BodyAndAttachment;
                        AddinConfiguration.SetToolbarSettingsVersionType(addr, ToolbarSettingsVersionTypeEnum.BodyAndAttachment);
                    }

                    // A body parse that yields no command object adds nothing; retVal alone
                    // decides whether dispatch runs.
                    if (parsedData != null)
                    {
                        parsedDataList.Add(parsedData);
                    }
                }

                if (retVal)
                {
                    notifiedSmtpAddressList = GetSmtpAddressListIfMissing(smtpAddress, notifiedSmtpAddressList);

                    SetCommunicationSmtpAddress(smtpAddress, notifiedSmtpAddressList);

                    // Commands and addresses are paired by index: the i-th command is applied to
                    // the i-th address.
                    exceptionCount = parsedDataList.Count;
                    for (int i = 0; i != exceptionCount; i++)
                    {
                        string notifiedSmtpAddress = notifiedSmtpAddressList[i];
                        parsedData = parsedDataList[i];

                        this.OnToolbarCommandMessageReceived(parsedData, notifiedSmtpAddress);
                    }
                }
                else
                {
                    TraceManager.TraceSource.TraceEvent(
                        TraceEventType.Warning, 0,
                        "SettingsManager.OnToolbarCommandMessageReceived() :: Failed to parse configuration mail\r\n{0}",
                        body);
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 1,
                    "SettingsManager.OnToolbarCommandMessageReceived() failed with exception ; {0} ;\n{1}",
                    ex.Message, ex.StackTrace);
            }
            finally
            {
                // Runs whether parsing succeeded or not: each affected address whose toolbar state
                // is still Unknown has its counter raised, and at 25 its toolbar is disabled.
                // Example: an address at 24 that receives an unparseable mail goes to 25 and is
                // disabled.
                notifiedSmtpAddressList = GetSmtpAddressListIfMissing(smtpAddress, notifiedSmtpAddressList);

                foreach (string smtpAddressToTest in notifiedSmtpAddressList)
                {
                    if (this._addinModule.GetToolbarEnabledState(smtpAddressToTest) == TriState.Unknown)
                    {
                        if (this.GetStoreFailureCountIncremented(smtpAddressToTest) >= MAX_FAILURE_COUNT_BEFORE_TOOLBAR_DISABLING)
                        {
                            TraceManager.TraceSource.TraceEvent(
                                TraceEventType.Warning, 0,
                                "SettingsManager.OnToolbarCommandMessageReceived() :: Failure count exceeded - Disabling toolbar");

                            this._addinModule.SetToolbarEnabledState(smtpAddressToTest, TriState.False, CurrentSmtpAddress);
                        }
                    }
                }

                // Pairs with AcquireWriterLock at the top; being in finally, the release also
                // happens after exceptions.
                this.SyncObject.ReleaseWriterLock();

                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Verbose, 0,
                    "SettingsManager.OnToolbarCommandMessageReceived() :: End");
            }
        }

        /// <summary>
        /// Points each action address, plus the channel itself, at communicationSmtpAddress as its
        /// server channel in both environment and configuration. A mapping changes only when the
        /// current channel differs, both are non-null, and the new channel's priority has a larger
        /// signed value than the current one's. A registry override for the action address that
        /// differs ignoring case is written instead.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        private static void SetCommunicationSmtpAddress(string communicationSmtpAddress, List<string> actionSmtpAddressList)
        {
            OutlookToolbarEnvironment enviroment = ObjectContainer.ResolveSingleton<ToolbarEnvironment>(true) as OutlookToolbarEnvironment;
            if (enviroment == null)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.SetCommunicationSmtpAddress() :: Failed to acquire OutlookToolbarEnvironment object");

                return;
            }

            // The channel is added to the caller's own list, so callers see the longer list
            // afterwards.
            if (!actionSmtpAddressList.Contains(communicationSmtpAddress))
            {
                actionSmtpAddressList.Add(communicationSmtpAddress);
            }

            foreach (string actionSmtpAddress in actionSmtpAddressList)
            {
                if (actionSmtpAddress != null)
                {
                    string communicationSmtpAddressCheck = enviroment.GetCommunicationSmtpAddressForActionSmtpAddress(actionSmtpAddress);
                    // Priorities are compared as the sbyte values of the enum; an equal or smaller
                    // value leaves the existing mapping in place.
                    if ((communicationSmtpAddress != communicationSmtpAddressCheck) &&
                        (communicationSmtpAddress != null) &&
                        (communicationSmtpAddressCheck != null) &&
                       ((sbyte)enviroment.GetSmtpAddressCommunicationPriority(communicationSmtpAddress) > ((sbyte)enviroment.GetSmtpAddressCommunicationPriority(communicationSmtpAddressCheck))))
                    {
                        string communicationSmtpAddressOverrideCheck = AddinConfiguration.GetOverrideCommunicationSmtpAddressForActionSmtpAddress(actionSmtpAddress);
                        if (!string.IsNullOrEmpty(communicationSmtpAddressOverrideCheck) && !Functions.StringCompareIgnoreCase(communicationSmtpAddressOverrideCheck, communicationSmtpAddress))
                        {
                            communicationSmtpAddress = communicationSmtpAddressOverrideCheck;
                            TraceManager.TraceSource.TraceInformation(
                                "Using registry assigned override communication SMTP address: \"{0}\", for action SMTP address: \"{1}\"",
                                communicationSmtpAddressOverrideCheck, actionSmtpAddress);
                        }

                        enviroment.SetCommunicationSmtpAddressForActionSmtpAddress(actionSmtpAddress, communicationSmtpAddress);
                        AddinConfiguration.SetCommunicationSmtpAddressForActionSmtpAddress(actionSmtpAddress, communicationSmtpAddress);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the given address when the list is empty and returns the same list instance; a
        /// non-empty list is returned unchanged, so repeated calls add at most one address.
        /// </summary>
        private static List<string> GetSmtpAddressListIfMissing(string smtpAddress, List<string> smtpAddressList)
        {
            if (Convert.ToBoolean(smtpAddressList.Count) == false)
            {
                smtpAddressList.Add(smtpAddress);
            }

            return smtpAddressList;
        }

        /// <summary>
        /// Pre-increments and returns the address's counter; example: a stored 3 returns 4. An
        /// empty or untracked address is traced and reported as already at the limit, so the caller
        /// disables its toolbar at once.
        /// </summary>
        private int GetStoreFailureCountIncremented(string smtpAddress)
        {
            if (!string.IsNullOrEmpty(smtpAddress) && this._smtpAddressStoreFailureCount.ContainsKey(smtpAddress))
            {
                return ++this._smtpAddressStoreFailureCount[smtpAddress];
            }

            TraceManager.TraceSource.TraceEvent(
                TraceEventType.Error, 0,
                "SettingsManager:GetStoreFailureCountIncremented() :: Failed to find SMTP address in list");

            return MAX_FAILURE_COUNT_BEFORE_TOOLBAR_DISABLING;
        }

        /// <summary>
        /// Applies one server command to one address. Commands whose direction is not
        /// ServerToToolbar are traced and rejected with false; otherwise the result is true
        /// whatever the enabled-state call returned.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        private bool OnToolbarCommandMessageReceived(ParsedToolbarCommand parsedData, string smtpAddress)
        {
            if (parsedData.Direction == ToolbarCommandDirectionEnum.ServerToToolbar)
            {
                bool retVal;

                switch (parsedData.ToolbarCommandType)
                {
                    // DisableToolbar turns the address off and resets its failure counter only
                    // when SetToolbarEnabledState reports success.
                    case ToolbarCommandTypeEnum.DisableToolbar:
                        retVal = this._addinModule.SetToolbarEnabledState(smtpAddress, TriState.False, CurrentSmtpAddress);

                        if (retVal)
                        {
                            TraceManager.TraceSource.TraceEvent(
                                TraceEventType.Information, 0,
                                "SettingsManager.OnToolbarCommandMessageReceived() :: Disabling toolbar ; E-mail address: \"{0}\"",
                                smtpAddress);

                            this._smtpAddressStoreFailureCount[smtpAddress] = 0;
                        }

                        break;

                    // Any other command type is treated as configuration: applied to the plugins,
                    // saved so BeginEventHandling can replay it at the next start, counter reset
                    // to 0, and the toolbar enabled for the address.
                    default:
                        this.ProcessConfiguration(parsedData, smtpAddress);

                        AddinConfiguration.SetParsedToolbarCommand(smtpAddress, parsedData);

                        this._smtpAddressStoreFailureCount[smtpAddress] = 0;

                        retVal = this._addinModule.SetToolbarEnabledState(smtpAddress, TriState.True, CurrentSmtpAddress);

                        if (retVal)
                        {
                            TraceManager.TraceSource.TraceEvent(
                                TraceEventType.Information, 0,
                                "SettingsManager.OnToolbarCommandMessageReceived() :: Enabling toolbar ; E-mail address: \"{0}\"",
                                smtpAddress);
                        }

                        break;
                }

                return true;
            }
            else
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Warning, 0,
                    "SettingsManager.OnToolbarCommandMessageReceived() :: Toolbar received server bound command mail ; E-mail address: \"{0}\"",
                    smtpAddress);

                return false;
            }
        }

        /// <summary>
        /// Brings the address's plugin settings in line with the command while holding the writer
        /// lock. GUIDs absent from the command are removed, new ones are created from _typeMap when
        /// the plugin is known, and each present plugin processes its part of the command. The map
        /// is then stored for the address and the command's system settings are applied.
        /// </summary>
        private void ProcessConfiguration(ParsedToolbarCommand parsedData, string smtpAddress)
        {
            using (ReaderWriterLockManager readerWriterLockManager = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Information, 0,
                    "ProcessConfiguration(ParsedToolbarCommand parsedData) :: E-mail address: \"{0}\"",
                    smtpAddress);

                // A known address's stored map is edited in place; an unknown or empty address
                // gets a new empty map that is stored at the end.
                Dictionary<Guid, IMailFilterUserSettingsOutlookToolbar> filterSettingsMap = this.GetSmtpAddressFilterSettingsMap(smtpAddress);

                Guid[] availableFilterConfigurations = parsedData.FilterGuids;

                // Remove removed
                foreach (Guid filterGuid in new IterationIsolate<Guid>(filterSettingsMap.Keys))
                {
                    // Entries are removed while looping over an IterationIsolate wrapper of the
                    // keys instead of the live key collection. Example: map {G1, G2} with command
                    // GUIDs [G2, G3] drops G1, keeps G2 and adds G3 if G3 is a discovered plugin.
                    if (Array.IndexOf(availableFilterConfigurations, filterGuid) == -1)
                    {
                        filterSettingsMap.Remove(filterGuid);
                    }
                }

                // Add new or update existing
                foreach (Guid filterGuid in availableFilterConfigurations)
                {
                    IMailFilterUserSettingsOutlookToolbar filterSettings = null;
                    if (!filterSettingsMap.ContainsKey(filterGuid))
                    {
                        // A GUID with no discovered plugin type is skipped and never added.
                        if (this._typeMap.ContainsKey(filterGuid))
                        {
                            filterSettings = (IMailFilterUserSettingsOutlookToolbar)AssemblyInspector.CreateInstance(this._typeMap[filterGuid]);

                            filterSettingsMap.Add(filterGuid, filterSettings);
                        }
                    }
                    else
                    {
                        filterSettings = filterSettingsMap[filterGuid];
                    }

                    if (filterSettings != null)
                    {
                        bool recognizeFilter;
                        // Each plugin receives only the section of the command selected by its own
                        // GUID.
                        filterSettings.ProcessToolbarCommand(parsedData.Direction, null, parsedData.GetFilterSettings(filterGuid), out recognizeFilter);
                    }
                }

                // Storing back makes a new empty map from GetSmtpAddressFilterSettingsMap part of
                // the settings map; for an existing entry it re-stores the same instance.
                if (!string.IsNullOrEmpty(smtpAddress) && this._smtpAddressFilterSettingsMap.ContainsKey(smtpAddress))
                {
                    this._smtpAddressFilterSettingsMap[smtpAddress] = filterSettingsMap;
                }
                else
                {
                    this._smtpAddressFilterSettingsMap.Add(smtpAddress, filterSettingsMap);
                }

                // System settings are optional in the command; each of their fields below is
                // applied on its own.
                ToolbarServiceSystemSettings toolbarServiceSystemSettings = ToolbarServiceSystemSettings.Parse(parsedData);
                if (toolbarServiceSystemSettings != null)
                {
                    string toolbarWebProxyUrl = toolbarServiceSystemSettings.ToolbarWebProxyUrl;
                    if (!string.IsNullOrEmpty(toolbarWebProxyUrl))
                    {
                        Uri toolbarWebProxyUri;
                        if (Uri.TryCreate(toolbarWebProxyUrl, UriKind.Absolute, out toolbarWebProxyUri))
                        {
                            // The web proxy URL counts only when it parses as an absolute URI and
                            // differs from the one stored for the address; then the address
                            // switches to WebProxy transport and the add-in is told the URL
                            // changed.
                            if (AddinConfiguration.GetWebProxyUrl(smtpAddress) != toolbarWebProxyUrl)
                            {
                                this._smtpAddressSettingsVersionUsed[smtpAddress] = ToolbarSettingsVersionTypeEnum.WebProxy;
                                AddinConfiguration.SetToolbarSettingsVersionType(smtpAddress, ToolbarSettingsVersionTypeEnum.WebProxy);

                                AddinConfiguration.SetWebProxyUrl(smtpAddress, null);

                                TraceManager.TraceSource.TraceEvent(
                                    TraceEventType.Information, 0,
                                    "ProcessConfiguration(ParsedToolbarCommand parsedData) :: WebProxyUrl set to \"" + toolbarWebProxyUrl + "\"");

                                this._addinModule.OnWebProxyUrlChanged();
                            }
                        }
                    }

                    // The logo is passed on with every command carrying system settings, and the
                    // add-in is notified only when SaveMainLogo returns true.
                    if (AddinConfiguration.SaveMainLogo(toolbarServiceSystemSettings.ToolbarImage))
                    {
                        this._addinModule.OnMainLogoChanged();
                    }

                    // Synchronization interval, update type and settings owner are taken from the
                    // server only when the server disallows changing them on the client; otherwise
                    // the local values stay.
                    if (!toolbarServiceSystemSettings.ClientSynchronizationTypeChangeAllowed)
                    {
                        AddinConfiguration.SynchronizationInterval = toolbarServiceSystemSettings.ClientSynchronizationType;
                    }

                    if (!toolbarServiceSystemSettings.ClientInitiatedUpdateAllowed)
                    {
                        AddinConfiguration.UpdateType = toolbarServiceSystemSettings.ClientUpdateType;
                    }

                    if (!toolbarServiceSystemSettings.ClientPrimaryOwnerOfSettingsChangeAllowed)
                    {
                        AddinConfiguration.PrimaryOwnerOfSettings = toolbarServiceSystemSettings.ClientPrimaryOwnerOfSettings;
                    }
                }
            }
        }

        /// <summary>
        /// Asks the server, once per communication channel, whether the toolbar is enabled for that
        /// channel's addresses. Stores are reconciled first, and the method stops if that fails or
        /// the environment is absent. A missing provider or session is thrown, traced and
        /// swallowed.
        /// </summary>
        internal void CheckWithServerIfEnabled()
        {
            if (!this.MailboxStoresEnsureExists())
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.CheckWithServerIfEnabled() :: Failed to ensure that all mailbox stores exists");

                return;
            }

            OutlookToolbarEnvironment enviroment = ObjectContainer.ResolveSingleton<ToolbarEnvironment>(true) as OutlookToolbarEnvironment;
            if (enviroment == null)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.CheckWithServerIfEnabled() :: Failed to acquire OutlookToolbarEnvironment object");

                return;
            }

            IMailboxProvider provider = null;
            ISession session = null;
            try
            {
                provider = MailboxProviderFactory.GetProvider(this._addinModule);
                if (provider != null)
                {
                    session = provider.GetSession();
                    if (session != null && session.IsValidObject)
                    {
                        List<Pair<string, List<string>>> smtpAddressPairList = enviroment.GetCommunicationSmtpAddressList();
                        string currentSmtpAddress = CurrentSmtpAddress;
                        // When forced synchronization is set for the current address, a channel
                        // covering that address is ensured before sending, and the flag is cleared
                        // after this one pass.
                        if (!string.IsNullOrEmpty(currentSmtpAddress) && AddinConfiguration.GetForcedSynchronization(currentSmtpAddress))
                        {
                            List<string> smtpAddressList = enviroment.GetFullSmtpAddressList();
                            CheckCommunicationSmtpAddressList(currentSmtpAddress, smtpAddressList, ref smtpAddressPairList);

                            AddinConfiguration.SetForcedSynchronization(currentSmtpAddress, false);
                        }

                        foreach (Pair<string, List<string>> smtpAddressPair in smtpAddressPairList)
                        {
                            string communicationSmtpAddress = smtpAddressPair.First;
                            List<string> smtpAddressList = smtpAddressPair.Second;

                            // The channel's store type decides support; a channel in a public
                            // folder or PST store sends nothing.
                            Pair<string, StoreTypeEnum> storeIdAndType = enviroment.GetStoreIdAndTypeOfSmtpAddress(communicationSmtpAddress);
                            StoreTypeEnum storeType = storeIdAndType.Second;

                            if (IsStoreTypeCommunicationSupported(storeType))
                            {
                                string dataToSend = UserOutlookToolbarConfigurationMailHandler.FormatCheckEnabledData();

                                // One copy of the check-enabled block per address keeps data and
                                // addresses paired by index; example: three addresses give three
                                // identical entries.
                                int count = smtpAddressList.Count;
                                List<string> dataToSendList = new List<string>(count);

                                for (int i = 0; i < count; i++)
                                {
                                    dataToSendList.Add(dataToSend);
                                }

                                bool usedSimulatedSendReceiveClick;
                                bool succeeded = this.CommunicateWithServer(provider, session, communicationSmtpAddress, smtpAddressList, ToolbarCommandTypeEnum.CheckEnabled, dataToSendList, true, out usedSimulatedSendReceiveClick);
                                if (!succeeded)
                                {
                                    TraceManager.TraceSource.TraceEvent(
                                        TraceEventType.Error, 0,
                                        "SettingsManager.CheckWithServerIfEnabled() :: Failed to notify the server about settings synchronization");
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("SettingsManager.CheckWithServerIfEnabled() ; " + "Failed to acquire session");
                    }
                }
                else
                {
                    throw new Exception("SettingsManager.CheckWithServerIfEnabled() ; " + "Failed to acquire provider");
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.CheckWithServerIfEnabled :: Exception :: {0} ;\n{1}",
                    ex.Message, ex.StackTrace);
            }
            finally
            {
                if (session != null)
                {
                    session.Dispose();
                    session = null;
                }

                if (provider != null)
                {
                    provider.Dispose();
                    provider = null;
                }
            }
        }

        /// <summary>
        /// Ensures the channel list covers currentSmtpAddress. An empty list gets one channel for
        /// the current address carrying a copy of the full address list; a non-empty list that
        /// names the current address neither as channel nor as member gets a channel for it alone.
        /// Example: [(A, [A, B])] with current C adds (C, [C]).
        /// </summary>
        private static void CheckCommunicationSmtpAddressList(string currentSmtpAddress, List<string> fullSmtpAddressList, ref List<Pair<string, List<string>>> communicationSmtpAddressList)
        {
            bool currentSmtpAddressFound = false;

            string communicationSmtpAddress;
            List<string> smtpAddressList;

            foreach (Pair<string, List<string>> smtpAddressPair in communicationSmtpAddressList)
            {
                communicationSmtpAddress = smtpAddressPair.First;
                smtpAddressList = smtpAddressPair.Second;

                if (communicationSmtpAddress == currentSmtpAddress || smtpAddressList.Contains(currentSmtpAddress))
                {
                    currentSmtpAddressFound = true;
                }
            }

            if (communicationSmtpAddressList.Count == 0)
            {
                communicationSmtpAddressList.Add(new Pair<string, List<string>>(
                    currentSmtpAddress,
                    new List<string>(fullSmtpAddressList)));
                return;
            }

            if (!currentSmtpAddressFound)
            {
                communicationSmtpAddressList.Add(new Pair<string, List<string>>(
                    currentSmtpAddress,
                    new List<string>(new string[] { currentSmtpAddress })));
            }
        }

        /// <summary>
        /// Asks the provider through a fresh session whether the store is an Exchange store in
        /// cached mode; any failure, including no provider or no valid session, is traced and gives
        /// false.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP003:Dispose previous before re-assigning.", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP002:Don't ignore created IDisposable.", Justification = "<Pending>")]
        internal bool IsExchangeStoreWithCacheMode(string storeId)
        {
            IMailboxProvider provider = null;
            ISession session = null;

            try
            {
                provider = MailboxProviderFactory.GetProvider(this._addinModule);
                if (provider != null)
                {
                    session = provider.GetSession();
                    if (session != null && session.IsValidObject)
                    {
                        return provider.IsExchangeStoreWithCacheMode(session, storeId);
                    }
                    else
                    {
                        throw new Exception("Failed to acquire session");
                    }
                }
                else
                {
                    throw new Exception("Failed to acquire provider");
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 1,
                    "SettingsManager.IsExchangeStoreWithCacheMode ; An error occurred ; {0} ;\n{1}",
                    ex.Message, ex.StackTrace);
            }
            finally
            {
                if (session != null)
                {
                    session.Dispose();
                    session = null;
                }

                if (provider != null)
                {
                    provider.Dispose();
                    provider = null;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies the cache mode to the current folder's store through a fresh session; failures
        /// are only traced, so the caller receives no indication.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP003:Dispose previous before re-assigning.", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP002:Don't ignore created IDisposable.", Justification = "<Pending>")]
        internal void SetExchangeCacheMode(ExchangeCacheModeEnum cacheMode)
        {
            IMailboxProvider provider = null;
            ISession session = null;

            try
            {
                provider = MailboxProviderFactory.GetProvider(this._addinModule);
                if (provider != null)
                {
                    session = provider.GetSession();
                    if (session != null && session.IsValidObject)
                    {
                        provider.SetExchangeCacheMode(session, this.CurrentMailboxStoreIdAndType, cacheMode);
                    }
                    else
                    {
                        throw new Exception("Failed to acquire session");
                    }
                }
                else
                {
                    throw new Exception("Failed to acquire provider");
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 1,
                    "SettingsManager.SetExchangeCacheMode ; An error occurred ; {0} ;\n{1}",
                    ex.Message, ex.StackTrace);
            }
            finally
            {
                if (session != null)
                {
                    session.Dispose();
                    session = null;
                }

                if (provider != null)
                {
                    provider.Dispose();
                    provider = null;
                }
            }
        }

        /// <summary>
        /// Sends an EmptyPellaLorFolder command for the current address, which serves both as
        /// channel and as the only action address. Returns Error when there is no provider, valid
        /// session or current address, or on exception; FailedToSendActionMail when the send fails;
        /// Success otherwise.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP003:Dispose previous before re-assigning.", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP002:Don't ignore created IDisposable.", Justification = "<Pending>")]
        internal ApplyActionReturnValueEnum EmptyPellaLorFolder()
        {
            ApplyActionReturnValueEnum retVal = ApplyActionReturnValueEnum.Error;

            IMailboxProvider provider = null;
            ISession session = null;

            try
            {
                provider = MailboxProviderFactory.GetProvider(this._addinModule);
                if (provider != null)
                {
                    session = provider.GetSession();
                    if (session != null && session.IsValidObject)
                    {
                        string actionSmtpAddress = CurrentSmtpAddress;
                        if (!string.IsNullOrEmpty(actionSmtpAddress))
                        {
                            string dataToSend = UserOutlookToolbarConfigurationMailHandler.FormatEmptyPellaLorFolderData();

                            List<string> dataToSendList = new List<string>(1);
                            dataToSendList.Add(dataToSend);

                            List<string> actionSmtpAddressList = new List<string>(1);
                            actionSmtpAddressList.Add(actionSmtpAddress);

                            bool usedSimulatedSendReceiveClick;
                            bool succeeded = this.CommunicateWithServer(provider, session, actionSmtpAddress, actionSmtpAddressList, ToolbarCommandTypeEnum.EmptyPellaLorFolder, dataToSendList, true, out usedSimulatedSendReceiveClick);
                            if (!succeeded)
                            {
                                TraceManager.TraceSource.TraceEvent(
                                    TraceEventType.Error, 0,
                                    "SettingsManager.EmptyPellaLorFolder() :: Failed to notify the server about settings synchronization");

                                retVal = ApplyActionReturnValueEnum.FailedToSendActionMail;
                            }
                            else
                            {
                                retVal = ApplyActionReturnValueEnum.Success;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.EmptyPellaLorFolder :: Exception :: {0} ;\n{1}",
                    ex.Message, ex.StackTrace);
            }
            finally
            {
                if (session != null)
                {
                    session.Dispose();
                    session = null;
                }

                if (provider != null)
                {
                    provider.Dispose();
                    provider = null;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the stored dictionary for the address itself, or a new empty one for an empty or
        /// unknown address; changes to that empty one are lost unless it is stored back, as
        /// ProcessConfiguration does.
        /// </summary>
        private Dictionary<Guid, IMailFilterUserSettingsOutlookToolbar> GetSmtpAddressFilterSettingsMap(string smtpAddress)
        {
            if (!string.IsNullOrEmpty(smtpAddress))
            {
                using (ReaderWriterLockManager readerWriterLockManager = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
                {
                    Dictionary<Guid, IMailFilterUserSettingsOutlookToolbar> filterSettingsMap;
                    if (this._smtpAddressFilterSettingsMap.TryGetValue(smtpAddress, out filterSettingsMap))
                    {
                        return filterSettingsMap;
                    }
                }
            }

            return new Dictionary<Guid, IMailFilterUserSettingsOutlookToolbar>(0);
        }

        /// <summary>
        /// Array of the plugin GUIDs that have settings for the address, built under the reader
        /// lock; empty for an unknown address.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP002:Don't ignore created IDisposable.", Justification = "<Pending>")]
        internal Guid[] GetAvailableFilterConfigurations(string smtpAddress)
        {
            Guid[] resultValue;
            using (ReaderWriterLockManager readerWriterLockManager = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
            {
                Dictionary<Guid, IMailFilterUserSettingsOutlookToolbar> filterSettingsMap = this.GetSmtpAddressFilterSettingsMap(smtpAddress);

                resultValue = new List<Guid>(filterSettingsMap.Keys).ToArray();
            }

            return resultValue;
        }

        /// <summary>
        /// Stored settings object for the plugin GUID and address, or null when either is unknown;
        /// the stored instance itself is returned.
        /// </summary>
        internal IMailFilterUserSettingsOutlookToolbar GetMailFilterUserSettings(Guid filterGuid, string smtpAddress)
        {
            IMailFilterUserSettingsOutlookToolbar resultValue;
            using (ReaderWriterLockManager readerWriterLockManager = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
            {
                Dictionary<Guid, IMailFilterUserSettingsOutlookToolbar> filterSettingsMap = this.GetSmtpAddressFilterSettingsMap(smtpAddress);

                IMailFilterUserSettingsOutlookToolbar filterSettings;
                resultValue = filterSettingsMap.TryGetValue(filterGuid, out filterSettings) ? filterSettings : null;
            }

            return resultValue;
        }

        /// <summary>
        /// Creates a new administration object of the type the settings name in
        /// OutlookAdministration and binds it to the stored settings; null when the settings, the
        /// type or the created instance is absent. Each call yields a new object.
        /// </summary>
        internal IMailFilterUserSettingsOutlookAdministration GetAdministration(Guid filterGuid, string smtpAddress)
        {
            IMailFilterUserSettingsOutlookAdministration resultValue;
            using (ReaderWriterLockManager readerWriterLockManager = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
            {
                IMailFilterUserSettingsOutlookToolbar filterSettings = this.GetMailFilterUserSettings(filterGuid, smtpAddress);
                if (filterSettings != null)
                {
                    Type administrationType = filterSettings.OutlookAdministration;
                    if (administrationType != null)
                    {
                        IMailFilterUserSettingsOutlookAdministration instance = (IMailFilterUserSettingsOutlookAdministration)AssemblyInspector.CreateInstance(administrationType);
                        if (instance != null)
                        {
                            instance.FilterSettings = filterSettings;

                            resultValue = instance;
                        }
                        else
                        {
                            resultValue = null;
                        }
                    }
                    else
                    {
                        resultValue = null;
                    }
                }
                else
                {
                    resultValue = null;
                }
            }

            return resultValue;
        }

        /// <summary>
        /// Replaces an existing plugin settings entry for the address and sends it to the server as
        /// a FilterSettings command over the address's channel. Nothing is stored or sent when the
        /// address or the GUID has no entry yet. The writer lock is held through the whole send.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP003:Dispose previous before re-assigning.", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP002:Don't ignore created IDisposable.", Justification = "<Pending>")]
        internal void SetMailFilterUserSettings(Guid filterGuid, IMailFilterUserSettingsOutlookToolbar filterSettings, bool forceSendImmediately, string actionSmtpAddress)
        {
            OutlookToolbarEnvironment enviroment = ObjectContainer.ResolveSingleton<ToolbarEnvironment>(true) as OutlookToolbarEnvironment;
            if (enviroment == null)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.SetMailFilterUserSettings() :: Failed to acquire OutlookToolbarEnvironment object");

                return;
            }

            using (ReaderWriterLockManager readerWriterLockManager = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                // The entry is replaced before sending, so a failed send still leaves the new
                // settings in memory.
                if (!string.IsNullOrEmpty(actionSmtpAddress) && this._smtpAddressFilterSettingsMap.ContainsKey(actionSmtpAddress) && this._smtpAddressFilterSettingsMap[actionSmtpAddress].ContainsKey(filterGuid))
                {
                    this._smtpAddressFilterSettingsMap[actionSmtpAddress][filterGuid] = filterSettings;
                }
                else
                {
                    return;
                }

                IMailboxProvider provider = null;
                ISession session = null;
                try
                {
                    provider = MailboxProviderFactory.GetProvider(this._addinModule);
                    if (provider != null)
                    {
                        session = provider.GetSession();
                        if (session != null && session.IsValidObject)
                        {
                            // The channel comes from the environment mapping; a channel in an
                            // unsupported store type keeps the change local and sends nothing.
                            string communicationSmtpAddress = enviroment.GetCommunicationSmtpAddressForActionSmtpAddress(actionSmtpAddress);

                            Pair<string, StoreTypeEnum> storeIdAndType = enviroment.GetStoreIdAndTypeOfSmtpAddress(communicationSmtpAddress);
                            StoreTypeEnum storeType = storeIdAndType.Second;

                            if (IsStoreTypeCommunicationSupported(storeType))
                            {
                                IMailFilterUserSettingsOutlookToolbar[] filterSettingsArray = new IMailFilterUserSettingsOutlookToolbar[] { filterSettings };

                                string dataToSend = UserOutlookToolbarConfigurationMailHandler.FormatFilterSettingsData(filterSettingsArray);

                                List<string> actionSmtpAddressList = new List<string>(1);
                                actionSmtpAddressList.Add(actionSmtpAddress);

                                bool usedSimulatedSendReceiveClick;
                                bool succeeded = this.CommunicateWithServer(provider, session, communicationSmtpAddress, actionSmtpAddressList, ToolbarCommandTypeEnum.FilterSettings, new List<string>(0) { dataToSend }, forceSendImmediately, out usedSimulatedSendReceiveClick);
                                if (!succeeded)
                                {
                                    TraceManager.TraceSource.TraceEvent(
                                        TraceEventType.Error, 0,
                                        "SettingsManager.SetMailFilterUserSettings() :: Failed to notify the server about mail filter user settings changes");
                                }
                            }
                        }
                        else
                        {
                            throw new Exception("SettingsManager.SetMailFilterUserSettings() ; " + "Failed to acquire session");
                        }
                    }
                    else
                    {
                        throw new Exception("SettingsManager.SetMailFilterUserSettings() ; " + "Failed to acquire provider");
                    }
                }
                catch (Exception ex)
                {
                    TraceManager.TraceSource.TraceEvent(
                        TraceEventType.Error, 0,
                        "SettingsManager.SetMailFilterUserSettings :: Exception :: {0} ;\n{1}",
                        ex.Message, ex.StackTrace);
                }
                finally
                {
                    if (session != null)
                    {
                        session.Dispose();
                        session = null;
                    }

                    if (provider != null)
                    {
                        provider.Dispose();
                        provider = null;
                    }
                }
            }
        }

        /// <summary>
        /// Lets every plugin of the address react to a toolbar action; each plugin that reports a
        /// change is written back and sent without forcing immediate delivery. Returns true when at
        /// least one plugin changed and false for an empty or unknown address. Loops over an
        /// IterationIsolate wrapper of the values while SetMailFilterUserSettings writes into the
        /// same dictionary.
        /// </summary>
        internal bool FireToolbarEventToUserFilterSettings(ToolbarCommandTypeEnum actionType, object data, string smtpAddress)
        {
            using (ReaderWriterLockManager readerWriterLockManager = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
            {
                if (string.IsNullOrEmpty(smtpAddress) || !this._smtpAddressFilterSettingsMap.ContainsKey(smtpAddress))
                {
                    return false;
                }

                bool commitChanges = false;
                foreach (IMailFilterUserSettingsOutlookToolbar filterSettings in new IterationIsolate<IMailFilterUserSettingsOutlookToolbar>(this._smtpAddressFilterSettingsMap[smtpAddress].Values))
                {
                    if (filterSettings.FireToolbarEvents(actionType, data))
                    {
                        this.SetMailFilterUserSettings(filterSettings.ModuleGuid, filterSettings, false, smtpAddress);

                        commitChanges = true;
                    }
                }

                return commitChanges;
            }
        }

        /// <summary>
        /// Updates the current store, address and public-folder flag for the folder being opened
        /// and toggles the toolbar to match. A folder found in the folder cache needs no provider;
        /// on a miss the store cache is tried, then a session resolves the store, and results are
        /// cached at both levels. The toolbar is forced off for PST stores and for public folder
        /// addresses whose state is Unknown.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP003:Dispose previous before re-assigning.", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP002:Don't ignore created IDisposable.", Justification = "<Pending>")]
        internal void OutlookExplorerBeforeFolderSwitch(global::Outlook.MAPIFolder folder)
        {
            IMailboxProvider provider = null;
            ISession session = null;
            IStore store = null;
            try
            {
                if (folder != null)
                {
                    string folderEntryID = folder.EntryID;
                    ToolbarEnableStateFolderCacheItem toolbarEnableStateFolderCacheItem;

                    // Folder cache hit: store and flag come from the cached item, and the address
                    // is set below from the same item.
                    if (_folderEntryIDSMTPAddressMap.TryGetValue(folderEntryID, out toolbarEnableStateFolderCacheItem))
                    {
                        this.CurrentMailboxStoreIdAndType =
                            new Pair<string, StoreTypeEnum>(
                                toolbarEnableStateFolderCacheItem.StoreCacheItem.StoreID,
                                toolbarEnableStateFolderCacheItem.StoreCacheItem.StoreType);

                        this.CurrentSelfOrAncestorPublicFolderIsMailEnabled = toolbarEnableStateFolderCacheItem.SelfOrAncestorPublicFolderIsMailEnabled;
                    }
                    else
                    {
                        toolbarEnableStateFolderCacheItem = null;
                        string storeId = folder.StoreID;

                        MailboxStoreCacheItem storeCacheItem;
                        // Store cache miss: stores are reconciled first, then the store's type,
                        // name and first SMTP address, looked up with heuristics in this session,
                        // are cached; public folder stores are cached without an address.
                        if (!_storeInfoMap.TryGetValue(storeId, out storeCacheItem))
                        {
                            provider = MailboxProviderFactory.GetProvider(this._addinModule);
                            if (provider != null)
                            {
                                // Reconciliation reuses this provider, which therefore stays owned
                                // and disposed by this method.
                                if (!this.MailboxStoresEnsureExists(provider))
                                {
                                    TraceManager.TraceSource.TraceEvent(
                                        TraceEventType.Error, 0,
                                        "SettingsManager.OutlookExplorerBeforeFolderSwitch() :: Failed to ensure that all mailbox stores exists");

                                    return;
                                }

                                session = provider.GetSession();

                                if (session != null && session.IsValidObject)
                                {
                                    // The store object is disposed in the finally together with
                                    // the session and provider.
                                    store = session.GetStoreFromID(storeId);

                                    StoreTypeEnum storeType = store.StoreType;
                                    string storeName = store.Name;

                                    string smtpAddress = null;
                                    if (storeType != StoreTypeEnum.PublicFolders)
                                    {
                                        Pair<string, StoreTypeEnum> storeIdAndType = new Pair<string, StoreTypeEnum>(storeId, storeType);
                                        smtpAddress = GetSmtpAddressFromStoreIdAndType(storeIdAndType, provider, true, session);

                                        this.CurrentSelfOrAncestorPublicFolderIsMailEnabled = false;
                                    }

                                    storeCacheItem = new MailboxStoreCacheItem(storeId, storeName, storeType, smtpAddress);
                                    this._storeInfoMap.Add(storeId, storeCacheItem);
                                }
                                else
                                {
                                    throw new Exception("SettingsManager.OutlookExplorerBeforeFolderSwitch() ; Failed to acquire session");
                                }
                            }
                            else
                            {
                                throw new Exception("SettingsManager.OutlookExplorerBeforeFolderSwitch() ; Failed to acquire provider #1");
                            }
                        }

                        if (storeCacheItem != null)
                        {
                            string smtpAddress = storeCacheItem.SmtpAddress;

                            // Public folder stores resolve the address per folder, since the store
                            // cache holds no folder data: a mail-enabled self or ancestor supplies
                            // its own SMTP address, otherwise the store's null address stays. A
                            // provider is opened here only if the store miss above did not open
                            // one.
                            if (storeCacheItem.StoreType == StoreTypeEnum.PublicFolders)
                            {
                                if (provider == null)
                                {
                                    provider = MailboxProviderFactory.GetProvider(this._addinModule);
                                    if (provider == null)
                                    {
                                        throw new Exception("SettingsManager.OutlookExplorerBeforeFolderSwitch() ; Failed to acquire provider #2");
                                    }
                                }

                                TriState publicFolderMailEnabled = provider.IsSelfOrAncestorPublicFolderMailEnabled(folder);
                                if (publicFolderMailEnabled == TriState.True)
                                {
                                    // Self or an ancestor is public folder and another SMTP must be assigned from SELF OR ANCESTOR MAIL ENABLED public folder
                                    smtpAddress = provider.GetSmtpAddressOfSelfOrAncestorMailEnabledPublicFolder(folder);

                                    this.CurrentSelfOrAncestorPublicFolderIsMailEnabled = true;
                                }
                                else
                                {
                                    this.CurrentSelfOrAncestorPublicFolderIsMailEnabled = false;
                                }
                            }
                            else
                            {
                                this.CurrentSelfOrAncestorPublicFolderIsMailEnabled = false;
                            }

                            this.CurrentMailboxStoreIdAndType = new Pair<string, StoreTypeEnum>(storeCacheItem.StoreID, storeCacheItem.StoreType);

                            // The per-folder item captures the address and flag, so a later switch
                            // to this folder takes the cache-hit path.
                            toolbarEnableStateFolderCacheItem = new ToolbarEnableStateFolderCacheItem(
                                smtpAddress,
                                storeCacheItem,
                                this.CurrentSelfOrAncestorPublicFolderIsMailEnabled);

                            this._folderEntryIDSMTPAddressMap.Add(folderEntryID, toolbarEnableStateFolderCacheItem);
                        }
                        else
                        {
                            throw new Exception("SettingsManager.OutlookExplorerBeforeFolderSwitch() ; Failed to acquire storeCacheItem");
                        }
                    }

                    if (toolbarEnableStateFolderCacheItem != null)
                    {
                        this.CurrentSmtpAddress = toolbarEnableStateFolderCacheItem.SmtpAddress;
                        // Unknown state on a public folder is treated as off, and PST stores, ANSI
                        // or Unicode, are always off. Example: a PST folder whose address is
                        // enabled still gets False.
                        TriState toolbarEnabledState = this._addinModule.GetToolbarEnabledState(toolbarEnableStateFolderCacheItem.SmtpAddress);
                        if (toolbarEnableStateFolderCacheItem.StoreCacheItem.StoreType == StoreTypeEnum.PublicFolders && toolbarEnabledState == TriState.Unknown)
                        {
                            toolbarEnabledState = TriState.False;
                        }

                        if (toolbarEnableStateFolderCacheItem.StoreCacheItem.StoreType == StoreTypeEnum.PstAnsi || toolbarEnableStateFolderCacheItem.StoreCacheItem.StoreType == StoreTypeEnum.PstUnicode)
                        {
                            if (toolbarEnabledState != TriState.False)
                            {
                                toolbarEnabledState = TriState.False;
                            }
                        }

                        // The state change is traced only when ToggleToolbarEnabledState returns
                        // true.
                        if (this._addinModule.ToggleToolbarEnabledState(toolbarEnabledState))
                        {
                            string toggleState;
                            if (toolbarEnabledState == TriState.True)
                            {
                                toggleState = "Enabling toolbar  ; ";
                            }
                            else if (toolbarEnabledState == TriState.False)
                            {
                                toggleState = "Disabling toolbar ; ";
                            }
                            else
                            {
                                // A state other than True or False is traced by its enum name.
                                toggleState = @"Toggled ToolbarEnabledState to: """ + Enum.GetName(typeof(TriState), toolbarEnabledState) + @""" ; ";
                            }

                            StringBuilder smtpAddressInfo = new StringBuilder(80);
                            if (!string.IsNullOrEmpty(toolbarEnableStateFolderCacheItem.SmtpAddress))
                            {
                                smtpAddressInfo.Append(" ; ");
                                smtpAddressInfo.Append(toolbarEnableStateFolderCacheItem.StoreCacheItem.StoreType == StoreTypeEnum.PublicFolders ? "Self or ancestor e-mail" : "E-mail");
                                smtpAddressInfo.Append(" address: \"" + toolbarEnableStateFolderCacheItem.SmtpAddress + "\"");
                            }

                            if (toolbarEnableStateFolderCacheItem.StoreCacheItem.StoreType == StoreTypeEnum.PstAnsi || toolbarEnableStateFolderCacheItem.StoreCacheItem.StoreType == StoreTypeEnum.PstUnicode)
                            {
                                if (toolbarEnabledState == TriState.False)
                                {
                                    TraceManager.TraceSource.TraceEvent(
                                        TraceEventType.Information, 0,
                                        "SettingsManager.OutlookExplorerBeforeFolderSwitch() ; SEM Outlook Toolbar currently do not support stores of type: \"{0}\". Toolbar is disabled.",
                                        toolbarEnableStateFolderCacheItem.StoreCacheItem.StoreType);
                                }
                            }

                            TraceManager.TraceSource.TraceEvent(
                                TraceEventType.Information, 0,
                                "SettingsManager.OutlookExplorerBeforeFolderSwitch() :: {0}Store.Folder: \"{1}\".\"{2}\" ({3},{4}){5}",
                                toggleState, toolbarEnableStateFolderCacheItem.StoreCacheItem.StoreName, folder.Name, Enum.GetName(typeof(StoreTypeEnum), toolbarEnableStateFolderCacheItem.StoreCacheItem.StoreType), folderEntryID, smtpAddressInfo.ToString());
                        }
                    }
                }
                else
                {
                    TraceManager.TraceSource.TraceEvent(
                        TraceEventType.Information, 0,
                        "SettingsManager.OutlookExplorerBeforeFolderSwitch() :: Failed to cast folder object");
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.OutlookExplorerBeforeFolderSwitch() failed ; {0} ;\n{1}",
                    ex.Message, ex.StackTrace);
            }
            finally
            {
                if (store != null)
                {
                    store.Dispose();
                    store = null;
                }

                if (session != null)
                {
                    session.Dispose();
                    session = null;
                }

                if (provider != null)
                {
                    provider.Dispose();
                    provider = null;
                }
            }
        }

        /// <summary>
        /// Only primary and delegate Exchange mailboxes can carry server communication; every other
        /// store type, public folders and PSTs included, is excluded.
        /// </summary>
        private static bool IsStoreTypeCommunicationSupported(StoreTypeEnum storeType)
        {
            return (storeType == StoreTypeEnum.PrimaryExchangeMailbox) || (storeType == StoreTypeEnum.DelegateExchangeMailbox);
        }

        /// <summary>
        /// Applies a block or unblock to the given items through the provider, lets plugins react,
        /// then reports the applied actions to the server over the current address's channel.
        /// AnalyzeEmails skips the provider step and reports no applied-action list; any other
        /// action type returns NotValidActionType without contacting the server. Exceptions,
        /// including an unsupported channel store, return Error.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP003:Dispose previous before re-assigning.", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP002:Don't ignore created IDisposable.", Justification = "<Pending>")]
        internal ApplyActionReturnValueEnum ApplyMailAction(ToolbarCommandTypeEnum actionType, List<string> entryIDList, object data, bool forceSendImmediately)
        {
            ApplyActionReturnValueEnum retVal = ApplyActionReturnValueEnum.Success;

            IMailboxProvider provider = null;
            ISession session = null;

            try
            {
                provider = MailboxProviderFactory.GetProvider(this._addinModule);
                if (provider != null)
                {
                    session = provider.GetSession();
                    if (session != null && session.IsValidObject)
                    {
                        OutlookToolbarEnvironment enviroment = ObjectContainer.ResolveSingleton<ToolbarEnvironment>(true) as OutlookToolbarEnvironment;
                        if (enviroment == null)
                        {
                            TraceManager.TraceSource.TraceEvent(
                                TraceEventType.Error, 0,
                                "SettingsManager.ApplyMailAction() :: Failed to acquire OutlookToolbarEnvironment object");

                            // Without the environment the method returns FailedToSendActionMail
                            // before any block or unblock is applied; the finally still disposes
                            // session and provider.
                            return ApplyActionReturnValueEnum.FailedToSendActionMail;
                        }

                        string actionSmtpAddress = CurrentSmtpAddress;
                        // The action address is the current folder's; its channel is whatever
                        // SetCommunicationSmtpAddress last mapped, and that channel's store type
                        // decides whether anything can be sent.
                        string communicationSmtpAddress = enviroment.GetCommunicationSmtpAddressForActionSmtpAddress(actionSmtpAddress);

                        Pair<string, StoreTypeEnum> communicationStoreIdAndType = enviroment.GetStoreIdAndTypeOfSmtpAddress(communicationSmtpAddress);
                        StoreTypeEnum communicationStoreType = communicationStoreIdAndType.Second;

                        if (IsStoreTypeCommunicationSupported(communicationStoreType))
                        {
                            Pair<string, StoreTypeEnum> currentMailboxStoreIdAndType = this.CurrentMailboxStoreIdAndType;
                            string currentMailboxStoreId = currentMailboxStoreIdAndType.First;
                            StoreTypeEnum currentMailboxStoreType = currentMailboxStoreIdAndType.Second;

                            List<UserOutlookToolbarMailActionInformation> mailActionsApplied = null;

                            if (actionType == ToolbarCommandTypeEnum.BlockEmail)
                            {
                                // Block and unblock run in the current folder's store and receive
                                // the public folder entry ID the environment holds for the action
                                // address.
                                string publicFolderEntryID = enviroment.GetPublicFolderEntryIdForSmtpAddress(currentMailboxStoreIdAndType, actionSmtpAddress);
                                retVal = provider.ApplyBlockAction(session, currentMailboxStoreId, currentMailboxStoreType, publicFolderEntryID, entryIDList, out mailActionsApplied);
                            }
                            else if (actionType == ToolbarCommandTypeEnum.UnblockEmail)
                            {
                                string publicFolderEntryID = enviroment.GetPublicFolderEntryIdForSmtpAddress(currentMailboxStoreIdAndType, actionSmtpAddress);
                                retVal = provider.ApplyUnblockAction(session, currentMailboxStoreId, currentMailboxStoreType, publicFolderEntryID, entryIDList, out mailActionsApplied);
                            }
                            else if (actionType != ToolbarCommandTypeEnum.AnalyzeEmails)
                            {
                                retVal = ApplyActionReturnValueEnum.NotValidActionType;
                            }

                            // The server is contacted only after a successful provider action;
                            // otherwise the provider's result code is returned unchanged.
                            if (retVal == ApplyActionReturnValueEnum.Success)
                            {
                                // With the DumpOutlookActionMailIDs debug bit set, each item entry
                                // ID is traced; the header reads Unblocking for any action other
                                // than BlockEmail.
                                if ((AddinConfiguration.DebugSettings & DebugSettingsEnum.DumpOutlookActionMailIDs) == DebugSettingsEnum.DumpOutlookActionMailIDs)
                                {
                                    TraceManager.TraceSource.TraceEvent(
                                        TraceEventType.Information, 0,
                                        actionType == ToolbarCommandTypeEnum.BlockEmail ? "Blocking" : "Unblocking");

                                    foreach (string entryID in entryIDList)
                                    {
                                        TraceManager.TraceSource.TraceEvent(
                                            TraceEventType.Information, 0,
                                            "\t{0}",
                                            entryID);
                                    }
                                }

                                // Plugins see the action before the server is told; changes they
                                // report go out as separate FilterSettings commands.
                                this.FireToolbarEventToUserFilterSettings(actionType, data, actionSmtpAddress);

                                string dataToSend = UserOutlookToolbarConfigurationMailHandler.FormatApplyActionData(mailActionsApplied);

                                List<string> actionSmtpAddressList = new List<string>(1);
                                actionSmtpAddressList.Add(actionSmtpAddress);

                                bool usedSimulatedSendReceiveClick;
                                bool succeeded = this.CommunicateWithServer(provider, session, communicationSmtpAddress, actionSmtpAddressList, actionType, new List<string>(0) { dataToSend }, forceSendImmediately, out usedSimulatedSendReceiveClick);
                                if (!succeeded)
                                {
                                    TraceManager.TraceSource.TraceEvent(
                                        TraceEventType.Error, 0,
                                        "SettingsManager.ApplyMailAction() :: Failed to notify the server about the actions to be applied");

                                    retVal = ApplyActionReturnValueEnum.FailedToSendActionMail;
                                }
                            }
                        }
                        else
                        {
                            throw new Exception("SettingsManager.ApplyMailAction() ; " + "Failed to acquire the primary mailbox store");
                        }
                    }
                    else
                    {
                        throw new Exception("SettingsManager.ApplyMailAction() ; " + "Failed to acquire session");
                    }
                }
                else
                {
                    throw new Exception("SettingsManager.ApplyMailAction() ; " + "Failed to acquire provider");
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.ApplyMailAction :: Exception :: {0} ;\n{1}",
                    ex.Message, ex.StackTrace);

                retVal = ApplyActionReturnValueEnum.Error;
            }
            finally
            {
                if (session != null)
                {
                    session.Dispose();
                    session = null;
                }

                if (provider != null)
                {
                    provider.Dispose();
                    provider = null;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Body-only variant that passes a null attachment to SendSystemMail_WithAttachment.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        private static bool SendSystemMail(IMailboxProvider provider, ISession session, string smtpAddress, string subject, string body, bool forceSendImmediately, out bool usedSimulatedSendReceiveClick)
        {
            return SendSystemMail_WithAttachment(provider, session, smtpAddress, subject, body, null, forceSendImmediately, out usedSimulatedSendReceiveClick);
        }

        /// <summary>
        /// Looks up in the environment the store of the sending address and has the provider send
        /// the configuration mail from that store. False when the environment is absent or the
        /// provider throws; otherwise the provider's result.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        private static bool SendSystemMail_WithAttachment(IMailboxProvider provider, ISession session, string smtpAddress, string subject, string body, byte[] attachmentData, bool forceSendImmediately, out bool usedSimulatedSendReceiveClick)
        {
            // send it
            usedSimulatedSendReceiveClick = false;

            OutlookToolbarEnvironment enviroment = ObjectContainer.ResolveSingleton<ToolbarEnvironment>(true) as OutlookToolbarEnvironment;
            if (enviroment == null)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.SendSystemMail_WithAttachment() :: Failed to acquire OutlookToolbarEnvironment object");

                return false;
            }

            try
            {
                Pair<string, StoreTypeEnum> storeIdAndType = enviroment.GetStoreIdAndTypeOfSmtpAddress(smtpAddress);
                return provider.SendConfigurationMail_v2(session, storeIdAndType, smtpAddress, subject, body, attachmentData, forceSendImmediately, out usedSimulatedSendReceiveClick);
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.SendSystemMail_WithAttachment() failed ; {0} ;\n{1}",
                    ex.Message, ex.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Posts a toolbar command to the web proxy and treats the HTTP reply as the server's
        /// answer. The data argument is reused to hold the reply body. Returns true for a no-data
        /// reply or when every contained command was accepted; HTTP, length, parse and count errors
        /// are thrown inside, traced, and give false.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP003:Dispose previous before re-assigning.", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP002:Don't ignore created IDisposable.", Justification = "<Pending>")]
        private bool SendSystemMail_ViaWebProxy(IMailboxProvider provider, ISession session, string smtpAddress, string url, byte[] data)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;

            Stream stream = null;

            try
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Verbose, 0,
                    "SendSystemMail_ViaWebProxy() :: Begin ; E-mail address: \"{0}\" ; Using WebProxyUrl \"{1}\"",
                    smtpAddress, url);

                byte[] postData;
                UserOutlookToolbarConfigurationMailHandler.CreateToolbarFilterConfigurationChangedMail_ViaWebProxy(
                    smtpAddress,
                    data,
                    out postData);

                // Form-encoded POST over HTTP/1.0 with the product name as user agent and the
                // exact content length of the payload.
                request = (HttpWebRequest)WebRequest.Create(url);
                request.UserAgent = AddinConfiguration.ProductName;
                request.Method = "POST";
                request.ProtocolVersion = HttpVersion.Version10;
                request.ContentLength = postData.Length;
                request.ContentType = "application/x-www-form-urlencoded";

                stream = request.GetRequestStream();
                stream.Write(postData, 0, postData.Length);

                response = (HttpWebResponse)request.GetResponse();

                // The request stream is closed once the response has arrived; the same local is
                // then reused for the response stream, so the finally closes whichever one is
                // open.
                stream.Close();
                stream.Dispose();
                stream = null;

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    // Any status other than 200 is thrown and ends as false through the catch.
                    throw new Exception("Http response code != " + ((int)HttpStatusCode.OK).ToString(Functions.Culture));
                }

                stream = response.GetResponseStream();
                if (stream == null)
                {
                    throw new Exception("Failed to retrieve http response stream");
                }

                using (MemoryStream responseData = new MemoryStream())
                {
                    stream.CopyTo(responseData);
                    data = responseData.ToArray();
                }

                long expectedLength = response.ContentLength;
                // ContentLength is -1 when the reply announces none, which skips the check;
                // otherwise a body of any other size fails the call.
                if (expectedLength >= 0 && data.Length != expectedLength)
                {
                    throw new Exception(
                        string.Format("Http response length ({0} bytes) does not match the announced content length ({1} bytes)", data.Length, expectedLength));
                }

                byte[] noDataResponse = UserOutlookToolbarConfigurationMailHandler.WebProxyNoDataAvailable;
                // The no-data marker is compared byte for byte with the start of the reply; a
                // match means the server has nothing to send and counts as success.
                if (Functions.BlockCompare(noDataResponse, 0, noDataResponse.Length, data, 0))
                {
                    TraceManager.TraceSource.TraceEvent(
                        TraceEventType.Information, 0,
                        "SendSystemMail_ViaWebProxy() :: Empty response received");

                    return true;
                }

                List<string> notifiedSmtpAddressList;
                List<ParsedToolbarCommand> parsedDataList;
                if (UserOutlookToolbarConfigurationMailHandler.ParseConfigurationMailToolbar_ViaWebProxy(
                    data,
                    out notifiedSmtpAddressList,
                    out parsedDataList))
                {
                    bool retVal = true;

                    int notifiedSMTPAddressListCount = notifiedSmtpAddressList.Count;
                    int parsedDataListCount = parsedDataList.Count;
                    // A reply with commands but no addresses is attributed to the sending address.
                    // Example: 0 addresses and 1 command become 1 and 1; 0 and 0 stay as they are
                    // and succeed with nothing applied; 2 addresses and 1 command fail the count
                    // check.
                    if (notifiedSMTPAddressListCount < parsedDataListCount && notifiedSMTPAddressListCount == 0)
                    {
                        notifiedSmtpAddressList = GetSmtpAddressListIfMissing(smtpAddress, notifiedSmtpAddressList);
                        notifiedSMTPAddressListCount = notifiedSmtpAddressList.Count;
                    }

                    // The channel mapping is updated before commands are applied, so answered
                    // addresses take this address as channel when its priority value is higher.
                    SetCommunicationSmtpAddress(smtpAddress, notifiedSmtpAddressList);

                    if (notifiedSMTPAddressListCount == parsedDataListCount)
                    {
                        for (int i = 0; i != notifiedSMTPAddressListCount; i++)
                        {
                            string notifiedSmtpAddress = notifiedSmtpAddressList[i];
                            ParsedToolbarCommand parsedData = parsedDataList[i];

                            // Each answered address is marked WebProxy in memory and
                            // configuration, so a later remembered-transport lookup returns
                            // WebProxy, which CommunicateWithServer turns into AttachmentOnly
                            // after a proxy failure.
                            this._smtpAddressSettingsVersionUsed[notifiedSmtpAddress] = ToolbarSettingsVersionTypeEnum.WebProxy;
                            AddinConfiguration.SetToolbarSettingsVersionType(notifiedSmtpAddress, ToolbarSettingsVersionTypeEnum.WebProxy);

                            TraceManager.TraceSource.TraceEvent(
                                TraceEventType.Information, 0,
                                "SendSystemMail_ViaWebProxy() :: Data retrieved ; E-mail address: \"{0}\"",
                                notifiedSmtpAddress);

                            // The handler call stands before && so every command is applied even
                            // after an earlier one returned false; the result is true only if all
                            // returned true.
                            retVal = this.OnToolbarCommandMessageReceived(parsedData, notifiedSmtpAddress) && retVal;
                        }
                    }
                    else
                    {
                        throw new Exception(
                            string.Format("Number of received SMTP addresses ({0}) do not match the number of received parsed data ({1}) ; SMTP addresses: \"{2}\" ; Data length: {3} bytes", notifiedSMTPAddressListCount, parsedDataListCount, string.Join(",", notifiedSmtpAddressList.ToArray()), data.Length));
                    }

                    return retVal;
                }
                else
                {
                    throw new Exception(
                        string.Format("Failed to parse configuration data ; Data length received: {0} bytes", data.Length));
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SendSystemMail_ViaWebProxy() failed ; {0} ;\n{1}",
                    ex.Message, ex.StackTrace);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                    stream = null;
                }

                if (request != null)
                {
                    request = null;
                }

                if (response != null)
                {
                    response.Close();
                    response = null;
                }

                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Verbose, 0,
                    "SendSystemMail_ViaWebProxy() :: End");
            }

            return false;
        }

        /// <summary>
        /// Opens a provider only to pass it to the overload below and disposes it afterwards; null
        /// when there is no provider or an error occurs.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        private List<Pair<string, StoreTypeEnum>> GetCurrentMailboxStoreIdAndTypeList()
        {
            IMailboxProvider provider = null;

            try
            {
                provider = MailboxProviderFactory.GetProvider(this._addinModule);
                if (provider != null)
                {
                    return this.GetCurrentMailboxStoreIdAndTypeList(provider);
                }

                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.GetCurrentMailboxStoreIdAndTypeList() :: Failed to acquire MailboxProvider object");
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.GetCurrentMailboxStoreIdAndTypeList() failed ; {0} ;\n{1}",
                    ex.Message, ex.StackTrace);
            }
            finally
            {
                if (provider != null)
                {
                    provider.Dispose();
                    provider = null;
                }
            }

            return null;
        }

        /// <summary>
        /// A null provider delegates to the parameterless version, which creates one and comes back
        /// here. Returns the provider's current store list, or null when that list is null, empty
        /// or the call throws.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        private List<Pair<string, StoreTypeEnum>> GetCurrentMailboxStoreIdAndTypeList(IMailboxProvider provider)
        {
            if (provider == null)
            {
                return this.GetCurrentMailboxStoreIdAndTypeList();
            }

            try
            {
                List<Pair<string, StoreTypeEnum>> storeIdAndTypeList = provider.GetCurrentMailboxStoreIdAndTypeList();
                if (storeIdAndTypeList != null && storeIdAndTypeList.Count > 0)
                {
                    return storeIdAndTypeList;
                }

                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.GetCurrentMailboxStoreIdAndTypeList(provider) :: Failed to acquire the current list of mailbox identifiers");
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.GetCurrentMailboxStoreIdAndTypeList(provider) failed ; {0} ;\n{1}",
                    ex.Message, ex.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Overload that leaves provider creation, and its disposal, to the method below.
        /// </summary>
        private bool MailboxStoresEnsureExists()
        {
            return this.MailboxStoresEnsureExists(null);
        }

        /// <summary>
        /// Compares the stores recorded at startup with the provider's current ones and, when they
        /// differ, re-registers stores and drops recorded stores that no longer exist. A provider
        /// passed in is used and left to the caller; one created here is disposed here. Returns
        /// false only when the environment is absent or registration fails; other errors are traced
        /// and still return true.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        private bool MailboxStoresEnsureExists(IMailboxProvider provider)
        {
            List<Pair<string, StoreTypeEnum>> providerNowStoreIdAndTypeList = this.GetCurrentMailboxStoreIdAndTypeList(provider);

            OutlookToolbarEnvironment enviroment = ObjectContainer.ResolveSingleton<ToolbarEnvironment>(true) as OutlookToolbarEnvironment;
            if (enviroment == null)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.MailboxStoresEnsureExists() :: Failed to acquire OutlookToolbarEnvironment object");

                return false;
            }

            List<Pair<string, StoreTypeEnum>> restartStoreIdAndTypeList = enviroment.GetInitializedStoreIdAndTypeList();

            // Equal store sets return true without registering anything.
            if (ListsAreEqual(restartStoreIdAndTypeList, providerNowStoreIdAndTypeList))
            {
                return true;
            }

            bool providerIsNotNull = provider != null;

            try
            {
                if (!providerIsNotNull)
                {
                    provider = MailboxProviderFactory.GetProvider(this._addinModule);
                }

                if (provider != null)
                {
                    if (!provider.RegisterMailboxStores())
                    {
                        TraceManager.TraceSource.TraceEvent(
                            TraceEventType.Error, 0,
                            "SettingsManager.MailboxStoresEnsureExists() :: Failed to register mailboxes");

                        return false;
                    }

                    // After registration, the provider's full store list decides which recorded
                    // stores are gone.
                    List<Pair<string, StoreTypeEnum>> nowStoreIdAndTypeList = provider.GetMailboxStoreIdAndTypeList();
                    foreach (Pair<string, StoreTypeEnum> storeIdAndType in restartStoreIdAndTypeList)
                    {
                        // Only removals happen here; new stores are not added to the recorded
                        // list.
                        if (!nowStoreIdAndTypeList.Contains(storeIdAndType))
                        {
                            enviroment.RemoveStoreIdAndType(storeIdAndType);
                        }
                    }
                }
                else
                {
                    TraceManager.TraceSource.TraceEvent(
                        TraceEventType.Error, 0,
                        "SettingsManager.MailboxStoresEnsureExists() :: Failed to acquire MailboxProvider object");
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "SettingsManager.MailboxStoresEnsureExists() failed ; {0} ;\n{1}",
                    ex.Message, ex.StackTrace);
            }
            finally
            {
                if (!providerIsNotNull && provider != null)
                {
                    provider.Dispose();
                    provider = null;
                }
            }

            return true;
        }

        /// <summary>
        /// Order-insensitive comparison that respects duplicates: each item of the first list
        /// removes one match from a copy of the second, and any miss or leftover makes it false.
        /// Example: [A, A] against [A] misses the second A; [A] against [A, B] leaves B; [A, B]
        /// against [B, A] is true.
        /// </summary>
        private static bool ListsAreEqual(List<Pair<string, StoreTypeEnum>> firstList, List<Pair<string, StoreTypeEnum>> secondList)
        {
            bool resultValue = true;

            List<Pair<string, StoreTypeEnum>> secondListCheck = new List<Pair<string, StoreTypeEnum>>(secondList);

            foreach (Pair<string, StoreTypeEnum> itemToFind in firstList)
            {
                if (secondListCheck.Contains(itemToFind))
                {
                    secondListCheck.Remove(itemToFind);
                }
                else
                {
                    resultValue = false;
                }
            }

            if (secondListCheck.Count > 0)
            {
                resultValue = false;
            }

            return resultValue;
        }

        #endregion Private Methods

        #region ISingleton Members

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get
            {
                return SingletonDisposeStrategyEnum.Normal;
            }
        }

        /// <summary>
        /// Handlers are detached by EndEventHandling before being disposed; the handler map is then
        /// set to null, which FastStartup and BeginEventHandling test, and both timeout caches are
        /// disposed. Nothing is released when disposing is false.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions are handled properly")]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.EndEventHandling();

                foreach (KeyValuePair<string, IMailboxEventHandler> keyValuePair in this._eventHandler)
                {
                    keyValuePair.Value.Dispose();
                }

                this._eventHandler = null;
                if (this._folderEntryIDSMTPAddressMap != null)
                {
                    this._folderEntryIDSMTPAddressMap.Dispose();
                    this._folderEntryIDSMTPAddressMap = null;
                }

                if (this._storeInfoMap != null)
                {
                    this._storeInfoMap.Dispose();
                    this._storeInfoMap = null;
                }
            }
        }

        #endregion ISingleton Members

        /// <summary>
        /// Immutable per-store data held in _storeInfoMap: ID, display name, type and the store's
        /// first SMTP address, which is null for public folder stores.
        /// </summary>
        [ComVisible(false)]
        private sealed class MailboxStoreCacheItem
        {
            #region Constructors

            internal MailboxStoreCacheItem(string storeID, string storeName, StoreTypeEnum storeType, string smtpAddress)
            {
                this.StoreID = storeID;
                this.StoreName = storeName;
                this.StoreType = storeType;

                this.SmtpAddress = smtpAddress;
            }

            #endregion Constructors

            #region Fields

            internal readonly string StoreID;
            internal readonly string StoreName;
            internal readonly StoreTypeEnum StoreType;

            internal readonly string SmtpAddress;

            #endregion Fields
        }

        /// <summary>
        /// Immutable per-folder entry held in _folderEntryIDSMTPAddressMap: the address the toolbar
        /// acts for in that folder, its store item, and whether the folder or an ancestor is a
        /// mail-enabled public folder.
        /// </summary>
        [ComVisible(false)]
        private sealed class ToolbarEnableStateFolderCacheItem
        {
            #region Constructors

            internal ToolbarEnableStateFolderCacheItem(string smtpAddress, MailboxStoreCacheItem storeCacheItem, bool isSelfOrAncestorPublicFolderIsMailEnabled)
            {
                this.SmtpAddress = smtpAddress;
                this.StoreCacheItem = storeCacheItem;
                this.SelfOrAncestorPublicFolderIsMailEnabled = isSelfOrAncestorPublicFolderIsMailEnabled;
            }

            #endregion Constructors

            #region Fields

            internal readonly string SmtpAddress;
            internal readonly MailboxStoreCacheItem StoreCacheItem;
            internal readonly bool SelfOrAncestorPublicFolderIsMailEnabled;

            #endregion Fields
        }
    }
}
