/*
 * Toolbar synchronization options: which side owns the settings, how often to synchronize, and how
 * updates are applied. Each enum starts at 1, so the default value 0 matches no member.
 */
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum ToolbarClientPrimaryOwnerOfSettingsEnum
	{
		Toolbar = 1,
		Server = 2
	}
	
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum ToolbarClientSynchronizationTypeEnum
	{
		NeverSynchronize = 1,
		Every_10_Minutes = 2,
		Every_20_Minutes = 3,
		Every_30_Minutes = 4,
		Every_Hour = 5,
		Every_2_Hours = 6
	}
	
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum ToolbarClientUpdateTypeEnum
	{
		AskFirst = 1,
		UpdateAutomatically = 2,
		NeverUpdate = 3
	}
}
