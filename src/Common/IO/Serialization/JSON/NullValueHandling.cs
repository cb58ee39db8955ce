using System.Runtime.InteropServices;
#if !(PORTABLE || PORTABLE40)
#endif
#if !NET20
using System.Numerics;
#endif

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Specifies null value handling options for the <see cref="Newtonsoft.Json.JsonSerializer"/>.
	/// </summary>
	[ComVisible(false)]
	public enum NullValueHandling
	{
		/// <summary>
		/// Include null values when serializing and deserializing objects.
		/// </summary>
		Include = 0,

		/// <summary>
		/// Ignore null values when serializing and deserializing objects.
		/// </summary>
		Ignore = 1
	}
}
