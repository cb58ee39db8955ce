/*
 * Contract an Outlook add-in exposes: the active profile name, the host Outlook version, and a
 * call that triggers a send/receive.
 */
namespace PellaLor.Enterprise.Toolbar.Outlook
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IAddinModule
	{
		void OnSimultateClickOnSendReceive();

		string OutlookProfileName { get; }

		HostVersionEnum HostVersionType { get; }
	}

	[System.Runtime.InteropServices.ComVisible(false)]
	public enum HostVersionEnum
	{
		NotRunningInsideOutlook = -1,
		Unknown = 0,
		Outlook2000 = 1,
		Outlook2002 = 2,
		Outlook2003 = 3,
		Outlook2007 = 4,
		Outlook2010 = 5,
		Outlook2013 = 6,
		Outlook2016 = 7
	}
}
