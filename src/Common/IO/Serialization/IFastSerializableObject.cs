/*
 * Declares objects that write and read their own state through SerializationWriter and
 * SerializationReader, on top of ISerializable, and register a serialization surrogate.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace PellaLor.Common.IO.Serialization
{
    [ComVisible(false)]
    public interface IFastSerializableObject : ISerializable
    {
        void SerializeObjectData(SerializationWriter writer);
        void DeserializeObjectData(SerializationReader reader);
        void RegisterSerializationSurrogate();
    }
}
