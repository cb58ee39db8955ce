/*
 * Mailbox access contract used by the Outlook toolbar. It opens sessions, lists and caches mailbox
 * stores, inspects public folders, sends configuration mail, and applies block or unblock actions
 * to messages. Stores are identified throughout by a Pair of store ID and StoreTypeEnum. Most
 * calls take a session obtained from GetSession, and CreateMailboxEventHandler builds the listener
 * for toolbar command messages on one store.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Enterprise.Toolbar.Outlook.Mailbox;
using PellaLor.Enterprise.Toolbar.Outlook.Mailbox.Redemption;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;
using PellaLor.Exchange.Toolbar.Outlook.Mailbox;

namespace PellaLor.Exchange.Toolbar.Outlook.Mailbox
{
	[System.Runtime.InteropServices.ComVisible(false)]
	internal interface IMailboxProvider : IDisposable
	{
		ISession GetSession();
		
		bool IsExchangeStoreWithCacheMode(ISession session, string storeId);
		
		/// <summary>
		/// cacheMode is an ExchangeCacheModeEnum, either Disabled (0) or Enabled (1).
		/// </summary>
		void SetExchangeCacheMode(ISession session, Pair<string, StoreTypeEnum> storeId, ExchangeCacheModeEnum cacheMode);
		
		List<Pair<string, StoreTypeEnum>> GetMailboxStoreIdAndTypeList();
		
		/// <summary>
		/// Two overloads: the longer one adds a flag that turns on heuristic search and takes an
		/// explicit session.
		/// </summary>
		MailboxStore GetCachedMailboxStore(Pair<string, StoreTypeEnum> storeId);
		
		MailboxStore GetCachedMailboxStore(Pair<string, StoreTypeEnum> storeId, bool useHeuristicsInSearch, ISession session);
		
		List<Pair<string, StoreTypeEnum>> GetCurrentMailboxStoreIdAndTypeList();
		
		Pair<string, StoreTypeEnum> GetDefaultMailboxStoreIdAndType();
		
		bool RegisterMailboxStores();
		
		/// <summary>
		/// global:: is required because, inside this namespace, Outlook resolves to
		/// PellaLor.Exchange.Toolbar.Outlook instead of the interop namespace.
		/// </summary>
		Common.Datatypes.TriState IsSelfOrAncestorPublicFolderMailEnabled(global::Outlook.MAPIFolder folder);
		
		Common.Datatypes.TriState IsPublicFolderMailEnabled(global::Outlook.MAPIFolder folder);
		
		string GetSmtpAddressOfSelfOrAncestorMailEnabledPublicFolder(global::Outlook.MAPIFolder folder);
		
		string GetPublicFolderSmtpAddress(global::Outlook.MAPIFolder folder);
		
		/// <summary>
		/// Takes the same body and attachment-bytes pair that arrives through
		/// ToolbarCommandMessageReceived, plus a store Pair and an SMTP address. The out flag
		/// reports whether a simulated send/receive click was used.
		/// </summary>
		bool SendConfigurationMail_v2(ISession session, Pair<string, StoreTypeEnum> storeIdAndType, string smtpAddress, string subject, string body, byte[] attachmentData, bool forceSendImmediately, out bool usedSimulatedSendReceiveClick);
		
		IMailboxEventHandler CreateMailboxEventHandler(ISession session, IStore store);
		
		/// <summary>
		/// The block action takes a source public-folder entry ID and the unblock action a
		/// destination one. Both return details through mailInfoList and the overall result as an
		/// ApplyActionReturnValueEnum.
		/// </summary>
		ApplyActionReturnValueEnum ApplyBlockAction(ISession session, string storeId, StoreTypeEnum storeType, string sourcePublicFolderEntryId, List<string> entryIDList, out List<UserOutlookToolbarMailActionInformation> mailInfoList);
		
		ApplyActionReturnValueEnum ApplyUnblockAction(ISession session, string storeId, StoreTypeEnum storeType, string destinationPublicFolderEntryId, List<string> entryIDList, out List<UserOutlookToolbarMailActionInformation> mailInfoList);
		
		string ProviderVersionDetails { get; }
	}
}
