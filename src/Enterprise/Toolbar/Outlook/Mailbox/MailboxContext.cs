/*
 * Describes stores and caches them in a keyed dictionary that empties itself after being assigned.
 * MailboxStore is a record whose values are set only by its constructor. MailboxStoreListCache
 * builds on TimeoutCollection. Assigning Dictionary copies the entries, stamps the current time
 * and calls Start. Readers get a serialized deep copy under a reader lock on SyncObject. The
 * overridden timeout callback clears the entries once the stamp has passed, and after that
 * ShouldRestart turns false.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Threading;

namespace PellaLor.Enterprise.Toolbar.Outlook.Mailbox
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public sealed class MailboxStore
    {
        public MailboxStore(string storeID, string name, StoreTypeEnum type, TriState isDefault, List<string> smtpAddressList, List<string> publicFolderEntryIdList, bool isExchange, string serverName)
        {
            StoreID = storeID;
            Name = name;
            Type = type;
            IsDefault = isDefault;
            // The lists are kept as passed in, so a caller that later changes them changes this
            // store too.
            SmtpAddressList = smtpAddressList;
            PublicFolderEntryIdList = publicFolderEntryIdList;
            IsExchange = isExchange;
            ServerName = serverName;
        }

        public bool IsExchange { get; private set; }

        public string ServerName { get; private set; }

        public string StoreID { get; private set; }

        public string Name { get; private set; }

        public StoreTypeEnum Type { get; private set; }

        public TriState IsDefault { get; private set; }

        public List<string> SmtpAddressList { get; private set; }

        public List<string> PublicFolderEntryIdList { get; private set; }
    }

    [System.Reflection.DefaultMemberAttribute("Item")]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public sealed class MailboxStoreListCache : TimeoutCollection
    {
        /// <summary>
        /// MaxValue means that no assignment is waiting to expire. The setter replaces it with the
        /// time of the assignment.
        /// </summary>
        private DateTime _invalidateCache = DateTime.MaxValue;
        private Dictionary<Pair<string, StoreTypeEnum>, MailboxStore> _list = new Dictionary<Pair<string, StoreTypeEnum>, MailboxStore>();

        public MailboxStoreListCache(int timeoutSeconds) : base(timeoutSeconds)
        {
        }
        public Dictionary<Pair<string, StoreTypeEnum>, MailboxStore> Dictionary
        {
            get
            {
                using (var readerLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
                {
                    // Because readers get a deep copy, they can change the result without touching
                    // the cached entries.
                    var copy = DeepClone(_list);

                    // A null clone fails the type test, so readers get an empty dictionary instead
                    // of null.
                    if (copy is Dictionary<Pair<string, StoreTypeEnum>, MailboxStore>)
                        return copy as Dictionary<Pair<string, StoreTypeEnum>, MailboxStore>;
                    else
                        return new Dictionary<Pair<string, StoreTypeEnum>, MailboxStore>(0);
                }
            }
            set
            {
                // Copies the entries into a new dictionary so later changes to the caller's
                // instance don't reach the cache. A null value throws here.
                _list = new Dictionary<Pair<string, StoreTypeEnum>, MailboxStore>(value);
                _invalidateCache = DateTime.UtcNow;
                Start();
            }
        }

        public static object DeepClone(object obj)
        {
            object clone = null;
            if (obj == null)
                return clone;
            using (var memoryStream = new System.IO.MemoryStream())
            {
                var serializer = new System.Runtime.Serialization.DataContractSerializer(obj.GetType());

                serializer.WriteObject(memoryStream, obj);
                // The stream must be rewound because ReadObject reads from the current position,
                // which is at the end after writing.
                memoryStream.Position = 0;

                clone = serializer.ReadObject(memoryStream);
            }
            return clone;
        }
        protected override void CheckCacheTimeoutCallback()
        {
            // The setter stamps the current time, so any callback after that moment clears the
            // list and resets the stamp to MaxValue.
            if (_invalidateCache < DateTime.UtcNow)
            {
                _list.Clear();
                _invalidateCache = DateTime.MaxValue;
            }
        }
        protected override bool ShouldRestart => _invalidateCache != DateTime.MaxValue;
    }
}
