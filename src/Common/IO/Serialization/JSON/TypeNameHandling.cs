using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Specifies type name handling options.
	/// </summary>
	[ComVisible(false)]
	[Flags]
	public enum TypeNameHandling
	{
		/// <summary>
		/// Do not include the type name.
		/// </summary>
		None = 0,

		/// <summary>
		/// Include the type name for objects.
		/// </summary>
		Objects = 1,

		/// <summary>
		/// Include the type name for arrays.
		/// </summary>
		Arrays = 2,

		/// <summary>
		/// Always include the type name.
		/// </summary>
		All = Objects | Arrays,

		/// <summary>
		/// Include the type name when the type differs from the declared type.
		/// </summary>
		Auto = 4
	}
}
