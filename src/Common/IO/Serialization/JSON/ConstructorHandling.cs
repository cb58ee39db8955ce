using System.Runtime.InteropServices;
#if !(PORTABLE || PORTABLE40)
#endif
#if !NET20
using System.Numerics;
#endif

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Specifies how constructors are used during JSON deserialization.
	/// </summary>
	[ComVisible(false)]
	public enum ConstructorHandling
	{
		/// <summary>
		/// First attempt to use the public default constructor, then fall back to single paramatized constructor, then the non-public default constructor.
		/// </summary>
		Default = 0,
		/// <summary>
		/// Use a non-public default constructor before falling back to a paramatized constructor.
		/// </summary>
		AllowNonPublicDefaultConstructor = 1
	}
}
