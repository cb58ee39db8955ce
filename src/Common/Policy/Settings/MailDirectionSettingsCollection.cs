/*
 * Keeps three lists of cloneable items, one per slot, and writes them to and reads them from a
 * binary stream and JSON. The binary form is the slot count, then each slot's item count followed
 * by its items. The JSON form is an object with "IndexCount" and one "DataN" property per slot.
 * Both readers rebuild every slot, so slots missing from the input end up as empty lists, not the
 * lists that were there before.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using Newtonsoft.Json;

namespace PellaLor.Common.Policy.Settings
{
    [Serializable]
    [ComVisible(false)]
    public sealed class MailDirectionSettingsCollection<T>
        : MailDirectionDataCollection<List<T>>
        , ICloneable<MailDirectionSettingsCollection<T>>
        , IJSONReadableObject
        , IJSONReadableObjectWithSurrogate
        , IJSONSerializableObject
        , IJSONWritableObject
        , IJSONWritableObjectWithSurrogate
        where T : class, ICloneable<T>
    {
        public MailDirectionSettingsCollection()
            : this(0)
        {
        }

        /// <summary>
        /// Replaces the lists made by the base field initializer so each slot starts with the
        /// requested capacity; the parameterless constructor passes 0.
        /// </summary>
        public MailDirectionSettingsCollection(int capacity)
        {
            for (int indexNo = 0; indexNo != MailDirectionCount; ++indexNo)
            {
                _data[indexNo] = new List<T>(capacity);
            }
        }

        private MailDirectionSettingsCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Always writes MailDirectionCount as the slot count, so data written here is read back
        /// with indexCount equal to 3.
        /// </summary>
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            ((BinaryWriter)writer).Write(MailDirectionCount);

            for (int indexNo = 0; indexNo != MailDirectionCount; ++indexNo)
            {
                List<T> data = _data[indexNo];
                int count = data.Count;
                ((BinaryWriter)writer).Write(count);

                for (int dataNo = 0; dataNo != count; ++dataNo)
                {
                    writer.WriteObject(data[dataNo]);
                }
            }
        }

        /// <summary>
        /// Only version 1 is read; for any other version the lists are left as they were.
        /// </summary>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            if (version == 1)
            {
                int indexCount = reader.ReadInt32(MailDirectionCount);
                // Slots that the stream does not cover are reset to empty lists; for example, a
                // stored count of 2 leaves slot 2 empty.
                for (int indexNo = indexCount; indexNo != MailDirectionCount; ++indexNo)
                {
                    _data[indexNo] = new List<T>(0);
                }

                for (int indexNo = 0; indexNo != indexCount; ++indexNo)
                {
                    int dataCount = reader.ReadInt32(0);
                    // The stored count only sets the capacity; the list can end up shorter because
                    // of the null check below.
                    List<T> data = _data[indexNo] = new List<T>(dataCount);
                    for (int dataNo = 0; dataNo != dataCount; ++dataNo)
                    {
                        // Objects that are not of type T come back as null from the cast and are
                        // dropped.
                        T deserializedObject = reader.ReadObject() as T;
                        if (deserializedObject != null)
                        {
                            data.Add(deserializedObject);
                        }
                    }
                }
            }
        }

        public override uint Version
        {
            get { return 1; }
        }

        /// <summary>
        /// Reads property names until a token that is not a property name, such as the end of the
        /// object. It collects DataN lists by index and only then fills the slots. For
        /// {"IndexCount":2,"Data0":[a],"Data5":[b]}, slot 0 becomes [a] and slots 1 and 2 become
        /// empty; Data5 is read but never used.
        /// </summary>
        public void JsonDeserialize(JsonReader reader)
        {
            int indexCount = MailDirectionCount;
            Dictionary<int, List<T>> nonEmptyData = new Dictionary<int, List<T>>(indexCount);
            while (true)
            {
                reader.Read();
                if (reader.TokenType != JsonToken.PropertyName ||
                    reader.Value == null)
                {
                    break;
                }

                string propertyName = reader.Value as string;
                if (propertyName == "IndexCount")
                {
                    // IndexCount may come after the Data properties, because slots are assigned
                    // only once the loop ends.
                    indexCount = reader.ReadInt32(MailDirectionCount);
                }
                else if (propertyName.StartsWith("Data", StringComparison.InvariantCulture))
                {
                    int indexNo;
                    // A name like "DataX" with no number is skipped together with its value.
                    if (Int32.TryParse(propertyName.Substring(4), out indexNo))
                    {
                        List<T> data = reader.ReadList(new List<T>(0));
                        // When the same index appears twice, the first list is kept.
                        if (!nonEmptyData.ContainsKey(indexNo))
                        {
                            nonEmptyData.Add(indexNo, data);
                        }
                    }
                    else
                    {
                        reader.Skip();
                    }
                }
                else
                {
                    reader.Skip();
                }
            }

            for (int indexNo = indexCount; indexNo != MailDirectionCount; ++indexNo)
            {
                _data[indexNo] = new List<T>(0);
            }

            for (int indexNo = 0; indexNo != indexCount; ++indexNo)
            {
                List<T> data;
                // An index with no DataN property gets a fresh empty list instead of keeping the
                // one from before.
                _data[indexNo] = nonEmptyData.TryGetValue(indexNo, out data)
                    ? data
                    : (_data[indexNo] = new List<T>(0));
            }
        }

        /// <summary>
        /// Writes the layout JsonDeserialize expects: IndexCount 3 followed by Data0, Data1 and
        /// Data2.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.WriteStartObject();
            writer.WriteGeneric("IndexCount", MailDirectionCount);
            for (int indexNo = 0; indexNo != MailDirectionCount; ++indexNo)
            {
                writer.WriteGeneric("Data" + indexNo, _data[indexNo]);
            }

            writer.WriteEndObject();
        }
    }
}
