using Newtonsoft.Json;
using PellaLor.Common.IO.Serialization.JSON.Converters;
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
	[JsonConverter(typeof(JSONSerializationTypeSurrogateConverter))]
	public interface IJSONWritableObjectWithSurrogate
	{
		void JsonSerialize(JsonWriter writer);
	}
}
