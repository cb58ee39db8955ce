/*
 * IMAP account: adds an SMTP address and the store it uses.
 */
namespace PellaLor.Enterprise.Toolbar.Outlook.Mailbox
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IIMAPAccount : IAccount
	{
		string SmtpAddress { get; }

		IStore Store { get; }
	}
}
