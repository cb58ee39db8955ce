/*
 * Creates the mailbox provider for an add-in module; each call returns a new Redemption-backed
 * provider rather than a shared one.
 */
using PellaLor.Enterprise.Toolbar.Outlook;

namespace PellaLor.Exchange.Toolbar.Outlook.Mailbox
{
    /// <summary>
    ///  Provides methods to construct IMailboxProvider.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    internal static class MailboxProviderFactory
    {
        internal static IMailboxProvider GetProvider(IAddinModule addinModule)
        {
            // The add-in module is handed to the provider unchanged.
            return new Redemption.RedemptionProvider(addinModule);
        }
    }
}
