using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;

namespace PellaLor.Common.IO.Serialization
{
    /// <summary>
    /// Reads what SerializationWriter wrote. The constructor takes the type table from the end of
    /// the data; the reader itself only sees the bytes before it, so a read past the written data
    /// throws EndOfStreamException.
    /// </summary>
    [ComVisible(false)]
    public sealed class SerializationReader : BinaryReader
    {
        private static BinaryFormatter _solutionBinaryDeserializerFormatter;

        private readonly Type[] _types;

        /// <summary>
        /// Data shorter than four bytes throws before any reading. The offset counts from the
        /// writer's start position, so the array must begin where the writer began.
        /// </summary>
        public SerializationReader(byte[] data)
            : this(data, ReadTableOffset(data))
        {
        }

        private SerializationReader(byte[] data, int tableOffset)
            : base(new MemoryStream(data, 0, tableOffset, false))
        {
            // The last four bytes hold the offset and are left out. Example: 100 bytes with the
            // table at 80: the main stream covers bytes 0 to 79, the table reader 80 to 95.
            using (BinaryReader tableReader = new BinaryReader(new MemoryStream(data, tableOffset, data.Length - 4 - tableOffset, false)))
            {
                // Count first, then each length-prefixed type name in token order.
                _types = new Type[tableReader.ReadInt32()];
                for (int i = 0; i != _types.Length; i++)
                {
                    string typeName = tableReader.ReadString();
                    // A type that moved or changed version is looked up through the binder's
                    // rules, which throw ArgumentException when none fits.
                    _types[i] = Type.GetType(typeName, false) ?? FastSerializationVersionDeserializationBinder.GetType(typeName, true);
                }
            }
        }

        /// <summary>
        /// The formatter that ReadObject uses for the types that no surrogate handled when they
        /// were written; a plain BinaryFormatter while none is set.
        /// </summary>
        public static BinaryFormatter SolutionBinaryDeserializerFormatter
        {
            get { return _solutionBinaryDeserializerFormatter; }
            set { _solutionBinaryDeserializerFormatter = value; }
        }

        /// <summary>
        /// The bytes of written data not yet read; 0 at the end.
        /// </summary>
        public int BytesRemaining
        {
            // Length is the table offset, so the table bytes never count.
            get { return (int)(BaseStream.Length - BaseStream.Position); }
        }

        #region Read... methods

        /// <summary>
        /// Reads exactly count bytes, or throws EndOfStreamException.
        /// </summary>
        public byte[] ReadBytesDirect(int count)
        {
            byte[] bytes = ReadBytes(count);
            // ReadBytes returns a shorter array at the end instead of throwing.
            if (bytes.Length != count)
            {
                throw new EndOfStreamException();
            }
            return bytes;
        }

        public Guid ReadGuid()
        {
            // Sixteen bytes, as written by Guid.ToByteArray.
            return new Guid(ReadBytesDirect(16));
        }

        public string[] ReadStringArray()
        {
            return ReadArray(ReadString);
        }

        public int[] ReadInt32Array()
        {
            return ReadArray(ReadInt32);
        }

        public uint[] ReadUInt32Array()
        {
            return ReadArray(ReadUInt32);
        }

        public Dictionary<K, V> ReadDictionary<K, V>()
        {
            int count = ReadInt32();
            // -1 is the writer's mark for a null dictionary.
            if (count == -1)
            {
                return null;
            }
            Dictionary<K, V> values = new Dictionary<K, V>(count);
            for (int i = 0; i != count; i++)
            {
                // Key before value, the writer's order; a repeated key throws ArgumentException.
                K key = (K)ReadObject();
                values.Add(key, (V)ReadObject());
            }
            return values;
        }

