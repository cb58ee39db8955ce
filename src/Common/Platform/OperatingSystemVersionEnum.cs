/*
 * Byte-sized list of Windows releases, numbered 0 to 19. Unknown is 0, so an unset field or
 * default(OperatingSystemVersionEnum) reads as Unknown.
 */
namespace PellaLor.Common.Platform
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum OperatingSystemVersionEnum : byte
	{
		Unknown = 0,
		Windows95 = 1,
		Windows98 = 2,
		WindowsME = 3,
		WindowsNT_Workstation = 4,
		WindowsNT_Server = 5,
		Windows2000_Workstation = 6,
		Windows2000_Server = 7,
		WindowsXP = 8,
		Windows2003 = 9,
		WindowsVista = 10,
		Windows2008 = 11,
		Windows2008R2 = 12,
		Windows7 = 13,
		Windows8 = 14,
		Windows8_1 = 15,
		Windows2012 = 16,
		Windows2012R2 = 17,
		Windows10 = 18,
		Windows2016 = 19
	}
}
