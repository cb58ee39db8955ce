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
	/// Specifies the <see cref="Newtonsoft.Json.JsonSerializer"/> object handling when populating objects.
	/// </summary>
	[ComVisible(false)]
	public enum ObjectCreationHandling
	{
		/// <summary>
		/// Reuse existing objects, create new objects when needed.
		/// </summary>
		Auto = 0,

		/// <summary>
		/// Only reuse existing objects.
		/// </summary>
		Reuse = 1,

		/// <summary>
		/// Always create new objects.
		/// </summary>
		Replace = 2
	}
}
