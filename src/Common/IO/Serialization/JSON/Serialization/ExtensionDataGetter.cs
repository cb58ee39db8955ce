using System.Collections.Generic;
using System.Runtime.InteropServices;
#if NET20
using System.Dynamic;
#endif
#if !(NET35 || NET20 || WINDOWS_PHONE || SILVERLIGHT)
using System.Numerics;
// ReSharper disable ArrangeThisQualifier
// ReSharper disable CheckNamespace
using PellaLor.Common.IO.Serialization.JSON.Utilities;
#endif

namespace PellaLor.Common.IO.Serialization.JSON.Serialization
{
	[ComVisible(false)]
	public delegate IEnumerable<KeyValuePair<object, object>> ExtensionDataGetter(object o);
}
