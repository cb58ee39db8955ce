/*
 * Prepares the shared TextResource store for the Outlook add-in. RunBootstrapper initializes it
 * from the installation path with six language IDs and the common text folder, then adds a
 * partner-specific text folder as a file resource.
 */
#region

using PellaLor.Common;
using PellaLor.Common.Resources.Text;

#endregion

namespace PellaLor.Exchange.Toolbar.Outlook.Resources.Text
{
    [System.Runtime.InteropServices.ComVisible(false)]
    internal sealed class OutlookTextResourceBootstrapper : IBootstrapper
    {
        #region Constructor

        internal OutlookTextResourceBootstrapper()
        {
        }

        #endregion

        #region Public methods

        public void RunBootstrapper()
        {
            // AddResourcePath is called on the object returned by Initialize, so the partner
            // folder built from WhitelabelConfiguration.PartnerID is added after the common one.
            TextResource.Initialize(AddinConfiguration.InstallationPath, new int[] { 2057, 1031, 1043, 1036, 3082, 1030 },
                                               @"Resources\Common\Text").AddResourcePath(@"Resources\SolutionSpecific\SFEXSRV\" + WhitelabelConfiguration.PartnerID + @"\Text\", TextResource.TextResourceItem.TextResourceTypeEnum.FileResource);
        }

        #endregion
    }
}
