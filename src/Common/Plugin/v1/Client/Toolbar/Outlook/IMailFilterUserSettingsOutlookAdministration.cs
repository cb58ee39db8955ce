/*
 * Administration contract for an Outlook filter module. It exposes the module's name and
 * description, the toolbar settings it edits through FilterSettings, and DataChanged to report
 * whether those settings changed.
 */
using System;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IMailFilterUserSettingsOutlookAdministration : IDisposable
	{
		string ModuleFullName { get; }
		
		string ModuleDescription { get; }
		
		IMailFilterUserSettingsOutlookToolbar FilterSettings { get; set; }
		
		bool DataChanged { get; }
	}
}
