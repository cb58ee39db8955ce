using System.Runtime.InteropServices;

namespace PellaLor.Common
{
	/// <summary>
	/// The white-label constants of this build: names, partner and colours.
	/// </summary>
	[ComVisible(false)]
	public static class WhitelabelConfiguration
	{
		public const int PartnerID = 1;
		public const string PartnerShortName = "PellaLor";
		public const string ProductShortName = "PellaLor";
		public const string ProductName = "PellaLor Exchange Module";
		public const string EventSource = "PellaLor Exchange Module";
		public const string RegistryRootPath = @"SOFTWARE\PellaLor Enterprise\";
		public const string NotificationEmailBackgroundColor = "ffffff";
		public const string ProductNameHeaderTextColor = "1f4e79";
	}
}
