/*
 * Lists the time-zone kinds a parsed date value can carry.
 */
namespace PellaLor.Common.IO.Serialization.JSON.Utilities
{
	[System.Runtime.InteropServices.ComVisible(false)]
	internal enum ParserTimeZone
	{
		Unspecified,
		Utc,
		LocalWestOfUtc,
		LocalEastOfUtc
	}
}
