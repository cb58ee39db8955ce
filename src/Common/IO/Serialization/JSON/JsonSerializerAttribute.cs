using System.Runtime.InteropServices;
#if !(PORTABLE || PORTABLE40)
#endif
#if !NET20
using System.Numerics;
#endif

namespace PellaLor.Common.IO.Serialization.JSON
{
	[ComVisible(false)]
	public delegate void JsonAttributeSerializer();
}
