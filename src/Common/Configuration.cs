using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common
{
	/// <summary>
	/// Process-wide switches of the library.
	/// </summary>
	[ComVisible(false)]
	public static class Configuration
	{
		private static volatile bool _shutdownFlag;

		/// <summary>
		/// Set when the host shuts down; background loops end when they see it.
		/// </summary>
		public static bool ShutdownFlag
		{
			get { return _shutdownFlag; }
			set { _shutdownFlag = value; }
		}

		/// <summary>
		/// SIO_LOOPBACK_FAST_PATH exists from Windows 8 (NT 6.2) on.
		/// </summary>
		public static bool Supports_SIO_LOOPBACK_FAST_PATH
		{
			get
			{
				return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 2);
			}
		}
	}
}
