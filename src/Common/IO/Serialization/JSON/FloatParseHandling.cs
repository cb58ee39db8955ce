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
	/// Specifies float parse handling options when reading JSON with <see cref="JsonTextReader"/>.
	/// </summary>
	[ComVisible(false)]
	public enum FloatParseHandling
	{
		/// <summary>
		/// Floats will be parsed to <see cref="Double"/>.
		/// </summary>
		Double = 0,

		/// <summary>
		/// Floats will be parsed to <see cref="Decimal"/>.
		/// </summary>
		Decimal = 1
	}
}
