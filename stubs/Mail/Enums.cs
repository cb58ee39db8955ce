// Stand-in for the MAPI message store that Outlook and Redemption both read: the kinds of stores, default folders and
// accounts of the in-memory mail store. The Redemption enums TxStoreKind, rdoDefaultFolders and rdoAccountType carry
// the same numbers, so the views convert by cast.
namespace Stubs.Mail {
    public enum StoreKind {
        Unknown = 0,
        PstAnsi = 1,
        PstUnicode = 2,
        PrimaryExchangeMailbox = 3,
        DelegateExchangeMailbox = 4,
        PublicFolders = 5,
        BCM = 6,
        Web = 7,
        Hotmail = 8,
        IMAP = 9
    }

    /// <summary>Default folders, numbered as Outlook numbers them.</summary>
    public enum DefaultFolder {
        DeletedItems = 3,
        Outbox = 4,
        SentMail = 5,
        Inbox = 6,
        Calendar = 9,
        Contacts = 10,
        Journal = 11,
        Notes = 12,
        Tasks = 13,
        Drafts = 16,
        PublicFoldersAllPublicFolders = 18,
        Conflicts = 19,
        SyncIssues = 20,
        LocalFailures = 21,
        ServerFailures = 22,
        Junk = 23,
        RssFeeds = 25,
        ToDo = 28,
        ManagedEmail = 29,
        SuggestedContacts = 30,
        PublicFoldersFavorites = 31
    }

    public enum AccountKind {
        Exchange = 0,
        POP3 = 1,
        IMAP = 2,
        HTTP = 3,
        LDAP = 4,
        MAPI = 5,
        PST = 6,
        Other = 7
    }
}
