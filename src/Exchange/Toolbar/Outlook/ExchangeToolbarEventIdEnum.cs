namespace PellaLor.Exchange.Toolbar.Outlook
{
	/// <summary>
	/// Event ids of the add-in's trace events.
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	internal enum ExchangeToolbarEventIdEnum
	{
		AddinError = 1
	}
}