        /// <summary>
        /// Reads one value that SerializationWriter.WriteObject wrote.
        /// </summary>
        public object ReadObject()
        {
            // Throws EndOfStreamException when the data ends, since the table lies beyond the
            // stream.
            SerializedType tag = (SerializedType)ReadByte();
            switch (tag)
            {
                case SerializedType.Null: return null;
                case SerializedType.Boolean: return ReadBoolean();
                case SerializedType.Byte: return ReadByte();
                case SerializedType.SByte: return ReadSByte();
                case SerializedType.Char: return ReadChar();
                case SerializedType.Int16: return ReadInt16();
                case SerializedType.UInt16: return ReadUInt16();
                case SerializedType.Int32: return ReadInt32();
                case SerializedType.UInt32: return ReadUInt32();
                case SerializedType.Int64: return ReadInt64();
                case SerializedType.UInt64: return ReadUInt64();
                case SerializedType.Single: return ReadSingle();
                case SerializedType.Double: return ReadDouble();
                case SerializedType.Decimal: return ReadDecimal();
                case SerializedType.String: return ReadString();
                // FromBinary undoes ToBinary, keeping the DateTimeKind.
                case SerializedType.DateTime: return DateTime.FromBinary(ReadInt64());
                case SerializedType.Guid: return ReadGuid();
                case SerializedType.ByteArray: return ReadBytesDirect(ReadInt32());
                case SerializedType.StringArray: return ReadStringArray();
                case SerializedType.Int32Array: return ReadInt32Array();
                case SerializedType.UInt32Array: return ReadUInt32Array();
                case SerializedType.ObjectArray:
                    {
                        Type elementType = ReadType();
                        // A typed array of the written element type; an element that does not fit
                        // it throws in SetValue.
                        Array array = Array.CreateInstance(elementType, ReadInt32());
                        for (int i = 0; i != array.Length; i++)
                        {
                            array.SetValue(ReadObject(), i);
                        }
                        return array;
                    }
                case SerializedType.Enum:
                    {
                        Type enumType = ReadType();
                        // The underlying value was written as a tagged number; ToObject turns it
                        // back into the enum.
                        return Enum.ToObject(enumType, ReadObject());
                    }
                case SerializedType.Surrogate:
                    {
                        Type type = ReadType();
                        // The writer's list is searched, so both sides must register the same
                        // surrogates.
                        IFastSerializationTypeSurrogate surrogate = SerializationWriter.FindSurrogate(type);
                        if (surrogate != null)
                        {
                            return surrogate.Deserialize(this, type);
                        }
                        throw new InvalidOperationException(String.Format("No surrogate registered for Type: {0}", type));
                    }
                case SerializedType.OwnedData:
                    {
                        // True allows a non-public parameterless constructor.
                        IOwnedDataSerializable value = (IOwnedDataSerializable)Activator.CreateInstance(ReadType(), true);
                        value.DeserializeOwnedData(this, null);
                        return value;
                    }
                case SerializedType.BinaryFormatted:
                    {
                        BinaryFormatter formatter = _solutionBinaryDeserializerFormatter ?? new BinaryFormatter();
                        using (MemoryStream stream = new MemoryStream(ReadBytesDirect(ReadInt32()), false))
                        {
                            return formatter.Deserialize(stream);
                        }
                    }
                default:
                    // A tag no writer emits means the data is corrupt or out of step with the
                    // reader.
                    throw new InvalidDataException(String.Format("Unknown serialized type tag: {0}", tag));
            }
        }

        #endregion

        /// <summary>
        /// Length first (-1 for null), then each item.
        /// </summary>
        private T[] ReadArray<T>(Func<T> readItem)
        {
            int length = ReadInt32();
            if (length == -1)
            {
                return null;
            }
            T[] values = new T[length];
            for (int i = 0; i != length; i++)
            {
                values[i] = readItem();
            }
            return values;
        }

        private Type ReadType()
        {
            // The token indexes the table; an unknown token throws IndexOutOfRangeException.
            return _types[ReadInt32()];
        }

        /// <summary>
        /// The little-endian Int32 in the last four bytes: where the type table begins.
        /// </summary>
        private static int ReadTableOffset(byte[] data)
        {
            int n = data.Length;
            // Little-endian, as BinaryWriter wrote it: bytes 0x50, 0, 0, 0 give 80.
            return data[n - 4] | (data[n - 3] << 8) | (data[n - 2] << 16) | (data[n - 1] << 24);
        }
    }
}
