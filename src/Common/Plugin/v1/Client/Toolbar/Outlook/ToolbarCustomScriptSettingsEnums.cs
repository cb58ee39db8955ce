/*
 * Enums shared by the Outlook toolbar and the server: which client is involved, which way a
 * command travels, what kind of command it is, and the settings-message format.
 */
using System;

namespace PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum ToolbarClientTypeEnum : byte
	{
		Server = 1,
		Outlook = 2,
		OWA = 3
	}
	
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum ToolbarCommandDirectionEnum : byte
	{
		/// <summary>
		/// Passed to ProcessToolbarCommand to say which way the command travels.
		/// </summary>
		ServerToToolbar = 1,
		ToolbarToServer = 2
	}
	
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum ToolbarCommandTypeEnum : byte
	{
		FilterSettings = 1,
		BlockEmail = 2,
		UnblockEmail = 3,
		CheckEnabled = 4,
		DisableToolbar = 5,
		WhitelistEmailAddress = 6,
		WhitelistDomain = 7,
		BlacklistEmailAddress = 8,
		BlacklistDomain = 9,
		EmptyPellaLorFolder = 10,
		AnalyzeEmails = 11
	}
	
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum ToolbarSettingsVersionTypeEnum
	{
		Undefined = 0,
		/// <summary>
		/// The obsolete members keep their numbers 1 and 3, so those values still convert to a
		/// named member. Using these members in code raises only a compiler warning.
		/// </summary>
		[Obsolete("This type is obsolete; Use ToolbarSettingsVersionTypeEnum.AttachmentOnly instead")]
		BodyOnly = 1,
		AttachmentOnly = 2,
		[Obsolete("This type is obsolete; Use ToolbarSettingsVersionTypeEnum.AttachmentOnly instead")]
		BodyAndAttachment = 3,
		WebProxy = 4
	}
}
