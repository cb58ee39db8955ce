using System;
using Newtonsoft.Json;

namespace PellaLor.Common.IO.Serialization.JSON
{
	#region JSONWriterEx Extension

	/// <summary>
	/// JSONWriter extension methdos
	/// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public static class JsonWriterExtensions
	{
		#region var's

        static JsonAttributeSerializer _cachedSerializer;

        /// <summary>
        /// Shared no-op action returned for every skipped property.
        /// </summary>
        static readonly JsonAttributeSerializer _ignoreSerialization = new JsonAttributeSerializer(
            delegate
            {
                //leave attribute unserialized
            });
		#endregion
		
		#region Public Interface

		public static bool IsWebSerialization(this JsonWriter writer)
		{
            // Writers of any other type are never treated as web writers.
            if (!(writer is JsonTextWriterEx))
				return false;
			
			return (writer as JsonTextWriterEx).IsWebSerialization;
		}

		/// <summary>
		/// returns attribute serializer for writing the value
		/// </summary>
		public static JsonAttributeSerializer CreateAttributeSerializer<T>(this JsonWriter writer, string name, T value, bool serializeForWeb = true)
		{
			// The flag is ANDed with the writer's web mode: if either is false the property yields
			// a no-op action, so properties are only written by a JsonTextWriterEx with
			// IsWebSerialization set.
			if (!serializeForWeb || !writer.IsWebSerialization())
                return _ignoreSerialization;

            // Surrogate objects go through WriteObject so a null value still writes its property
            // name followed by null.
            if (value is IJSONWritableObjectWithSurrogate)
            {
                return new JsonAttributeSerializer(() => writer.WriteObject(name, value as IJSONWritableObjectWithSurrogate));
            }

            // These checks run before the generic fallback so the enum's Value is written as a
            // number instead of the wrapper object.
            if (value is IntEnum) return new JsonAttributeSerializer(() => writer.WriteGeneric(name, ((IntEnum)(object)value).Value));
            if (value is UIntEnum) return new JsonAttributeSerializer(() => writer.WriteGeneric(name, ((UIntEnum)(object)value).Value));
            if (value is ByteEnum) return new JsonAttributeSerializer(() => writer.WriteGeneric(name, ((ByteEnum)(object)value).Value));

            return new JsonAttributeSerializer(() => writer.WriteGeneric(name, value));
		}

        // specialised serializer for Guid
        public static JsonAttributeSerializer CreateAttributeSerializer(this JsonWriter writer, string name, Guid value, bool serializeForWeb = true)
        {
            // Unlike the generic overload, only the flag is checked here; a Guid is written
            // whether or not the writer is in web mode.
            if (!serializeForWeb )
                return _ignoreSerialization;

            return new JsonAttributeSerializer(() =>  writer.WriteGuid(name,value) );
        }

		
		/// <summary>
		/// Writes all attributes as one object.
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="attributes"></param>
		public static void Serialize(this JsonWriter writer, params JsonAttributeSerializer[] attributes)
		{
			writer.Serialize(null, attributes);
		}

		public static void Serialize(this JsonWriter writer, JsonAttributeSerializer[] customAttributes,  params JsonAttributeSerializer[] attributes)
		{
			// avoid writing empty object
			int len = attributes.Length,
			    l2 = customAttributes != null?customAttributes.Length:0;
			
			// With nothing to write no braces are emitted at all, so callers get no output instead
			// of an empty object.
			if (len == 0 && l2==0)
				return;

			writer.WriteStartObject();
            // Regular attributes are written before custom ones; property order in the output
            // follows this loop order.
            for( int i =0; i!= len; ++i ) attributes[i].Invoke();
            for (int i = 0; i != l2; ++i) customAttributes[i].Invoke();
			writer.WriteEndObject();
		}

		/// <summary>
		/// Writes value using default JSON.Serializer object without specific formatting
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public static void WriteGeneric<T>(this JsonWriter writer, string name, T value)
		{
			writer.WritePropertyName(name);
			JSON.JSONSerializerConfiguration.Serializer.Serialize(writer,value);
		}

        // specialized serializer for Guid
        public static void WriteGuid(this JsonWriter writer, string name, Guid value)
        {
            writer.WritePropertyName(name);
            // Json can serialize byte array as string, but .Net Serializer doesn't do this.
            JSONSerializerConfiguration.Serializer.Serialize(writer, System.Convert.ToBase64String( value.ToByteArray() ));
        }

		/// <summary>
		/// Writes value to JSON writer null safe
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
        public static void WriteObject(this JsonWriter writer, string name, IJSONWritableObjectWithSurrogate value)
		{
            writer.WritePropertyName(name);  

			// make this method null safe
			if (value == null)
			{
				JSONSerializerConfiguration.Serializer.Serialize(writer,(object)null);
				return;
			}

            // Objects that write themselves take precedence; other surrogates fall back to the
            // shared serializer.
            if (value is IJSONWritableObject)
				(value as IJSONWritableObject).JsonSerialize(writer);
            else
                JSONSerializerConfiguration.Serializer.Serialize(writer, value);
		}
		#endregion
	}
	#endregion
}
