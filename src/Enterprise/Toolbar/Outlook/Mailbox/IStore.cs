/*
 * Mailbox store contract covering identity, server and ownership details, access checks, and
 * lookups of default folders or folders by entry ID. The file also defines the store-type and
 * priority enums.
 */
using System;
using PellaLor.Common.Datatypes;
using PellaLor.Exchange.Platform.Exchange.Client.Redemption;

namespace PellaLor.Enterprise.Toolbar.Outlook.Mailbox
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IStore : IDisposable, IBaseObject
	{
		string StoreID { get; }

		/// <summary>
		/// Unlike the other TriState properties on this interface, IsCached can be set.
		/// </summary>
		TriState IsCached { get; set; }

		TriState IsDefault { get; }

		string Name { get; }

		bool UserHasStoreAccess { get; }

		bool IsExchange { get; }

		string ServerName { get; }

		StoreTypeEnum StoreType { get; }

		IFolder GetDefaultFolder(DefaultFolderTypeEnum folderType);

		IFolder GetFolderFromId(string entryId);

		string OwnerSMTPAddress { get; }

		bool UserHasDelegatedAccess { get; }

		IFolder IPMRootFolder { get; }
	}

	[System.Runtime.InteropServices.ComVisible(false)]
	public enum PriorityEnum : sbyte
	{
		Undefined = -1,
		Lowest = 0,
		BelowNormal = 1,
		Normal = 2,
		AboveNormal = 3,
		Highest = 4
	}

	[System.Runtime.InteropServices.ComVisible(false)]
	public enum StoreTypeEnum
	{
		BCM = 0,
		DelegateExchangeMailbox = 1,
		PrimaryExchangeMailbox = 2,
		PstAnsi = 3,
		PstUnicode = 4,
		PublicFolders = 5,
		Unknown = 6,
		EAS = 7,
		Hotmail = 8,
		IMAP = 9
	}
}
