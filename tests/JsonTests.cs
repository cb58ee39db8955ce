/*
 * Registers a surrogate for a private point type, then checks that an attribute serializer writes
 * the point as the surrogate's string and the attribute deserializer reads it back through the
 * same surrogate.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.IO.Serialization.JSON.Converters;
using Xunit;

namespace PellaLor.Exchange.Toolbar.Outlook.Tests
{
    public class JsonTests
    {
        sealed class Point
        {
            public int X, Y;
        }

        sealed class PointSurrogate : IJSONSerializationTypeSurrogate
        {
            public bool CanConvert(Type objectType) { return objectType == typeof(Point); }

            /// <summary>
            /// Expects the reader on a string value "X;Y"; a value without ';' or with non-numeric
            /// parts makes the indexing or int.Parse throw.
            /// </summary>
            public object JsonDeserialize(JsonReader reader)
            {
                string[] parts = ((string)reader.Value).Split(';');
                return new Point { X = int.Parse(parts[0]), Y = int.Parse(parts[1]) };
            }

            public void JsonSerialize(JsonWriter writer, object value)
            {
                writer.WriteValue(((Point)value).X + ";" + ((Point)value).Y);
            }
        }

        [Fact]
        public void SurrogateRegisteredTypeIsWrittenAndReadThroughTheConverter()
        {
            // TypeSurrogates is static, so this registration stays for the rest of the AppDomain,
            // other tests included.
            JSONSerializationTypeSurrogateConverter.TypeSurrogates.Add(new PointSurrogate());
            StringWriter text = new StringWriter();
            JsonWriter writer = new JsonTextWriterEx(text, true);
            // The point (3, 4) is written as the single string "3;4" under the key P, not as an
            // object with X and Y.
            writer.Serialize(writer.CreateAttributeSerializer("P", new Point { X = 3, Y = 4 }));
            Assert.Equal("{\"P\":\"3;4\"}", text.ToString());

            Point read = null;
            JsonReader reader = new JsonTextReaderEx(new StringReader(text.ToString()), true);
            // The setter callback stores the deserialized point in the local variable.
            reader.Deserialize(reader.CreateAttributeDeserializer<Point>("P", v => read = v, null));
            Assert.Equal(4, read.Y);
        }
    }
}
