using System;
using System.Collections.Generic;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Enterprise.Toolbar.Outlook;
using PellaLor.Exchange.Platform.Exchange.Client.Redemption;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;
using Exception = System.Exception;
using ToolbarSettingsVersionTypeEnum = PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.ToolbarSettingsVersionTypeEnum;
using System.Diagnostics;
using PellaLor.Enterprise.Toolbar.Outlook.Mailbox;
using PellaLor.Enterprise.Toolbar.Outlook.Mailbox.Redemption;
using System.Runtime.InteropServices;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Exchange.Toolbar.Outlook.Mailbox.Redemption
{
    /// <summary>
    /// Watches the Inbox folder of the mailbox and of the delegated mailboxes for toolbar configuration e-mails.
    /// When such an e-mail arrives, its configuration data is read, the e-mail is deleted
    /// and the OnToolbarCommandMessageReceived event is raised.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    internal partial class RedemptionEventHandler : ExDisposable, IMailboxEventHandler
    {
        private readonly IAddinModule _addinModule;

        /// <summary>
        /// Stays null when the constructor was given a null or invalid session.
        /// </summary>
        private WrappedRDOSession _session;

        private WrappedRDOStore _store;

        /// <summary>
        /// While false, every new-message notification is ignored.
        /// </summary>
        private bool _enabled;

        private string _inboxFolderEntryID = string.Empty;

        /// <summary>
        /// Maps a rebuilt Inbox entry ID (primary store prefix plus the delegated remainder; see
        /// SetDelegatedInboxFolderStores) to the delegated store's EntryID and kind. Keys are
        /// unique, so the first store that produces a key wins.
        /// </summary>
        private Dictionary<string, Pair<string, StoreTypeEnum>> _delegatedInboxFolders = new Dictionary<string, Pair<string, StoreTypeEnum>>();

        internal RedemptionEventHandler(IAddinModule addinModule, WrappedRDOSession session, WrappedRDOStore store)
            : base(false)
        {
            _addinModule = addinModule;

            // The handler puts the same underlying objects in its own wrappers and adds a
            // reference, so its Dispose releases its own wrappers. A null or invalid argument
            // leaves the field null.
            if (session != null && session.IsValidObject)
            {
                this._session = new WrappedRDOSession(session.BaseObject);
                this._session.BaseObject.AddReference();
            }

            if (store != null && store.IsValidObject)
            {
                this._store = new WrappedRDOStore(store.BaseObject);
                this._store.BaseObject.AddReference();
            }
        }

        public event ToolbarCommandMessageReceived OnToolbarCommandMessageReceived;

        /// <summary>
        /// Gets or sets a valuing indicating whether this event handler is enabled or disabled.
        /// </summary>
        public bool Enabled
        {
            get { return this._enabled; }
            set { this._enabled = value;}
        }


        /// <summary>
        /// Registers delegated mailboxes whose Inbox messages are also handled. Does nothing while
        /// the primary Inbox ID or the list is empty. A store whose key is already registered is
        /// skipped, so repeated calls only add new entries.
        /// </summary>
        public void SetDelegatedInboxFolderStores(List<WrappedRDOStore> delegatedInboxFolderStores)
        {
            if ((!string.IsNullOrEmpty(_inboxFolderEntryID)) && (delegatedInboxFolderStores.Count != 0))
            {
                // Each key is the first 40 characters of the primary Inbox ID followed by the
                // delegated Inbox ID from character 40 on. For a 96-character delegated ID D, the
                // key is primary[0..40] + D[40..96], which is also 96 characters. Both IDs must be
                // at least 40 characters long, or Substring throws.
                string primaryInboxStoreId = _inboxFolderEntryID.Substring(0, 40);

                foreach (WrappedRDOStore delegatedInboxFolderStore in delegatedInboxFolderStores)
                {
                    WrappedRDOStore store = delegatedInboxFolderStore;
                    string delegatedInboxEntryId = GetInboxFolderEntryId(store);
                    // A store whose Inbox could not be opened yields an empty ID and is left out.
                    if (string.IsNullOrEmpty(delegatedInboxEntryId))
                        continue;
                    string inboxEntryIdPart = delegatedInboxEntryId.Substring(40);
                    string inboxEntryId = primaryInboxStoreId + inboxEntryIdPart;
                    if (!_delegatedInboxFolders.ContainsKey(inboxEntryId))
                    {
                        string storeId = store.BaseObject.Ptr.EntryID;
                        StoreTypeEnum type = RedemptionHelper.Convert(store.BaseObject.Ptr.StoreKind);

                        _delegatedInboxFolders.Add(inboxEntryId, new Pair<string, StoreTypeEnum>(storeId, type));
                    }
                }
            }
        }

        #region Static members

        /// <summary>
        /// Gets the entry identification of default Inbox folder, using the specified Outlook Store object.
        /// </summary>
        /// <param name="store">Type is an Outlook Store object.</param>
        /// <returns>Return a string containing the entry identification of the default Ineox folder.
        /// </returns>
        internal static string GetInboxFolderEntryId(WrappedRDOStore store)
        {
            // Stays empty when the Inbox cannot be opened, and SetDelegatedInboxFolderStores then
            // skips that store.
            string inboxFolderEntryId = string.Empty;
            RDOFolder folder = null;
            string storeId = store.StoreID;
            try
            {
                folder = store.BaseObject.Ptr.GetDefaultFolder(rdoDefaultFolders.olFolderInbox);
                inboxFolderEntryId = folder.EntryID;
            }
                // If store with the specified identification cannot be opened, then skip;
                // It is normal to happen if the store is PST.
            catch(COMException ex)
            {
                // Only this COM error code becomes a warning with an empty result. Any other COM
                // error propagates to the caller.
                if (ex.ErrorCode == -2147221233)
                {
                    TraceManager.TraceSource.TraceEvent(TraceEventType.Warning, 0, "RedemptionEventHandler.GetInboxFolderEntryId() ; Failed to load the default folder entry identification, of store with identification = \"{0}\". ; COMException ; {1}", storeId, ex.Message);
                }
                else
                    throw;
            }
            finally
            {
                // Runs on every path, including a rethrow, so the folder is always released.
                if (folder != null && Marshal.IsComObject(folder))
                {
                    Marshal.ReleaseComObject(folder);
                    folder = null;
                }
            }

            return inboxFolderEntryId;
        }

        #endregion StaticMembers

        #region EventSinks

        /// <summary>
        /// Executed when a message is created in a folder of the monitored store.
        /// </summary>
        /// <param name="entryID">Type is a string containing the entry identification of the added item.</param>
        /// <param name="parentEntryID">Type is a string containing the entry identification of the folder
        /// which the items is added to.</param>
        private void Store_OnMessageCreatedEx(string entryID, string parentEntryID)
        {
            // Records how far processing got. It is only used in the trace messages when something
            // fails.
            int step = 0;
            // A disabled handler, or one with no subscribers, ignores all new messages, so
            // configuration mails then stay in the Inbox.
            if (this._enabled)
            {
                RDOMail item = null;
                RDOAttachment att = null;
                RDOAttachments atts = null;
                try
                {
                    step = 1;
                    if (OnToolbarCommandMessageReceived != null)
                    {
                        // Check if the entry identification of the parent folder (folder to which the new item has been created) matches mailbox's Inbox folder entry identification, or one of the delegated mailboxes's Inbox folder entry identifications. If so, proceed.
                        if (_session.BaseObject.Ptr.CompareEntryIDs(parentEntryID, _inboxFolderEntryID) ||
                            ((_delegatedInboxFolders.Count != 0) && (EntryIdMatch(parentEntryID, _delegatedInboxFolders.Keys))))
                        {
                            step = 2;
                            // Determine the store from which the message came from - the main mailbox is being monitored, or some of the delegated mailboxes.
                            string storeId;
                            StoreTypeEnum storeType;
                            // The primary Inbox is checked first, so a folder matching both the
                            // primary and a delegated key is attributed to the primary store.
                            if (_session.BaseObject.Ptr.CompareEntryIDs(parentEntryID, _inboxFolderEntryID))
                            {
                                step = 3;
                                storeId = _store.BaseObject.Ptr.EntryID;
                                storeType = RedemptionHelper.Convert(_store.BaseObject.Ptr.StoreKind);
                            }
                            else
                            {
                                step = 4;
                                Pair<string, StoreTypeEnum> inboxFolderDetails = default(Pair<string, StoreTypeEnum>);
                                foreach (KeyValuePair<string, Pair<string, StoreTypeEnum>> delegatedInbox in _delegatedInboxFolders)
                                {
                                    if (EntryIdMatch(parentEntryID, delegatedInbox.Key))
                                    {
                                        inboxFolderDetails = delegatedInbox.Value;
                                        break;
                                    }
                                }
                                storeId = inboxFolderDetails.First;
                                storeType = inboxFolderDetails.Second;
                            }
                            step = 5;
                            Pair<string, StoreTypeEnum> storeTuple = new Pair<string, StoreTypeEnum>(storeId, storeType);

                            try
                            {
                                step = 6;
                                // On the COM error below, the lookup is retried with the store
                                // EntryID found above. Any other error is rethrown to the outer
                                // handlers.
                                item = this._session.BaseObject.Ptr.GetMessageFromID(entryID);
                            }
                            catch (System.Runtime.InteropServices.COMException exStore)
                            {
                                step = 7;
                                if (exStore.ErrorCode == -2147221241)  // no support for the specified property store
                                {
                                    step = 9;
                                    item = this._session.BaseObject.Ptr.GetMessageFromID(entryID, storeId);
                                }
                                else
                                {
                                    step = 8;
                                    throw;
                                }
                            }

                            if (item != null)
                            {
                                step = 10;
                                // Only messages with BodyFormat 1 are examined. All others are
                                // left untouched.
                                if (item.BodyFormat == 1)
                                {
                                    step = 11;
                                    // Subject and body are read into locals before any Delete, so
                                    // the event still receives them afterwards.
                                    string subject = item.Subject;
                                    string body = item.Body;

                                    step = 12;
                                    if (UserOutlookToolbarConfigurationMailHandler.IsToolbarConfigurationMail_WithBody(subject, body))
                                    {
                                        step = 13;
                                        // It is configuration mail without cached config file.

                                        atts = item.Attachments;
                                        byte[] configData = null;
                                        ToolbarSettingsVersionTypeEnum versionType = ToolbarSettingsVersionTypeEnum.BodyOnly;

                                        step = 14;
                                        // The attachment is used only when it is the sole one and
                                        // is named exactly "Config.dat" (an ordinal,
                                        // case-sensitive comparison). Otherwise only the body is
                                        // passed and configData stays null.
                                        if (atts.Count == 1)
                                        {
                                            step = 15;
                                            // Redemption collections are indexed from 1.
                                            att = atts[1];
                                            if (att.FileName.Equals("Config.dat"))
                                            {
                                                // It is configuration mail with cached config file.
                                                step = 16;
                                                configData = att.AsArray as byte[];
                                                versionType = ToolbarSettingsVersionTypeEnum.BodyAndAttachment;
                                            }
                                        }

                                        step = 17;
                                        // The mail is deleted before subscribers run. When the
                                        // DoNotDeleteProcessedEmails debug flag is set, the mail
                                        // is kept but the event is still raised.
                                        if ((AddinConfiguration.DebugSettings & DebugSettingsEnum.DoNotDeleteProcessedEmails) != DebugSettingsEnum.DoNotDeleteProcessedEmails)
                                        {
                                            step = 18;
                                            item.Delete();
                                        }

                                        step = 19;
                                        this.OnToolbarCommandMessageReceived(versionType, body, configData, storeTuple);
                                    }
                                    else if (UserOutlookToolbarConfigurationMailHandler.IsToolbarConfigurationMail_WithAttachment(subject, body))
                                    {
                                        step = 20;
                                        // It is cached version mail.

                                        atts = item.Attachments;

                                        step = 21;
                                        // An attachment-only mail without exactly one "Config.dat"
                                        // attachment is neither deleted nor reported.
                                        if (atts.Count == 1)
                                        {
                                            step = 22;
                                            att = atts[1];

                                            step = 23;
                                            if (att.FileName.Equals("Config.dat"))
                                            {
                                                step = 24;
                                                byte[] configData2 = att.AsArray as byte[];

                                                if ((AddinConfiguration.DebugSettings & DebugSettingsEnum.DoNotDeleteProcessedEmails) != DebugSettingsEnum.DoNotDeleteProcessedEmails)
                                                {
                                                    step = 25;
                                                    item.Delete();
                                                    step = 26;
                                                }
                                                step = 27;

                                                step = 28;
                                                this.OnToolbarCommandMessageReceived(ToolbarSettingsVersionTypeEnum.AttachmentOnly, null, configData2, storeTuple);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch(COMException ex)
                {
                    // This error code is dropped silently. Every other failure is traced with the
                    // step reached, and no exception escapes the event sink.
                    if (ex.ErrorCode != -2147221233)
                    {
                        TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionEventHandler.Store_OnMessageCreatedEx() ; Failed to parse incomming e-mail ; Step={0} ; COMException ; {1} ; {2}", step, ex.ErrorCode, ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "RedemptionEventHandler.Store_OnMessageCreatedEx() ; Failed to parse incomming e-mail ; Step={0} ; {1}", step, ex.Message);
                }
                finally
                {
                    // Released in reverse order of acquisition. att only ever holds one
                    // attachment, so a single release covers it.
                    if (att != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(att);
                        att = null;
                    }

                    if (atts != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(atts);
                        atts = null;
                    }

                    if (item != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                        item = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns bool indicating whether the specified folder entry identification matches or not the identification of specified Inbox folder.
        /// </summary>
        /// <param name="parentEntryId">Type is a folder entry identification that will be compared to the specified one.</param>
        /// <param name="inboxFolderEntryId">Type is a folder entry identification that will be compared to the specified one.</param>
        /// <returns>Return a bool value, which is True - if the folder entry identifications match.</returns>
        private bool EntryIdMatch(string parentEntryId, string inboxFolderEntryId)
        {
            return EntryIdMatch(parentEntryId, new List<string> {inboxFolderEntryId});
        }

        /// <summary>
        /// Returns bool indicating whether the specified folder entry identification matches or not one of the identification of specified Inbox folders.
        /// </summary>
        /// <param name="parentEntryId">Type is a folder entry identification that will be compared to the specified ones.</param>
        /// <param name="inboxFolderEntryIds">Type is a collection of folder entry identifications that will the compared to the specified one.</param>
        /// <returns>Return a bool value, which is True - if the folder entry identifications match.</returns>
        private bool EntryIdMatch(string parentEntryId, IEnumerable<string> inboxFolderEntryIds)
        {
            foreach (string inboxFolderEntryId in inboxFolderEntryIds)
            {
                // Returns on the first match. An empty collection yields false.
                if (_session.BaseObject.Ptr.CompareEntryIDs(parentEntryId, inboxFolderEntryId))
                    return true;
            }
            return false;
        }

        #endregion EventSink

        /// <summary>
        /// Releases allocated resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                //Unregister to event handlers of the session.
                this.EndListening();

                if (_delegatedInboxFolders != null)
                {
                    _delegatedInboxFolders.Clear();
                }

                if (this._store != null)
                {
                    this._store.Dispose();
                    this._store = null;
                }

                if (this._session != null)
                {
                    this._session.Dispose();
                    this._session = null;
                }
            }
        }
    }
}
