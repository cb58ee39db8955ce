using System.Runtime.InteropServices;

namespace PellaLor.Common.Windows
{
	/// <summary>
	/// The message box that LanguageFilterOutlookAdministration names through its alias
	/// MessageBox. No file calls it, so it holds no members.
	/// </summary>
	[ComVisible(false)]
	public static class MessageBoxTranslated
	{
	}
}
