#region

using System.Runtime.InteropServices;

#endregion

namespace PellaLor.Exchange.Toolbar.Outlook.Resources.Text
{
    /// <summary>
    /// IDs of the first-time Send/Receive notice.
    /// </summary>
    [ComVisible(false)]
    internal static class AddinModuleTextResourceConstants
    {
        internal const int flSendReceiveFirstTimeTitleText = AddinModuleTextResources.Information;
        internal const int flSendReceiveFirstTimeBodyText = AddinModuleTextResources.SendReceiveNotificationMessage;
    }
}
