using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace PellaLor.Common.IO.Serialization.JSON.Converters
{
	/// <summary>
	/// Hands a type to the first registered surrogate that can convert it; objects without one
	/// read and write themselves through IJSONReadableObjectWithSurrogate and
	/// IJSONWritableObjectWithSurrogate.
	/// </summary>
	[ComVisible(false)]
	public sealed class JSONSerializationTypeSurrogateConverter : JsonConverter
	{
		/// <summary>
		/// Static, so every converter instance shares it; the first match wins, so registration
		/// order matters.
		/// </summary>
		static readonly List<IJSONSerializationTypeSurrogate> _typeSurrogates = new List<IJSONSerializationTypeSurrogate>();

		/// <summary>
		/// Filled by SerializationBoostrapper with the surrogates found under the installation.
		/// </summary>
		public static List<IJSONSerializationTypeSurrogate> TypeSurrogates
		{
			get { return _typeSurrogates; }
		}

		static IJSONSerializationTypeSurrogate FindSurrogate(Type objectType)
		{
			foreach (IJSONSerializationTypeSurrogate surrogate in _typeSurrogates)
			{
				if (surrogate.CanConvert(objectType))
					return surrogate;
			}
			return null;
		}

		public override bool CanConvert(Type objectType)
		{
			// Json.NET asks this for each type it meets, so every call scans the surrogate list.
			return FindSurrogate(objectType) != null
				|| typeof(IJSONReadableObjectWithSurrogate).IsAssignableFrom(objectType)
				|| typeof(IJSONWritableObjectWithSurrogate).IsAssignableFrom(objectType);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// A JSON null returns null before any surrogate or new instance is involved.
			if (reader.TokenType == JsonToken.Null)
				return null;

			IJSONSerializationTypeSurrogate surrogate = FindSurrogate(objectType);
			if (surrogate != null)
				return surrogate.JsonDeserialize(reader);

			// An existing instance is filled in place; otherwise objectType needs a public
			// parameterless constructor.
			IJSONReadableObjectWithSurrogate value = existingValue as IJSONReadableObjectWithSurrogate
				?? (IJSONReadableObjectWithSurrogate)Activator.CreateInstance(objectType);
			value.JsonDeserialize(reader);
			return value;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// Chosen by the runtime type of the value, not the declared one.
			IJSONSerializationTypeSurrogate surrogate = FindSurrogate(value.GetType());
			if (surrogate != null)
				surrogate.JsonSerialize(writer, value);
			else
				((IJSONWritableObjectWithSurrogate)value).JsonSerialize(writer);
		}
	}
}
