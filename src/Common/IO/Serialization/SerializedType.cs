namespace PellaLor.Common.IO.Serialization
{
    /// <summary>
    /// The tag byte that WriteObject puts before each value, so ReadObject knows what follows.
    /// </summary>
    internal enum SerializedType : byte
    {
        Null = 0,
        Boolean,
        Byte,
        SByte,
        Char,
        Int16,
        UInt16,
        Int32,
        UInt32,
        Int64,
        UInt64,
        Single,
        Double,
        Decimal,
        String,
        DateTime,
        Guid,
        ByteArray,
        StringArray,
        Int32Array,
        UInt32Array,
        /// <summary>Type token, length, then each element through WriteObject.</summary>
        ObjectArray,
        /// <summary>Type token, then the underlying value through WriteObject.</summary>
        Enum,
        /// <summary>Type token, then what the first supporting surrogate writes.</summary>
        Surrogate,
        /// <summary>Type token, then what IOwnedDataSerializable.SerializeOwnedData writes.</summary>
        OwnedData,
        /// <summary>Length-prefixed bytes of a BinaryFormatter, for every other type.</summary>
        BinaryFormatted
    }
}
