using System;
using System.Runtime.InteropServices;
#if !(PORTABLE || PORTABLE40)
#endif
#if !NET20
using System.Numerics;
#endif

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Preserve references when serializing into JSON.
	/// </summary>
	[ComVisible(false)]
	[Flags]
	public enum PreserveReferencesHandling
	{
		/// <summary>
		/// Do not preserve references when serializing types.
		/// </summary>
		None = 0,

		/// <summary>
		/// Preserve references when serializing into JSON.
		/// </summary>
		Objects = 1,

		/// <summary>
		/// Preserve references when serializing into JSON.
		/// </summary>
		Arrays = 2,
		/// <summary>
		/// Preserve references when serializing into JSON.
		/// </summary>
		All = Objects | Arrays
	}
}
