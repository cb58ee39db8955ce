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
	public enum MissingMemberHandling
	{
		/// <summary>
		/// Ignore a missing member and do not attempt to deserialize it.
		/// </summary>
		Ignore = 0,

		/// <summary>
		/// Throw a <see cref="JsonSerializationException"/> when a missing member is encountered during deserialization.
		/// </summary>
		Error = 1
	}
}
