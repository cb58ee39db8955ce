/*
 * Names the checksum schemes. Numbering starts at 1, so 0 matches no member.
 */
namespace PellaLor.Common.Security
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum ChecksumTypeEnum
	{
		MD5SHA384 = 1,
		MD5 = 2,
		MD5SHA384LowerCase = 3,
		MD5MD5LowerCase = 4
	}
}
