using System.Runtime.InteropServices;
#if !(PORTABLE || PORTABLE40)
#endif
#if !NET20
using System.Numerics;
#endif

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Specifies the <see cref="Newtonsoft.Json.JsonSerializer"/> date format handling during serialization and deserialization.
	/// </summary>
	[ComVisible(false)]
	public enum DateFormatHandling
	{
		/// <summary>
		/// Dates are written in the ISO 8601 format, e.g. "2012-03-21T05:40Z".
		/// </summary>
		IsoDateFormat = 0,

		/// <summary>
		/// Dates are written in the Microsoft JSON format, e.g. "\/Date(1198908717056)\/".
		/// </summary>
		MicrosoftDateFormat = 1
	}
}
