using System;
using System.Runtime.InteropServices;
#if NET20
#endif
#if !(NET35 || NET20 || WINDOWS_PHONE || SILVERLIGHT)
using System.Dynamic;
#endif
#if !(PORTABLE || PORTABLE40)
#endif
using System.Security;
#if !NET20
using System.Numerics;
#endif

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Specifies how strings are parsed to times during JSON deserialization.
	/// </summary>
	[ComVisible(false)]
	public enum DateParseHandling
	{
		/// <summary>
		/// Strings are not parsed to dates.
		/// </summary>
		None = 0,

		/// <summary>
		/// Strings in a JSON string in ISO 8601 format are parsed to <see cref="DateTime"/> values.
		/// </summary>
		DateTime = 1,
#if !NET20
		/// <summary>
		/// Strings in a JSON string in ISO 8601 format are used parsed to <see cref="DateTimeOffset"/> values.
		/// </summary>
		DateTimeOffset = 2
#endif
	}
}
