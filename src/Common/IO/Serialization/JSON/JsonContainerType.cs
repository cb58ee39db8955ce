using System;
using System.Runtime.InteropServices;
#if NET20
#endif
#if !(NET35 || NET20 || WINDOWS_PHONE || SILVERLIGHT)
using System.Dynamic;
#endif
#if !(PORTABLE || PORTABLE40)
#endif
using System.Security;
using System.Runtime.Versioning;
#if !NET20
using System.Numerics;
#endif

namespace PellaLor.Common.IO.Serialization.JSON
{
	[ComVisible(false)]
	enum JsonContainerType
	{
		None,
		Object,
		Array,
		Constructor
	}
}
