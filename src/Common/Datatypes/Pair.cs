namespace PellaLor.Common.Datatypes
{
    using System;
    using System.Collections.Generic;
    using PellaLor.Common.IO.Serialization;
    using System.Runtime.Serialization;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Simple pair object ( A and B)
    /// </summary>
    /// <typeparam name="F"></typeparam>
    /// <typeparam name="S"></typeparam>
    [ComVisible(false)]
    [Serializable]
    public sealed class Pair<F, S> : FastSerializableObject, IEqualityComparer<IPair<F, S>>, IPair<F, S>
    {
        /// <summary>
        /// Fields are not readonly, because DeserializeObjectData assigns them after construction.
        /// </summary>
        private F _first;
        private S _second;
        /// <summary>
        /// The optional hash function is not serialized, so a deserialized pair falls back to the
        /// default hash.
        /// </summary>
        private readonly Func<Pair<F, S>, int> _hashCodeFunc;

        internal Pair() //for serialization
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Pair&lt;F, S&gt;"/> class.
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        /// <param name="hashCodeFunc">A function that can provide an alternative hash code</param>
        public Pair(F first, S second, Func<Pair<F, S>, int> hashCodeFunc = null)
        {
            this._first = first;
            this._second = second;
            this._hashCodeFunc = hashCodeFunc;
        }

        private Pair(SerializationInfo info, StreamingContext context) : base(info, context) //for remoting
        {
        }

        public override void SerializeObjectData(SerializationWriter writer)
        {
            writer.WriteObject(this._first);
            writer.WriteObject(this._second);
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            this._first = (F) reader.ReadObject();
            this._second = (S) reader.ReadObject();
        }

        #region IPair<TFirst,TSecond> Members

        /// <summary>
        /// Gets the first.
        /// </summary>
        /// <value>The first.</value>
        public F First
        {
            get { return this._first; }
        }

        /// <summary>
        /// Gets the second.
        /// </summary>
        /// <value>The second.</value>
        public S Second
        {
            get { return this._second; }
        }

        #endregion

        #region IEqualityComparer<object> Members

        #region IEqualityComparer<IPair<F,S>> Members

        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type IPair to compare.</param>
        /// <param name="y">The second object of type IPair to compare.</param>
        /// <returns>
        /// true if the specified objects are equal; otherwise, false.
        /// </returns>
        public bool Equals(IPair<F, S> x, IPair<F, S> y)
        {
            if (ReferenceEquals(null, x) || ReferenceEquals(null, y))
            {
                // Unlike the usual comparer contract, two nulls compare as not equal.
                return false;
            }
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            return x.Equals(y);
        }

        #endregion

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(Pair<F, S> other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Equals(other._first, this._first) && Equals(other._second, this._second);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        /// true if the specified object is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            Type type = obj.GetType();
            // The exact type must match; obj.GetType() never returns an interface type, so the
            // IPair check cannot succeed.
            if (type != typeof (Pair<F, S>) && type != typeof (IPair<F, S>))
            {
                return false;
            }
            return Equals(obj as Pair<F, S>);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current object.
        /// </returns>
        public override int GetHashCode()
        {
            // Multiplying by the prime 397 makes (a,b) and (b,a) hash differently. A null First or
            // Second hashes as 0.
            return this._hashCodeFunc == null ? (EqualityComparer<F>.Default.GetHashCode(this._first)*397) ^ EqualityComparer<S>.Default.GetHashCode(this._second) : this._hashCodeFunc(this);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        /// A 32-bit signed integer that is the hash code for this instance.
        /// </returns>
        public int GetHashCode(IPair<F, S> obj)
        {
            // Delegates to obj's own GetHashCode, so a custom hash function on obj is honored.
            return ((object) obj).GetHashCode();
        }

        #endregion
    }
}
