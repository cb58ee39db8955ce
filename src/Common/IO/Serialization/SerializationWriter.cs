using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;

namespace PellaLor.Common.IO.Serialization
{
    /// <summary>
    /// A BinaryWriter that also writes type-tagged objects. Each type that WriteObject names is
    /// written once, into a table of type names that EndSerialization appends after the data,
    /// followed by the Int32 offset of that table. SerializationReader reads it back.
    /// </summary>
    [ComVisible(false)]
    public sealed class SerializationWriter : BinaryWriter
    {
        private static readonly List<IFastSerializationTypeSurrogate> _typeSurrogates = new List<IFastSerializationTypeSurrogate>();

        private readonly long _startPosition;
        private readonly Dictionary<Type, int> _typeTokens = new Dictionary<Type, int>();
        private readonly List<Type> _types = new List<Type>();
        private bool _ended;

        /// <summary>
        /// Writes into its own MemoryStream, read back with ToArray.
        /// </summary>
        public SerializationWriter(int capacity)
            : this(new MemoryStream(capacity))
        {
        }

        /// <summary>
        /// Writes from the stream's current position; EndSerialization must be called when done.
        /// </summary>
        public SerializationWriter(Stream stream)
            : base(stream)
        {
            _startPosition = stream.Position;
        }

        /// <summary>
        /// The surrogates that WriteObject and SerializationReader.ReadObject consult, first match
        /// first.
        /// </summary>
        public static List<IFastSerializationTypeSurrogate> TypeSurrogates
        {
            get { return _typeSurrogates; }
        }

        #region Write... methods

        public void Write(Guid value)
        {
            base.Write(value.ToByteArray());
        }

        public void Write(string[] values)
        {
            WriteArray(values, base.Write);
        }

        public void Write(int[] values)
        {
            WriteArray(values, base.Write);
        }

        public void Write(uint[] values)
        {
            WriteArray(values, base.Write);
        }

        /// <summary>
        /// Count first (-1 for null), then each key and value through WriteObject.
        /// </summary>
        public void Write(Dictionary<string, object> values)
        {
            base.Write(values == null ? -1 : values.Count);
            if (values != null)
            {
                foreach (KeyValuePair<string, object> item in values)
                {
                    WriteObject(item.Key);
                    WriteObject(item.Value);
                }
            }
        }

        /// <summary>
        /// Writes the bytes with no length prefix; the reader must know the count.
        /// </summary>
        public void WriteBytesDirect(byte[] buffer, int offset, int count)
        {
            base.Write(buffer, offset, count);
        }

        /// <summary>
        /// Writes a tag and the value so that SerializationReader.ReadObject returns the same type
        /// and value. Types without a tag of their own go to the first surrogate that supports
        /// them, then to IOwnedDataSerializable, then to a BinaryFormatter.
        /// </summary>
        public void WriteObject(object value)
        {
            if (value == null)
            {
                WriteTag(SerializedType.Null);
                return;
            }

            Type type = value.GetType();
            // An enum has the type code of its underlying type, so it is taken first.
            if (type.IsEnum)
            {
                WriteTag(SerializedType.Enum);
                WriteType(type);
                WriteObject(Convert.ChangeType(value, Enum.GetUnderlyingType(type)));
                return;
            }

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: WriteTag(SerializedType.Boolean); base.Write((bool)value); return;
                case TypeCode.Byte: WriteTag(SerializedType.Byte); base.Write((byte)value); return;
                case TypeCode.SByte: WriteTag(SerializedType.SByte); base.Write((sbyte)value); return;
                case TypeCode.Char: WriteTag(SerializedType.Char); base.Write((char)value); return;
                case TypeCode.Int16: WriteTag(SerializedType.Int16); base.Write((short)value); return;
                case TypeCode.UInt16: WriteTag(SerializedType.UInt16); base.Write((ushort)value); return;
                case TypeCode.Int32: WriteTag(SerializedType.Int32); base.Write((int)value); return;
                case TypeCode.UInt32: WriteTag(SerializedType.UInt32); base.Write((uint)value); return;
                case TypeCode.Int64: WriteTag(SerializedType.Int64); base.Write((long)value); return;
                case TypeCode.UInt64: WriteTag(SerializedType.UInt64); base.Write((ulong)value); return;
                case TypeCode.Single: WriteTag(SerializedType.Single); base.Write((float)value); return;
                case TypeCode.Double: WriteTag(SerializedType.Double); base.Write((double)value); return;
                case TypeCode.Decimal: WriteTag(SerializedType.Decimal); base.Write((decimal)value); return;
                case TypeCode.String: WriteTag(SerializedType.String); base.Write((string)value); return;
                case TypeCode.DateTime: WriteTag(SerializedType.DateTime); base.Write(((DateTime)value).ToBinary()); return;
            }

