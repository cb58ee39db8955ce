using Newtonsoft.Json;
using PellaLor.Common.IO.Serialization.JSON.Converters;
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
#if !NET20
using System.Numerics;
#endif

namespace PellaLor.Common.IO.Serialization.JSON
{
	[ComVisible(false)]
	public interface IJSONSerializationTypeSurrogate
	{
		/// <summary>
		/// Returns true if the specified object is serializable by this instance.
		/// </summary>
		bool CanConvert(Type objectType);

		/// <summary>
		/// Reads and returns the produced object from JSON content in the specified reader.
		/// </summary>
		object JsonDeserialize(JsonReader reader);

		/// <summary>
		/// Writes JSON content for the specified object to the given writer.
		/// </summary>
		void JsonSerialize(JsonWriter writer, object value);
	}
}
