/*
 * Lets SerializationWriter and SerializationReader handle one exact type of fast-serializable
 * object by calling that object's own SerializeObjectData and DeserializeObjectData. Matching uses
 * exact type equality, so a subclass of the stored type is rejected with
 * InvalidOperationException.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization
{
   [ComVisible(false)]
   public sealed class FastSerializableObjectFastSerializationTypeSurrogate : IFastSerializationTypeSurrogate
   {
      private readonly Type m_FastSerializableObjectType;

      public FastSerializableObjectFastSerializationTypeSurrogate(Type fastSerializableObjectType)
      {
         m_FastSerializableObjectType = fastSerializableObjectType;         
      }


      #region IFastSerializationTypeSurrogate Members

      public bool SupportsType(Type type)
      {
         return type == m_FastSerializableObjectType;
      }

      public void Serialize(SerializationWriter writer, object value)
      {
         if (value.GetType() == m_FastSerializableObjectType)
         {
            (value as IFastSerializableObject).SerializeObjectData(writer);
         }         
         else
         {
            throw new InvalidOperationException(String.Format("{0} does not support Type: {1}", GetType(), value.GetType()));
         }
      }

      public object Deserialize(SerializationReader reader, Type type)
      {
         if (type == m_FastSerializableObjectType)
         {
            // Activator.CreateInstance needs a public parameterless constructor on the type; the
            // new instance then fills itself from the reader.
            object value = Activator.CreateInstance(type);

            (value as IFastSerializableObject).DeserializeObjectData(reader);

            return value;
         }
         else
         {
            throw new InvalidOperationException(String.Format("{0} does not support Type: {1}", GetType(), type));
         }
      }
      #endregion

      /// <summary>
      /// Empty, so calling it on a surrogate registers nothing further.
      /// </summary>
      public void RegisterSerializationSurrogate() { }
   }
}
