/*
 * Flag set of the license kinds a mail filter needs; for example, AntiSpam | AntiVirus gives 6.
 */
using System;

namespace PellaLor.Common.Plugin.v1.Client.Filter
{
	[System.Runtime.InteropServices.ComVisible(false)]
	[Flags]
	public enum MailFilterLicenseTypeRequiredEnum
	{
		None = 0x00000001,
		AntiSpam = 0x00000002,
		AntiVirus = 0x00000004
	}
}
