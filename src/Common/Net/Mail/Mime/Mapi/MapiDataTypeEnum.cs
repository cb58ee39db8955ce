/*
 * Names the MAPI property type codes. Each multi-valued code is its single-valued code plus
 * 0x1000: PtypInteger16 2 becomes PtypMultipleInteger16 4098, and PtypBinary 258 becomes
 * PtypMultipleBinary 4354. Members are declared out of numeric order, so only their values matter,
 * not their position.
 */
namespace PellaLor.Common.Net.Mail.Mime.Mapi
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum MapiDataTypeEnum
	{
		PtypInteger16 = 2,
		PtypInteger32 = 3,
		PtypFloating32 = 4,
		PtypFloating64 = 5,
		PtypCurrency = 6,
		PtypFloatingTime = 7,
		PtypErrorCode = 10,
		PtypBoolean = 11,
		PtypInteger64 = 20,
		PtypString = 31,
		PtypString8 = 30,
		PtypTime = 64,
		PtypGuid = 72,
		PtypServerId = 251,
		PtypRestriction = 253,
		PtypRuleAction = 254,
		PtypBinary = 258,
		PtypMultipleInteger16 = 4098,
		PtypMultipleInteger32 = 4099,
		PtypMultipleFloating32 = 4100,
		PtypMultipleFloating64 = 4101,
		PtypMultipleCurrency = 4102,
		PtypMultipleFloatingTime = 4103,
		PtypMultipleInteger64 = 4116,
		PtypMultipleString = 4127,
		PtypMultipleString8 = 4126,
		PtypMultipleTime = 4160,
		PtypMultipleGuid = 4168,
		PtypMultipleBinary = 4354,
		PtypUnspecified = 0,
		PtypNull = 1,
		PtypObject = 13
	}
}
