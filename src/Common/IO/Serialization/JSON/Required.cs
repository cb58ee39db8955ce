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
	[ComVisible(false)]
	public enum Required
	{
		/// <summary>
		/// The property is not required. The default state.
		/// </summary>
		Default = 0,

		/// <summary>
		/// The property must be defined in JSON but can be a null value.
		/// </summary>
		AllowNull = 1,

		/// <summary>
		/// The property must be defined in JSON and cannot be a null value.
		/// </summary>
		Always = 2,
	}
}
