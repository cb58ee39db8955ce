/*
 * Lets a subclass take part in standard .NET serialization by packing all its state into one byte
 * array. GetObjectData has the subclass write itself through a SerializationWriter and stores the
 * bytes under the key "_". The protected deserialization constructor reads that key back into a
 * SerializationReader and passes it to DeserializeObjectData. Both abstract methods must therefore
 * read and write fields in the same order.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace PellaLor.Common.IO.Serialization
{
   [Serializable]
   [ComVisible(false)]
   public abstract class FastSerializableObject : IFastSerializableObject, ISerializable
   {
      protected FastSerializableObject() { }
      
      protected FastSerializableObject(SerializationInfo info, StreamingContext context)
      {
         SerializationReader reader = null;
         try
         {
            reader = new SerializationReader(info.GetValue("_", typeof(byte[])) as byte[]);           

            DeserializeObjectData(reader);
         }
         finally
         {
            // The reader is closed even when DeserializeObjectData throws.
            if (reader != null)
            {
               reader.Close();
               reader = null;
            }
         }
      }

      #region ISerializable Members

      public void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         using (SerializationWriter writer = new SerializationWriter(1024))
         {
            SerializeObjectData(writer);

            info.AddValue("_", writer.ToArray());
         }
      }

      #endregion

      #region IFastSerializableObject Members
      public abstract void SerializeObjectData(SerializationWriter writer);

      public abstract void DeserializeObjectData(SerializationReader reader);
      #endregion

      /// <summary>
      /// The surrogate is built for the concrete runtime type, not for this base class.
      /// </summary>
      public virtual void RegisterSerializationSurrogate()
      {
         SerializationWriter.TypeSurrogates.Add(new FastSerializableObjectFastSerializationTypeSurrogate(GetType()));
      }
   }
}
