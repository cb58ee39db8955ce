/*
 * Holds the Outlook toolbar's session state: which mailbox stores are initialized, keyed by a pair
 * of store id and store type; a communication priority per SMTP address; and a map from action
 * addresses to the address used for communication. Stores are registered with SetInitializedStore
 * and then looked up by key or by an address they contain. Removing a store also drops the
 * priority and map entries of addresses that no remaining store still lists. A separate
 * MailboxStoreListCache is exposed through a property and a get/set pair and is disposed together
 * with the environment.
 */
using System;
using System.Diagnostics;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls;
using System.Collections.Generic;

namespace PellaLor.Exchange.Toolbar.Outlook
{
    using PellaLor.Enterprise.Toolbar.Outlook;
    using PellaLor.Enterprise.Toolbar.Outlook.Mailbox;
    using System.Runtime.InteropServices;
    using System.Linq;

    /// <summary>
    /// Provides an environment for the Outlook toolbar.
    /// </summary>
    [ComVisible(false)]
    internal sealed class OutlookToolbarEnvironment : ToolbarEnvironment
    {
        #region private fields 

        /// <summary>
        /// Set by the constructor and read only by HostVersionType; Dispose(bool) sets it to null.
        /// </summary>
        private IAddinModule _addinModule                   = null;
        /// <summary>
        /// Constructed with 60 and disposed in Dispose(bool); its Dictionary is what the
        /// cached-store getter and setter use, kept apart from _initializedMailboxStoreList.
        /// </summary>
        private MailboxStoreListCache _mailboxStoreListCache= new MailboxStoreListCache(60);
        /// <summary>
        /// Filled only by SetInitializedStore, where the first store registered for a key is kept,
        /// and emptied per key by RemoveStoreIdAndType.
        /// </summary>
        private Dictionary< Pair<String, StoreTypeEnum>, MailboxStore > _initializedMailboxStoreList = new Dictionary< Pair<String, StoreTypeEnum>, MailboxStore >(0);
        /// <summary>
        /// SetSmtpAddressCommunicationPriority only ever raises an entry; RemoveStoreIdAndType
        /// deletes entries whose address has left every store.
        /// </summary>
        private Dictionary<String, PriorityEnum> _smtpAddressCommunicationPriority                  = new Dictionary<String, PriorityEnum>(0);
        /// <summary>
        /// Keyed by action address, with the communication address as value; unlike the priorities,
        /// a later Set overwrites the earlier value.
        /// </summary>
        private Dictionary<String, String> _communicationSmtpAddressForActionSmtpAddress               = new Dictionary<String, String>(0);


        #endregion private fields

        #region constructor

        /// <summary>
        /// Passes AddinConfiguration.LanguageID to the base environment; ToolbarEnabled stays
        /// Unknown until some caller assigns it.
        /// </summary>
        internal OutlookToolbarEnvironment(IAddinModule addinModule)
            : base(AddinConfiguration.LanguageID)
        {
            _addinModule = addinModule;
            ToolbarEnabled = TriState.Unknown;
        }

        #endregion constructor

        #region public/internal method(s)

        public MailboxStoreListCache MailboxStoreListCache
        {
            get
            {
                return _mailboxStoreListCache;
            }
        }

        /// <summary>
        /// Reads the cache's Dictionary property; this is unrelated to the stores registered
        /// through SetInitializedStore.
        /// </summary>
        public Dictionary<Pair<String, StoreTypeEnum>, MailboxStore> GetCachedMailboxStores()
        {
            return _mailboxStoreListCache.Dictionary;
        }
        /// <summary>
        /// Replaces the cache's Dictionary with the caller's dictionary.
        /// </summary>
        public void SetCachedMailboxStores(Dictionary<Pair<String, StoreTypeEnum>, MailboxStore> mailboxStores)
        {
            _mailboxStoreListCache.Dictionary = mailboxStores;
        }

        /// <summary>
        /// Gets the resource path of the Outlook toolbar environment.
        /// </summary>
        public override string ResourcePath
        {
            get { return AddinConfiguration.ResourcePath; }
        }

        internal TriState ToolbarEnabled
        {
            get;
            set;
        }

        public override System.Diagnostics.TraceSource TraceSource
        {
            get { return TraceManager.TraceSource; }
        }

