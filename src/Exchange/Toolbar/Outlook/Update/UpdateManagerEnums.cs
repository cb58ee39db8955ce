/*
 * Progress callback: the current step, the maximum and a status message.
 */
namespace PellaLor.Exchange.Toolbar.Outlook.Update
{
	[System.Runtime.InteropServices.ComVisible(false)]
	internal delegate void UpdateProgressCallback(int progress, int max, string message);
}
