/*
 * Mailbox enums: account kinds, the default-folder kinds passed to IStore.GetDefaultFolder, and
 * the Exchange cache mode passed to IMailboxProvider.SetExchangeCacheMode.
 */
namespace PellaLor.Enterprise.Toolbar.Outlook.Mailbox
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum AccountTypeEnum
	{
		Exchange = 0,
		Http = 1,
		Imap = 2,
		Ldap = 3,
		Mapi = 4,
		Other = 5,
		Pop3 = 6,
		PST = 7
	}

	[System.Runtime.InteropServices.ComVisible(false)]
	public enum DefaultFolderTypeEnum
	{
		Calendar = 0,
		Conflict = 1,
		Contact = 2,
		DeletedItems = 3,
		Drafts = 4,
		Inbox = 5,
		Journal = 6,
		Junk = 7,
		LocalFailures = 8,
		ManagedEmail = 9,
		Notes = 10,
		Outbox = 11,
		RssSubscriptions = 12,
		SentMail = 13,
		ServerFailure = 14,
		SuggestedContacts = 15,
		SyncIssues = 16,
		Tasks = 17,
		ToDo = 18,
		PublicFoldersAllPublicFolders = 19,
		PublicFoldersFavorites = 20
	}

	[System.Runtime.InteropServices.ComVisible(false)]
	public enum ExchangeCacheModeEnum
	{
		Disabled = 0,
		Enabled = 1
	}
}
