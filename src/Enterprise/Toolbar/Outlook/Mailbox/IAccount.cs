/*
 * Base contract for a mail account: its name and its AccountTypeEnum kind.
 */
using PellaLor.Exchange.Platform.Exchange.Client.Redemption;

namespace PellaLor.Enterprise.Toolbar.Outlook.Mailbox
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IAccount
	{
		string Name { get; }

		AccountTypeEnum AccountType { get; }
	}
}
