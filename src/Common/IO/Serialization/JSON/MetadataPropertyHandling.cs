using System.Runtime.InteropServices;
#if !(PORTABLE || PORTABLE40)
#endif
#if !NET20
using System.Numerics;
#endif

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Specifies metadata property handling options for the <see cref="Newtonsoft.Json.JsonSerializer"/>.
	/// </summary>
	[ComVisible(false)]
	public enum MetadataPropertyHandling
	{
		/// <summary>
		/// Read metadata properties located at the start of a JSON object.
		/// </summary>
		Default = 0,

		/// <summary>
		/// Read metadata properties located anywhere in a JSON object. Note that this setting will impact performance.
		/// </summary>
		ReadAhead = 1,

		/// <summary>
		/// Do not try to read metadata properties.
		/// </summary>
		Ignore = 2
	}
}
