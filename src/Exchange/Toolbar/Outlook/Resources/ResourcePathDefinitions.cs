/*
 * Gathers the relative paths of the Outlook toolbar's images, all written with backslashes under
 * Img\Toolbar\Outlook. Two helpers root such a relative path under
 * AddinConfiguration.ResourcePath: one in a shared Common folder, the other in a folder specific
 * to the current whitelabel partner.
 */
#region Using Directives

using System;
using System.IO;
using PellaLor.Common.Resources;

#endregion Using Directives

namespace PellaLor.Exchange.Toolbar.Outlook.Resources
{
	using System.Runtime.InteropServices;
	using PellaLor.Common;

	[ComVisible(false)]
	internal static class ResourcePathDefinitions
	{
		/// <summary>
		/// These are relative paths meant to go through one of the two helpers below; only
		/// GetSolutionSpecificResource converts their backslashes to the platform separator.
		/// </summary>
		internal const String EMPTY_PELLALOR_FOLDER_ICON_16x16		= @"Img\Toolbar\Outlook\icoEmptyPellaLorFolder.png";

		internal const String BLOCK_ICON_16x16							= @"Img\Toolbar\Outlook\icoBlock16x16.jpg";
		internal const String UNBLOCK_ICON_16x16						= @"Img\Toolbar\Outlook\icoUnblock16x16.jpg";

		internal const String DEFAULT_LOGO								= @"Img\Toolbar\Outlook\DefaultToolbarLogo.bmp";
		internal const String CONFIGURATION_ICON_16x16					= @"Img\Toolbar\Outlook\icoConfiguration.png";
		internal const String CONFIGURATION_BUTTON_FILTERS              = @"Img\Toolbar\Outlook\ConfigurationButtonFilters.png";
		internal const String CONFIGURATION_HEADER_LEFT				    = @"Img\Toolbar\Outlook\ConfigurationHeader.bmp";
		internal const String CONFIGURATION_HEADER_RIGHT				= @"Img\Toolbar\Outlook\ConfigurationHeaderCurves.bmp";
		internal const String CONFIGURATION_BUTTON_OVERVIEW			    = @"Img\Toolbar\Outlook\ConfigurationButtonOverview.png";
		internal const String CONFIGURATION_BUTTON_SETTINGS			    = @"Img\Toolbar\Outlook\ConfigurationButtonSettings.png";

		internal const String CONFIGURATION_OVERVIEW_STATISTICS_ICON	= @"Img\Toolbar\Outlook\ConfigurationOverviewStatisticsIcon.gif";
		internal const String CONFIGURATION_SETTINGS_UPDATE_ICON		= @"Img\Toolbar\Outlook\ConfigurationSettingsUpdateIcon.png";
		internal const String CONFIGURATION_SETTINGS_SYNCHRONIZATION_ICON = @"Img\Toolbar\Outlook\ConfigurationSettingsSynchronizeIcon.png";
		internal const String CONFIGURATION_SETTINGS_LANGUAGE_ICON		= @"Img\Toolbar\Outlook\ConfigurationSettingsLanguageIcon.png";
		internal const String CONFIGURATION_SETTINGS_PUBLICFOLDERS_ICON = @"Img\Toolbar\Outlook\ConfigurationSettingsPublicFoldersIcon.png";

		/// <summary>
		/// The statistics icons sit in their own Statistics\Icons subfolder rather than directly in
		/// the toolbar image folder.
		/// </summary>
		internal const String STATISTICS_BLOCKED_24x24					= @"Img\Toolbar\Outlook\Statistics\Icons\blocked.gif";
		internal const String STATISTICS_IGNORED_24x24					= @"Img\Toolbar\Outlook\Statistics\Icons\ignored.gif";
		internal const String STATISTICS_MONEYSAVED_24x24				= @"Img\Toolbar\Outlook\Statistics\Icons\moneysaved.gif";
		internal const String STATISTICS_PROCESSED_24x24				= @"Img\Toolbar\Outlook\Statistics\Icons\processed.gif";
		internal const String STATISTICS_SPAMRATIO_24x24				= @"Img\Toolbar\Outlook\Statistics\Icons\spamratio.gif";
		internal const String STATISTICS_TIMESAVED_24x24				= @"Img\Toolbar\Outlook\Statistics\Icons\timesaved.gif";

		/// <summary>
		/// The context-menu whitelist and blacklist icons are stored as .dib files, unlike the
		/// .png, .jpg, .gif and .bmp images above.
		/// </summary>
		internal const String CONTEXTMENU_WHITELIST_EMAILADDRESS_16x16  = @"Img\Toolbar\Outlook\icoWhitelistEmail16x16.dib";
		internal const String CONTEXTMENU_WHITELIST_DOMAIN_16x16        = @"Img\Toolbar\Outlook\icoWhitelistDomain16x16.dib";
		internal const String CONTEXTMENU_BLACKLIST_EMAILADDRESS_16x16  = @"Img\Toolbar\Outlook\icoBlacklistEmail16x16.dib";
		internal const String CONTEXTMENU_BLACKLIST_DOMAIN_16x16        = @"Img\Toolbar\Outlook\icoBlacklistDomain16x16.dib";
		internal const String CONTEXTMENU_OPEN_ADMINISTRATION_MODULE_16x16 = @"Img\Toolbar\Outlook\icoAdministrationModule16x16.png";

        internal static String GetSolutionSpecificResource(String resourcePath)
        {
            // Builds SolutionSpecific\SFEXSRV\<PartnerID>\<resourcePath>, replaces each backslash
            // in it and then combines it with the resource root. Example: with PartnerID 7 and a
            // '/' separator, BLOCK_ICON_16x16 becomes
            // <root>/SolutionSpecific/SFEXSRV/7/Img/Toolbar/Outlook/icoBlock16x16.jpg.
            return Path.Combine(AddinConfiguration.ResourcePath, (@"SolutionSpecific\SFEXSRV\" + WhitelabelConfiguration.PartnerID.ToString() + @"\" + resourcePath).Replace('\\', Path.DirectorySeparatorChar));
        }

        internal static String GetCommonResource(String resoucePath)
        {
            // Prefixes Common\ and combines the result with the resource root without replacing
            // separators, so backslashes reach Path.Combine unchanged.
            return Path.Combine(AddinConfiguration.ResourcePath, @"Common\" + resoucePath);
        }
	}
}
