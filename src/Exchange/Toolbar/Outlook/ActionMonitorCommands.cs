/*
 * Internal codes for the Outlook toolbar: results of block and unblock actions, debug flags, and
 * error numbers.
 */
using System;
using Microsoft.Win32;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Platform;
using PellaLor.Common.Security;
using PellaLor.Enterprise.Toolbar.Outlook.Mailbox;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;

namespace PellaLor.Exchange.Toolbar.Outlook
{
	[System.Runtime.InteropServices.ComVisible(false)]
	internal enum ApplyActionReturnValueEnum
	{
		Success = 0,
		Error = 1,
		NotValidActionType = 2,
		FailedToSendActionMail = 3,
		NoValidEmailsToProcess = 4,
		MailAlreadyInInbox = 5
	}
	
	/// <summary>
	/// Flag set; enabling both debug options gives 3.
	/// </summary>
	[Flags]
	[System.Runtime.InteropServices.ComVisible(false)]
	internal enum DebugSettingsEnum
	{
		None = 0x00000000,
		DoNotDeleteProcessedEmails = 0x00000001,
		DumpOutlookActionMailIDs = 0x00000002
	}
	
	[System.Runtime.InteropServices.ComVisible(false)]
	internal static class ErrorCodes
	{
		internal const int GENERIC_INFORMATION = 0;
		
		internal const int GENERIC_EXCEPTION_THROWN = 1;
		
		internal const int GENERIC_EXCEPTION_THROWN_STACKTRACE = 2;
		
		internal const int ADDINMODULE_FAILED_TO_ACQUIRE_BUTTON = 4096;
		
		internal const int ADDINMODULE_FAILED_TO_ACQUIRE_COMMANDBAR = 4097;
		
		internal const int ADDINMODULE_FAILED_TO_ACQUIRE_EXPLORER = 4098;
		
		internal const int UPDATEMANAGER_FAILED_TO_CREATE_UPDATE_DIRECTORY = 8192;
		
		internal const int UPDATEMANAGER_CHECKSUM_VALIDATION_FAILED = 8193;
		
		internal const int UPDATEMANAGER_FAILED_TO_DOWNLOAD_FILE = 8194;
		
		internal const int UPDATEMANAGER_FAILED_TO_ACQUIRE_RESPONSE_STREAM = 8195;
	}
}
