#region

using System.Runtime.InteropServices;

#endregion

namespace PellaLor.Exchange.Toolbar.Outlook.Resources.Text
{
    /// <summary>
    /// IDs of the not-initialised warning.
    /// </summary>
    [ComVisible(false)]
    internal static class AddinModuleTextId
    {
        internal const int NotInitialisedDialogText = AddinModuleTextResources.WhyAmISeeingThisExplanationExtended;
    }
}
