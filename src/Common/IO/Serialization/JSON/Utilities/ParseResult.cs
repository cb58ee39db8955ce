/*
 * Enumerates parse outcomes, with None as the zero default, distinct from Success, Overflow and
 * Invalid.
 */
using PellaLor.Common.IO.Serialization.JSON.Converters;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization.JSON.Utilities
{
	[ComVisible(false)]
	internal enum ParseResult
	{
		None = 0,
		Success,
		Overflow,
		Invalid
	}
}
