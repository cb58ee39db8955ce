using System.Runtime.InteropServices;
using Newtonsoft.Json.Serialization;
#if NET20
using System.Dynamic;
#endif
#if !(NET35 || NET20 || WINDOWS_PHONE || SILVERLIGHT)
using System.Numerics;
// ReSharper disable ArrangeThisQualifier
// ReSharper disable CheckNamespace
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization.JSON.Utilities;
#endif

namespace PellaLor.Common.IO.Serialization.JSON.Serialization
{
	[ComVisible(false)]
	public delegate void SerializationErrorCallback(object o, StreamingContext context, ErrorContext errorContext);
}
