// Stand-in for Redemption's enums (the Redemption COM interop, renamed into this namespace; no Redemption here): the
// values the add-in uses. They carry the numbers of the mail store's StoreKind, DefaultFolder and AccountKind.
namespace PellaLor.Exchange.Platform.Exchange.Client.Redemption {
    public enum TxStoreKind {
        olStoreUnknown = 0,
        olPSTAnsi = 1,
        olPSTUnicode = 2,
        olPrimaryExchangeMailboxStore = 3,
        olDelegateExchangeMailboxStore = 4,
        olPublicFoldersStore = 5,
        olBCMStore = 6,
        rdoWebStore = 7,
        rdoHotmail = 8,
        rdoIMAP = 9
    }

    public enum rdoDefaultFolders {
        rdoDefaultFolderDeletedItems = 3,
        rdoDefaultFolderOutbox = 4,
        rdoDefaultFolderSentMail = 5,
        rdoDefaultFolderInbox = 6,
        rdoDefaultFolderCalendar = 9,
        rdoDefaultFolderContacts = 10,
        rdoDefaultFolderJournal = 11,
        rdoDefaultFolderNotes = 12,
        rdoDefaultFolderTasks = 13,
        rdoDefaultFolderDrafts = 16,
        rdoDefaultFolderPublicFoldersAllPublicFolders = 18,
        rdoDefaultFolderConflicts = 19,
        rdoDefaultFolderSyncIssues = 20,
        rdoDefaultFolderLocalFailures = 21,
        rdoDefaultFolderServerFailures = 22,
        rdoDefaultFolderJunk = 23,
        rdoDefaultFolderRssFeeds = 25,
        rdoDefaultFolderToDo = 28,
        rdoDefaultFolderManagedEmail = 29,
        rdoDefaultFolderSuggestedContacts = 30,
        rdoDefaultFolderPublicFoldersFavorites = 31,
        olFolderOutbox = 4,
        olFolderInbox = 6
    }

    public enum rdoAccountType {
        rdoAccountTypeExchange = 0,
        rdoAccountTypePOP3 = 1,
        rdoAccountTypeIMAP = 2,
        rdoAccountTypeHTTP = 3,
        rdoAccountTypeLDAP = 4,
        rdoAccountTypeMAPI = 5,
        rdoAccountTypePST = 6,
        rdoAccountTypeOther = 7
    }
}
