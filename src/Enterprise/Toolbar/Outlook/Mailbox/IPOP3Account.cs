/*
 * POP3 account: adds an SMTP address and DeliverToStore, the store that mail is delivered into.
 */
namespace PellaLor.Enterprise.Toolbar.Outlook.Mailbox
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IPOP3Account : IAccount
	{
		string SmtpAddress { get; }

		IStore DeliverToStore { get; }
	}
}
