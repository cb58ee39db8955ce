#region

using System.Runtime.InteropServices;

#endregion

namespace PellaLor.Exchange.Toolbar.Outlook.Resources.Text
{
    /// <summary>
    /// IDs of the wait-for-initialisation dialog and its "Why am I seeing this?" box.
    /// </summary>
    [ComVisible(false)]
    internal static class TextIds
    {
        internal const int SW_000404 = AddinModuleTextResources.PleaseWaitTheToolbarIsWaitingForTheServerToRespond;
        internal const int SW_000405 = AddinModuleTextResources.WhyAmISeeingThis;
        internal const int SW_000406 = AddinModuleTextResources.WhyAmISeeingThisExplanation;
    }
}
