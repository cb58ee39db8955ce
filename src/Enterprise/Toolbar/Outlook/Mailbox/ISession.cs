/*
 * Root of a mailbox session. It lists the session's stores and accounts, exposes the Redemption
 * address book, and resolves a store from its entry ID.
 */
using System;
using PellaLor.Exchange.Platform.Exchange.Client.Redemption;

namespace PellaLor.Enterprise.Toolbar.Outlook.Mailbox
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface ISession : IDisposable, IBaseObject
	{
		IStore[] Stores { get; }

		IAccount[] Accounts { get; }

		RDOAddressBook AddressBook { get; }

		IStore GetStoreFromID(string storeEntryId);
	}
}
