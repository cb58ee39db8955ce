using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Specifies how strings are escaped when writing JSON text.
	/// </summary>
	[ComVisible(false)]
	public enum StringEscapeHandling
	{
		/// <summary>
		/// Only control characters are escaped.
		/// </summary>
		Default = 0,

		/// <summary>
		/// All non-ASCII and control characters are escaped.
		/// </summary>
		EscapeNonAscii = 1,

		/// <summary>
		/// HTML characters and control characters are escaped.
		/// </summary>
		EscapeHtml = 2
	}
}
