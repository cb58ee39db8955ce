namespace PellaLor.Exchange.Toolbar.Outlook
{
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	internal static class OutlookHelper
	{
		internal static class Constants
		{
			/// <summary>
			/// The language the toolbar shows its texts in.
			/// </summary>
			internal static int ToolbarLanguage
			{
				get { return AddinConfiguration.LanguageID; }
			}
		}
	}
}
