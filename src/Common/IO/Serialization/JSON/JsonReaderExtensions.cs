/*
 * Provides extension methods on a Newtonsoft JsonReader for reading JSON objects by hand, one
 * property at a time. A caller builds one JsonAttributeDeserializer per expected property with
 * CreateAttributeDeserializer. Each is a closure over the reader that checks the current property
 * name and, on a match, reads the value with a reader function and hands it to a setter.
 * Deserialize then advances the reader and offers each PropertyName token to these handlers in
 * order, skipping any property none of them claims. Each Read* helper advances past the value
 * itself and falls back to the caller's default when the token type does not fit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PellaLor.Common.IO.Serialization.JSON
{
    using System.Runtime.InteropServices;
    [ComVisible(false)]
	public static class JsonReaderExtensions
	{
		/// <summary>
		/// Returns true only when the reader is a JsonTextReaderEx whose IsWebSerialization flag is
		/// set; any other reader counts as not web.
		/// </summary>
		public static bool IsWebSerialization(this JsonReader reader)
		{
			if (reader is JsonTextReaderEx)
				return (reader as JsonTextReaderEx).IsWebSerialization;

			return false;
		}


		/// <summary>
		/// The returned closure must run while the reader sits on a PropertyName token, and it
		/// returns true when it claimed that property. readerFunc receives defaultValue and must
		/// itself advance from the name to the value and consume it.
		/// </summary>
		public static JsonAttributeDeserializer CreateAttributeDeserializer<T>(this JsonReader reader, 
                                                                         string name, 
                                                                         Action<T> setAction, 
                                                                         T defaultValue, 
                                                                         Func<T, T> readerFunc,
                                                                        bool serializeForWeb = true)
		{
			return new JsonAttributeDeserializer(
											() => 
												{
												    if ((reader.Value as string) == name)
												    {
                                                        // When serializeForWeb is false and the reader is in
                                                        // web mode, the property is still claimed but its
                                                        // value is skipped. The setter is then not called,
                                                        // so the target keeps its current value.
                                                        if (serializeForWeb || !IsWebSerialization(reader))
                                                            setAction(readerFunc(defaultValue));
                                                        else
                                                            reader.Skip();
                                                        // Returning true in both branches stops Deserialize
                                                        // from offering the property to later handlers or
                                                        // skipping it a second time.
                                                        return true;
												    }											
												    else
                                                        return false;
												});
									
		}


		/// <summary>
		/// Scalar form: the value is read with the Read* method that fits T (byte, bool, Guid);
		/// any other T goes through the shared serializer.
		/// </summary>
		public static JsonAttributeDeserializer CreateAttributeDeserializer<T>(this JsonReader reader,
                                                                         string name,
                                                                         Action<T> setAction,
                                                                         T defaultValue,
                                                                        bool serializeForWeb = true)
		{
			return CreateAttributeDeserializer(reader, name, setAction, defaultValue, CreateReaderFunc<T>(reader), serializeForWeb);
		}

		/// <summary>
		/// Array form: T is the element type and the value is read with ReadArray.
		/// </summary>
		public static JsonAttributeDeserializer CreateAttributeDeserializer<T>(this JsonReader reader,
                                                                         string name,
                                                                         Action<T[]> setAction,
                                                                         T[] defaultValue,
                                                                        bool serializeForWeb = true)
		{
			return CreateAttributeDeserializer(reader, name, setAction, defaultValue, v => reader.ReadArray(v), serializeForWeb);
		}

		/// <summary>
		/// Picks a reader function for T at runtime. The object-typed local lets, for example, a
		/// Func&lt;byte, byte&gt; be cast back to Func&lt;T, T&gt;, which works because T is byte
		/// in that branch.
		/// </summary>
		static Func<T, T> CreateReaderFunc<T>(JsonReader reader)
		{
			object readerFunc;
			if (typeof(T) == typeof(byte))
				readerFunc = new Func<byte, byte>(v => reader.ReadByte(v));
			else if (typeof(T) == typeof(bool))
				readerFunc = new Func<bool, bool>(v => reader.ReadBoolean(v));
			else if (typeof(T) == typeof(Guid))
				readerFunc = new Func<Guid, Guid>(v => reader.ReadGuid(v));
			else
				readerFunc = new Func<T, T>(v =>
					{
						// Moves from the property name onto the value's first token before the
						// serializer reads it, as the Read* helpers do; the default value goes
						// unused on this path.
						reader.Read();
						return JSONSerializerConfiguration.Serializer.Deserialize<T>(reader);
					});
			return (Func<T, T>)readerFunc;
		}


		public static void Deserialize(this JsonReader reader, params JsonAttributeDeserializer[] attributes)
		{
            Deserialize(reader, null, attributes);
            
        }
        
		/// <summary>
		/// Reads property by property until EndObject or end of input. Built-in attributes are
		/// tried before customAttributes, so a built-in handler wins on a duplicate name. A
		/// property no handler claims is skipped together with its value, nested content included.
		/// </summary>
		public static void Deserialize(this JsonReader reader, JsonAttributeDeserializer[] customAttributes, params JsonAttributeDeserializer[] attributes)
        {
		    // Each pass begins with Read, so the reader is expected to sit before the first
		    // property, for example on StartObject. Values, nested ones included, are consumed by
		    // handlers or Skip, so their tokens never reach this loop.
		    while (reader.Read())
            {
                if (reader.TokenType == JsonToken.PropertyName)
                {
                    bool handled = false;

                    // The first handler to return true wins, and later handlers are not called for
                    // that property.
                    int a_length = attributes.Length;
                    for (int a_index = 0; a_index != a_length && !handled; ++a_index)
                        handled = attributes[a_index]();

                    if (!handled && customAttributes != null)
                    {
                        int customAttributesLength = customAttributes.Length;
                        for (int customAttributeIndex = 0; customAttributeIndex != customAttributesLength && !handled; customAttributeIndex++)
                            handled = customAttributes[customAttributeIndex]();
                    }

                    if (!handled)
                        reader.Skip();
                }
                else if (reader.TokenType == JsonToken.EndObject || reader.TokenType == JsonToken.None)
                    break;
            }
        }


        /// <summary>
        /// A string token is decoded as base64 into the Guid's 16 bytes. A string that is not
        /// base64, or does not decode to 16 bytes, throws instead of returning the default.
        /// </summary>
        public static Guid ReadGuid(this JsonReader reader, Guid defaultValue)
		{
			reader.Read();
	
			if (reader.TokenType != JsonToken.String)
				return defaultValue;

			return new Guid(Convert.FromBase64String(reader.Value as string));
        }
		
		public static bool ReadBoolean(this JsonReader reader, bool defaultValue)
		{
			reader.Read();

			// Any token that is not a boolean, null included, yields defaultValue, and that token
			// has already been consumed.
			if (reader.TokenType != JsonToken.Boolean)
				return defaultValue;

			return (bool) reader.Value;
		}
		
		public static byte ReadByte(this JsonReader reader, byte defaultValue)
		{
			reader.Read();

			if (reader.TokenType != JsonToken.Integer)
				return defaultValue;

			// Convert.ToByte throws OverflowException for integers outside 0..255, such as 300.
			return Convert.ToByte(reader.Value);
		}

		public static int ReadInt32(this JsonReader reader, int defaultValue)
		{
		    // ReadAsInt32 advances the reader and also converts numeric strings, so "5" gives 5; a
		    // JSON null gives no value, and defaultValue is returned.
		    int? res = reader.ReadAsInt32();

			if (!res.HasValue)
				return defaultValue;

			return res.GetValueOrDefault();
		}

		public static T[] ReadArray<T>(this JsonReader reader, T[] defaultValue)
		{
			reader.Read();

			T[] res;
			// Only an array is deserialized; null or any other token returns defaultValue.
			if (reader.TokenType == JsonToken.StartArray)
				res = JSONSerializerConfiguration.Serializer.Deserialize<T[]>(reader);
			else
				res = defaultValue;
            
            return res;
		}

        public static List<T> ReadList<T>(this JsonReader reader, List<T> defaultValue)
        {
            reader.Read();

            List<T> res;
            // Follows the same rule as ReadArray, but builds a List<T>.
            if (reader.TokenType == JsonToken.StartArray)
                res = JSONSerializerConfiguration.Serializer.Deserialize<List<T>>(reader);
            else
                res = defaultValue;

            return res;
        }

	}
}
