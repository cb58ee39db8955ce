using Newtonsoft.Json;
using PellaLor.Common.IO.Serialization.JSON.Converters;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// The one serializer shared by the JSON reader and writer extensions.
	/// </summary>
	[ComVisible(false)]
	public static class JSONSerializerConfiguration
	{
		// The surrogate converter sits in the converter list so that types without a
		// JsonConverter attribute reach the registered IJSONSerializationTypeSurrogate list.
		static readonly JsonSerializer _serializer = JsonSerializer.Create(new JsonSerializerSettings
			{
				Converters = { new JSONSerializationTypeSurrogateConverter() }
			});

		public static JsonSerializer Serializer
		{
			get { return _serializer; }
		}
	}
}
