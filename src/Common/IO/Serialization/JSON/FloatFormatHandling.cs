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
	/// Specifies float format handling options when writing special floating point numbers, e.g. <see cref="Double.NaN"/>,
	/// <see cref="Double.PositiveInfinity"/> and <see cref="Double.NegativeInfinity"/> with <see cref="JsonWriter"/>.
	/// </summary>
	[ComVisible(false)]
	public enum FloatFormatHandling
	{
		/// <summary>
		/// Write special floating point numbers as strings.
		/// If <see cref="JsonWriter.QuoteChar"/> is <c>'</c>, <see cref="Double.NaN"/> is written as <c>'NaN'</c>,
		/// <see cref="Double.PositiveInfinity"/> is written as <c>'Infinity'</c> and <see cref="Double.NegativeInfinity"/> is written as <c>'-Infinity'</c>.
		/// </summary>
		String = 0,

		/// <summary>
		/// Write special floating point numbers as symbols.
		/// <see cref="Double.NaN"/> is written as <c>NaN</c>, <see cref="Double.PositiveInfinity"/>
		/// is written as <c>Infinity</c>, and <see cref="Double.NegativeInfinity"/> is written as <c>-Infinity</c>.
		/// </summary>
		Symbol = 1,

		/// <summary>
		/// Write special floating point numbers as the property's default value in JSON. <see cref="Double.NaN"/>,
		/// <see cref="Double.PositiveInfinity"/>, and <see cref="Double.NegativeInfinity"/> are written as <c>null</c>.
		/// </summary>
		DefaultValue = 2,
	}
}
