using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace PellaLor.Common
{
    /// <summary>
    ///     A more universal representation of an enum type.
    ///     Should encode the possibility to make it serializeable.
    /// </summary>
    /// <typeparam name="T">
    ///     Type name of enum value to encapsulate.
    /// </typeparam>
    [Serializable]
    [ComVisible(false)]
    public abstract class ExEnum<T> : ISerializable
    {
        protected readonly T _value;
        public readonly string Description;

        /// <summary>
        ///     Constructs new instance.
        /// </summary>
        /// <param name="value">Value to encapsulate.</param>
        /// <param name="description">Description of the value.</param>
        protected ExEnum(T value, string description)
        {
            _value = value;
            Description = description;
        }

        /// <summary>
        ///     Constructs new instance.
        /// </summary>
        /// <param name="info">SerializationInfo info.</param>
        /// <param name="context">SerializationInfo context.</param>
        protected ExEnum(SerializationInfo info, StreamingContext context)
        {
            // Only the value is restored; Description is not serialized and is null on a
            // deserialized instance, so ToString returns null there.
            _value = (T) info.GetValue("v", typeof (T));
        }

        /// <summary>
        ///     Gets object data for serialization.
        /// </summary>
        /// <param name="info">Info instance to populate.</param>
        /// <param name="context">Serialization context.</param>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("v", _value);
        }

        /// <summary>
        ///     Gets the associated value.
        /// </summary>
        public T Value
        {
            get { return _value; }
        }

        public override string ToString()
        {
            return Description;
        }

        /// <summary>
        ///     Compare with obj according to associated value.
        /// </summary>
        /// <param name="obj">Object to compare with.</param>
        /// <returns>True if the object is equal to the value encapsulated.</returns>
        public override bool Equals(object obj)
        {
            // Any ExEnum<T> with an equal Value is equal, even when the two are different
            // subclasses.
            var a = obj as ExEnum<T>;
            if (a == null)
                return false;
            return a == this;
        }

        /// <summary>
        ///     Gets a hash code for the value.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            // Hashes by Value to agree with Equals; a null Value of a reference type throws here.
            return Value.GetHashCode();
        }

        /// <summary>
        ///     We need to override and use the associated Value's
        ///     equality operator!
        /// </summary>
        public static bool operator ==(ExEnum<T> a, ExEnum<T> b)
        {
            // Reference check first makes two null operands equal and avoids calling Value.Equals
            // on the same object.
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (((object) a == null) || ((object) b == null))
            {
                return false;
            }
            // Throws if a.Value is a null reference, because Equals is called on it.
            return a.Value.Equals(b.Value);
        }

        /// <summary>
        ///     Counterpart of the equality operator.
        /// </summary>
        public static bool operator !=(ExEnum<T> a, ExEnum<T> b)
        {
            return !(a == b);
        }
    }
}