        /// <summary>
        /// Gets the value indicating the Host Version
        /// </summary>
        internal HostVersionEnum HostVersionType
        {
            // Forwarded to the add-in module on every read rather than stored here.
            get { return _addinModule.HostVersionType; }
        }

        internal List<Pair<String, StoreTypeEnum>> GetInitializedStoreIdAndTypeList()
        {
            // The keys are copied into a new list, so a caller can loop over it while stores are
            // being added or removed.
            return new List<Pair<String, StoreTypeEnum>>(_initializedMailboxStoreList.Keys);
        }

        internal void SetInitializedStore(Pair<String, StoreTypeEnum> storeIdAndType, MailboxStore initializedMailboxStore)
        {
            // A second registration for an existing key is ignored rather than throwing, as
            // Dictionary.Add would; the store registered first stays in place.
            if (!_initializedMailboxStoreList.ContainsKey(storeIdAndType))
            {
                _initializedMailboxStoreList.Add(storeIdAndType, initializedMailboxStore);
            }
        }

        internal MailboxStore GetInitializedMailboxStore(Pair<String, StoreTypeEnum> storeIdAndType)
        {
            MailboxStore mailboxStore;

            if (_initializedMailboxStoreList.TryGetValue(storeIdAndType, out mailboxStore))
            {
                return mailboxStore;
            }

            // A miss always returns null, but a warning is traced only when the store id is
            // non-empty, so lookups with an empty id stay silent.
            if (!String.IsNullOrEmpty(storeIdAndType.First /* store id */))
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Warning, 0, "OutlookToolbarEnvironment.GetInitializedMailboxStore() :: Returned \"null\" for store id: \"{0}\" and store type: \"{1}\"", storeIdAndType.First, storeIdAndType.Second);
            }
            return null;
        }
        

        internal PriorityEnum GetSmtpAddressCommunicationPriority(String smtpAddress)
        {
            // Null, empty and unknown addresses all give Undefined; an empty or null address is
            // traced at Verbose level, an unknown one at Warning level.
            if (!String.IsNullOrEmpty(smtpAddress))
            {
                PriorityEnum communicationPriority;

                if (_smtpAddressCommunicationPriority.TryGetValue(smtpAddress, out communicationPriority))
                {
                    return communicationPriority;
                }

                if (!String.IsNullOrEmpty(smtpAddress))
                {
                    TraceManager.TraceSource.TraceEvent(TraceEventType.Warning, 0, "OutlookToolbarEnvironment.GetSmtpAddressCommunicationPriority() :: Returned \"Undefined\" for e-mail address: \"{0}\"", smtpAddress);
                }
            }
            else
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "OutlookToolbarEnvironment.GetSmtpAddressCommunicationPriority() :: Returned \"Undefined\" for empty e-mail address ; IsNull={0}", (smtpAddress == null) ? "True" : "False");
            }
            return PriorityEnum.Undefined;
        }

        internal void SetSmtpAddressCommunicationPriority(String smtpAddress, PriorityEnum value)
        {
            PriorityEnum communicationPriority;

            // Keeps the higher of the stored and new values, compared by the enum's underlying
            // value. Example: if an entry holds a value with underlying 1, setting 3 replaces it,
            // and setting 2 afterwards leaves 3. A null address makes the dictionary throw
            // ArgumentNullException.
            if (_smtpAddressCommunicationPriority.TryGetValue(smtpAddress, out communicationPriority))
            {
                if (value > communicationPriority)
                {
                    _smtpAddressCommunicationPriority[smtpAddress] = value;
                }
            }
            else
            {
                _smtpAddressCommunicationPriority.Add(smtpAddress, value);
            }
        }

        /// <summary>
        /// Gets the list of e-mail Smtp-Addresses of the specified Mailbox store.
        /// </summary>
        /// <param name="storeIdAndType">The pair of the store id and store type.</param>
        internal List<String> GetMailboxStoreSmtpAddressList(Pair<String, StoreTypeEnum> storeIdAndType)
        {
            MailboxStore mailboxStore;

            // An unknown store gives null instead of an empty list, so callers must tell these two
            // cases apart.
            if (!_initializedMailboxStoreList.TryGetValue(storeIdAndType, out mailboxStore))
            {
                return null;
            }
            return mailboxStore.SmtpAddressList;
        }

        /// <summary>
        /// Gets the list of e-mail addresses of all initialized mailbox stores.
        /// </summary>
        internal List<String> GetFullSmtpAddressList()
        {
            // Merges the address lists of every registered store, keeping the first occurrence of
            // each string by ordinal, case-sensitive equality; the Contains check makes this
            // quadratic in the total count.
            List<String> fullMailboxSmtpAddressList = new List<String>(0);

            foreach (KeyValuePair<Pair<String, StoreTypeEnum>, MailboxStore> initializedMailboxStore in _initializedMailboxStoreList)
            {
                List<String> mailboxSmtpAddressList = initializedMailboxStore.Value.SmtpAddressList;

                foreach (String mailboxSmtpAddress in mailboxSmtpAddressList)
                {
                    if (!fullMailboxSmtpAddressList.Contains(mailboxSmtpAddress))
                    {
                        fullMailboxSmtpAddressList.Add(mailboxSmtpAddress);
                    }
                }
            }
            return fullMailboxSmtpAddressList;
        }

        internal void RemoveStoreIdAndType(Pair<String, StoreTypeEnum> storeIdAndType)
        {
            List<String> removedMailboxSmtpAddressList = new List<String>(0);
            MailboxStore removedMailboxStore;

            // An unknown key leaves the removed list empty, so the cleanup loop below does
            // nothing.
            if (_initializedMailboxStoreList.ContainsKey(storeIdAndType))
            {
                removedMailboxStore = _initializedMailboxStoreList[storeIdAndType];
                removedMailboxSmtpAddressList = removedMailboxStore.SmtpAddressList;

                _initializedMailboxStoreList.Remove(storeIdAndType);
            }

            // Rebuilt only after the store has been removed, so it holds just the addresses of the
            // remaining stores. Example: store A lists x and y, store B lists y; removing A gives
            // [y], so x loses its priority and mapping while y keeps both.
            List<String> fullMailboxSmtpAddressList = GetFullSmtpAddressList();

            foreach (String removedMailboxSmtpAddress in removedMailboxSmtpAddressList)
            {
                if (!fullMailboxSmtpAddressList.Contains(removedMailboxSmtpAddress))
                {
                    if (_smtpAddressCommunicationPriority.ContainsKey(removedMailboxSmtpAddress))
                    {
                        _smtpAddressCommunicationPriority.Remove(removedMailboxSmtpAddress);
                    }
                    if (_communicationSmtpAddressForActionSmtpAddress.ContainsKey(removedMailboxSmtpAddress))
                    {
                        _communicationSmtpAddressForActionSmtpAddress.Remove(removedMailboxSmtpAddress);
                    }
                }
            }
        }

        /// <summary>
        /// Adds or overwrites, so the last communication address set for an action address wins.
        /// </summary>
        internal void SetCommunicationSmtpAddressForActionSmtpAddress(String actionSmtpAddress, String communicationSmtpAddress)
        {
            if (_communicationSmtpAddressForActionSmtpAddress.ContainsKey(actionSmtpAddress))
            {
                _communicationSmtpAddressForActionSmtpAddress[actionSmtpAddress] = communicationSmtpAddress;
            }
            else
            {
                _communicationSmtpAddressForActionSmtpAddress.Add(actionSmtpAddress, communicationSmtpAddress);
            }
        }

        internal String GetCommunicationSmtpAddressForActionSmtpAddress(String actionSmtpAddress)
        {
            String communicationSmtpAddress;

            // Null means no mapping was set for this action address.
            if (_communicationSmtpAddressForActionSmtpAddress.TryGetValue(actionSmtpAddress, out communicationSmtpAddress))
            {
                return communicationSmtpAddress;
            }
            return null;
        }

        /// <summary>
        /// Groups action addresses under the communication address they map to. Example: a→c, b→c,
        /// d→e gives (c,[a,b]) and (e,[d]). Group order follows dictionary enumeration, which is
        /// not defined.
        /// </summary>
        internal List<Pair<String, List<String>>> GetCommunicationSmtpAddressList()
        {
            Dictionary<String, List<String>> communicationSmtpAddressList = new Dictionary<String, List<String>>(0);

            // First pass: one empty group per distinct non-empty communication address, so a
            // mapping whose value is empty joins no group below.
            foreach (String communicationSmtpAddress in _communicationSmtpAddressForActionSmtpAddress.Values)
            {
                if (!String.IsNullOrEmpty(communicationSmtpAddress) && !communicationSmtpAddressList.ContainsKey(communicationSmtpAddress))
                {
                    communicationSmtpAddressList.Add(communicationSmtpAddress, new List<string>(0));
                }
            }

            foreach (KeyValuePair<String, String> communicationSmtpAddressForActionSmtpAddress in _communicationSmtpAddressForActionSmtpAddress)
            {
                // Here the key is the action address and the value is the communication address it
                // maps to.
                String communicationSmtpAddress = communicationSmtpAddressForActionSmtpAddress.Key;
                String communicationSmtpAddressForAction = communicationSmtpAddressForActionSmtpAddress.Value;

                if (communicationSmtpAddressList.ContainsKey(communicationSmtpAddressForAction) && !communicationSmtpAddressList[communicationSmtpAddressForAction].Contains(communicationSmtpAddress))
                {
                    communicationSmtpAddressList[communicationSmtpAddressForAction].Add(communicationSmtpAddress);
                }
            }
            
            // Capacity is preset to the number of groups, since each group becomes exactly one
            // pair.
            List<Pair<String, List<String>>> communicationSmtpAddressListResult = new List<Pair<string, List<string>>>(communicationSmtpAddressList.Count);
            
            foreach (KeyValuePair<String, List<String>> communicationSmtpAddress in communicationSmtpAddressList)
            {
                String key = communicationSmtpAddress.Key;
                List<String> value = communicationSmtpAddress.Value;

                communicationSmtpAddressListResult.Add(new Pair<string, List<string>>(key, value));
            }
            return communicationSmtpAddressListResult;
        }

        /// <summary>
        /// Gets the mailbox store id and mailbox store type, in which the specified e-mail smtp-address is present.
        /// </summary>
        /// <param name="smtpAddress">The smtp-address to use to search the store identities where it is registered.</param>
        /// <returns>The Pair of the store id and store type.</returns>
        internal Pair<String, StoreTypeEnum> GetStoreIdAndTypeOfSmtpAddress(String smtpAddress)
        {
            // Linear scan over the stores: if an address is listed in several stores, the first
            // store met in dictionary enumeration order is returned.
            foreach (KeyValuePair<Pair<String, StoreTypeEnum>, MailboxStore> pair in _initializedMailboxStoreList)
            {
                Pair<String, StoreTypeEnum> storeIdAndType = pair.Key;
                MailboxStore mailboxStore = pair.Value;
                List<String> mailboxSmtpAddressList = mailboxStore.SmtpAddressList;

                if (mailboxSmtpAddressList.Contains(smtpAddress))
                {
                    return storeIdAndType;
                }
            }
            
            // A miss always returns null, but it is traced as an error only for a non-empty
            // address.
            if (!String.IsNullOrEmpty(smtpAddress))
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "OutlookToolbarEnvironment.GetStoreIdAndTypeOfSmtpAddress() :: Returned \"null\" for e-mail address: \"{0}\"", smtpAddress);
            }
            return null;
        }

        internal String GetPublicFolderEntryIdForSmtpAddress(Pair<String, StoreTypeEnum> storeIdAndType, String smtpAddress)
        {
            if (_initializedMailboxStoreList.ContainsKey(storeIdAndType))
            {
                MailboxStore mailboxStore = _initializedMailboxStoreList[storeIdAndType];
                List<String> mailboxSmtpAddresses = mailboxStore.SmtpAddressList;
                List<String> publicFolderEntryIds = mailboxStore.PublicFolderEntryIdList;

                // The address list and the public-folder entry id list are treated as parallel
                // arrays, so the lookup is done only when their counts match; otherwise the result
                // is null.
                if (mailboxSmtpAddresses.Count == publicFolderEntryIds.Count)
                {
                    if (mailboxSmtpAddresses.Contains(smtpAddress))
                    {
                        // Uses the first index of the address. Example: addresses [a, b] with ids
                        // [p, q] give q for b.
                        int indexOf = mailboxSmtpAddresses.IndexOf(smtpAddress);
                        return publicFolderEntryIds[indexOf];
                    }
                }
            }
            return null;
        }

        #endregion public method(s)

        #region protected override methods

        protected override void Dispose(bool disposing)
        {
            // Only the cache and the module reference are released; the three dictionaries keep
            // their contents.
            if (disposing)
            {
                _mailboxStoreListCache.Dispose();
                _addinModule = null;
            }
        }

        #endregion protected override methods
    }
}
