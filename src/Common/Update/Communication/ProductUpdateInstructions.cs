/*
 * Lists update-request channels as a flag set and defines the update response formats. For
 * example, Release | Beta gives 5, and Unknown (0) means no channel.
 */
using System;

namespace PellaLor.Common.Update.Communication
{
	[System.Runtime.InteropServices.ComVisible(false)]
	[Flags]
	public enum ProductUpdateRequestTypeEnum
	{
		Unknown = 0x00000000,
		Release = 0x00000001,
		ReleaseCandidate = 0x00000002,
		Beta = 0x00000004
	}
	
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum ProductUpdateResponseFormatEnum
	{
		PlainText = 1,
		Xml = 2
	}
}
