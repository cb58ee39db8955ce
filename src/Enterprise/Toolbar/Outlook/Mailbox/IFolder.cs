/*
 * Folder node in a mailbox tree, identified by EntryID. Parent links upward and Folders links
 * downward. The mail-enabled and system-folder checks return TriState rather than bool.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Datatypes;
using PellaLor.Exchange.Platform.Exchange.Client.Redemption;

namespace PellaLor.Enterprise.Toolbar.Outlook.Mailbox
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IFolder : IDisposable, IBaseObject
	{
		string Name { get; }

		IFolder Parent { get; }

		string EntryID { get; }

		List<IFolder> Folders { get; }

		TriState IsPublicFolderMailEnabled { get; }

		TriState IsSystemFolder { get; }

		string PublicFolderAddressBookEntryId { get; }
	}
}
