/*
 * Declares paired methods that write and read an object's owned data, each receiving a
 * caller-supplied context object.
 */
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization
{
    [ComVisible(false)]
    public interface IOwnedDataSerializable
    {
        void SerializeOwnedData(SerializationWriter writer, object context);
        void DeserializeOwnedData(SerializationReader reader, object context);
    }
}
