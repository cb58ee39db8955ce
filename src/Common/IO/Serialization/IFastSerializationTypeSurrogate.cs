/*
 * Declares a surrogate that claims types through SupportsType, then writes their values with
 * SerializationWriter or rebuilds them from SerializationReader for a given type.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization
{
    [ComVisible(false)]
    public interface IFastSerializationTypeSurrogate
    {
        bool SupportsType(Type type);
        void Serialize(SerializationWriter writer, object value);
        object Deserialize(SerializationReader reader, Type type);
        void RegisterSerializationSurrogate();
    }
}