            if (type == typeof(Guid))
            {
                WriteTag(SerializedType.Guid);
                Write((Guid)value);
            }
            else if (type == typeof(byte[]))
            {
                WriteTag(SerializedType.ByteArray);
                byte[] bytes = (byte[])value;
                base.Write(bytes.Length);
                base.Write(bytes);
            }
            else if (type == typeof(string[]))
            {
                WriteTag(SerializedType.StringArray);
                Write((string[])value);
            }
            else if (type == typeof(int[]))
            {
                WriteTag(SerializedType.Int32Array);
                Write((int[])value);
            }
            else if (type == typeof(uint[]))
            {
                WriteTag(SerializedType.UInt32Array);
                Write((uint[])value);
            }
            else
            {
                WriteOtherObject(type, value);
            }
        }

        #endregion

        /// <summary>
        /// Appends the type table and its offset. Call it once, after the last write; ToArray
        /// calls it itself.
        /// </summary>
        public void EndSerialization()
        {
            if (_ended)
            {
                return;
            }
            _ended = true;

            Flush();
            int tableOffset = (int)(BaseStream.Position - _startPosition);
            base.Write(_types.Count);
            for (int i = 0; i != _types.Count; i++)
            {
                base.Write(_types[i].AssemblyQualifiedName);
            }
            base.Write(tableOffset);
            Flush();
        }

        /// <summary>
        /// Ends the serialization and returns all bytes of the writer's own MemoryStream.
        /// </summary>
        public byte[] ToArray()
        {
            EndSerialization();
            return ((MemoryStream)BaseStream).ToArray();
        }

        private void WriteTag(SerializedType tag)
        {
            base.Write((byte)tag);
        }

        private void WriteType(Type type)
        {
            int token;
            if (!_typeTokens.TryGetValue(type, out token))
            {
                token = _types.Count;
                _types.Add(type);
                _typeTokens.Add(type, token);
            }
            base.Write(token);
        }

        /// <summary>
        /// The first registered surrogate that supports the type, or null.
        /// </summary>
        internal static IFastSerializationTypeSurrogate FindSurrogate(Type type)
        {
            return _typeSurrogates.Find(surrogate => surrogate.SupportsType(type));
        }

        /// <summary>
        /// Length first (-1 for null), then each item.
        /// </summary>
        private void WriteArray<T>(T[] values, Action<T> writeItem)
        {
            base.Write(values == null ? -1 : values.Length);
            if (values != null)
            {
                for (int i = 0; i != values.Length; i++)
                {
                    writeItem(values[i]);
                }
            }
        }

        private void WriteOtherObject(Type type, object value)
        {
            IFastSerializationTypeSurrogate surrogate = FindSurrogate(type);
            if (surrogate != null)
            {
                WriteTag(SerializedType.Surrogate);
                WriteType(type);
                surrogate.Serialize(this, value);
            }
            else if (value is IOwnedDataSerializable)
            {
                WriteTag(SerializedType.OwnedData);
                WriteType(type);
                ((IOwnedDataSerializable)value).SerializeOwnedData(this, null);
            }
            else if (type.IsArray && type.GetArrayRank() == 1)
            {
                Array array = (Array)value;
                WriteTag(SerializedType.ObjectArray);
                WriteType(type.GetElementType());
                base.Write(array.Length);
                for (int i = 0; i != array.Length; i++)
                {
                    WriteObject(array.GetValue(i));
                }
            }
            else
            {
                WriteTag(SerializedType.BinaryFormatted);
                using (MemoryStream stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, value);
                    base.Write((int)stream.Length);
                    base.Write(stream.GetBuffer(), 0, (int)stream.Length);
                }
            }
        }
    }
}
