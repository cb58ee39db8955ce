/*
 * Wraps a 16-byte hash as a value-type key for the Bayesian word tables, giving it a byte-wise
 * ordering, value equality, a hash code and a fixed 16-byte binary form. Serialize and Deserialize
 * move exactly 16 raw bytes, and every comparison or hash reads bytes 0 through 15, so each
 * instance must hold a non-null array of at least that length. The struct also implements
 * IEqualityComparer over itself, and those comparer methods ignore the instance they are called
 * on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Algorithms.Bayesian
{
    [System.Runtime.InteropServices.ComVisible(false)]
    internal struct WordKey : IComparable<WordKey>, IEqualityComparer<WordKey>
    {
        /// <summary>
        /// The only state. A default(WordKey) leaves it null, and CompareTo or GetHashCode on such
        /// a value throws NullReferenceException.
        /// </summary>
        private readonly byte[] _wordHash;
        private static readonly Encoding _encoding = Encoding.UTF8;

        /// <summary>
        /// Private, so instances come only from Deserialize; the array is stored as given, not
        /// copied.
        /// </summary>
        private WordKey(byte[] wordHash)
        {
            _wordHash = wordHash;
        }

        #region IComparable<WordKey> Members

        /// <summary>
        /// Compares bytes 0 to 15 in order and returns the first non-zero byte comparison. For
        /// example, if byte 0 matches and byte 1 is 0x05 against 0x09, the result is negative and
        /// bytes 2 to 15 are never read. It returns 0 only when all 16 bytes match.
        /// </summary>
        public int CompareTo(WordKey other)
        {
            int hashCompareresult = _wordHash[0].CompareTo(other._wordHash[0]);
            if (hashCompareresult == 0)
            {
                hashCompareresult = _wordHash[1].CompareTo(other._wordHash[1]);
            }
            else
            {
                return hashCompareresult;
            }
            if (hashCompareresult == 0)
            {
                hashCompareresult = _wordHash[2].CompareTo(other._wordHash[2]);
            }
            else
            {
                return hashCompareresult;
            }
            if (hashCompareresult == 0)
            {
                hashCompareresult = _wordHash[3].CompareTo(other._wordHash[3]);
            }
            else
            {
                return hashCompareresult;
            }
            if (hashCompareresult == 0)
            {
                hashCompareresult = _wordHash[4].CompareTo(other._wordHash[4]);
            }
            else
            {
                return hashCompareresult;
            }
            if (hashCompareresult == 0)
            {
                hashCompareresult = _wordHash[5].CompareTo(other._wordHash[5]);
            }
            else
            {
                return hashCompareresult;
            }
            if (hashCompareresult == 0)
            {
                hashCompareresult = _wordHash[6].CompareTo(other._wordHash[6]);
            }
            else
            {
                return hashCompareresult;
            }
            if (hashCompareresult == 0)
            {
                hashCompareresult = _wordHash[7].CompareTo(other._wordHash[7]);
            }
            else
            {
                return hashCompareresult;
            }
            if (hashCompareresult == 0)
            {
                hashCompareresult = _wordHash[8].CompareTo(other._wordHash[8]);
            }
            else
            {
                return hashCompareresult;
            }
            if (hashCompareresult == 0)
            {
                hashCompareresult = _wordHash[9].CompareTo(other._wordHash[9]);
            }
            else
            {
                return hashCompareresult;
            }
            if (hashCompareresult == 0)
            {
                hashCompareresult = _wordHash[10].CompareTo(other._wordHash[10]);
            }
            else
            {
                return hashCompareresult;
            }
            if (hashCompareresult == 0)
            {
                hashCompareresult = _wordHash[11].CompareTo(other._wordHash[11]);
            }
            else
            {
                return hashCompareresult;
            }
            if (hashCompareresult == 0)
            {
                hashCompareresult = _wordHash[12].CompareTo(other._wordHash[12]);
            }
            else
            {
                return hashCompareresult;
            }
            if (hashCompareresult == 0)
            {
                hashCompareresult = _wordHash[13].CompareTo(other._wordHash[13]);
            }
            else
            {
                return hashCompareresult;
            }
            if (hashCompareresult == 0)
            {
                hashCompareresult = _wordHash[14].CompareTo(other._wordHash[14]);
            }
            else
            {
                return hashCompareresult;
            }
            if (hashCompareresult == 0)
            {
                hashCompareresult = _wordHash[15].CompareTo(other._wordHash[15]);
            }
            else
            {
                return hashCompareresult;
            }
            return 0;
        }

        #endregion

        internal void Serialize(SerializationWriter writer)
        {
            // Writes bytes 0 to 15 only; any bytes past the sixteenth in the array are not
            // persisted.
            writer.WriteBytesDirect(_wordHash, 0, 16);
        }

        internal static WordKey Deserialize(SerializationReaderProxy reader)
        {
            // Reads the next 16 bytes of the stream and must stay in step with Serialize.
            return new WordKey(reader.ReadBytesDirect(16));
        }

        #region IEqualityComparer<WordKey> Members

        /// <summary>
        /// Comparer form: compares x with y through the instance Equals and does not use this
        /// instance.
        /// </summary>
        public bool Equals(WordKey x, WordKey y)
        {
            return x.Equals(y);
        }

        /// <summary>
        /// WordKey does not declare IEquatable, so Dictionary's default comparer comes through
        /// here. Any argument that is not a WordKey, including null, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is WordKey)
                return Equals((WordKey)obj);
            return false;
        }

        public bool Equals(WordKey other)
        {
            // Equality is delegated to Functions.BlockCompare on the two hash arrays.
            return Functions.BlockCompare(_wordHash, other._wordHash);
        }

        public int GetHashCode(WordKey obj)
        {
            return obj.GetHashCode();
        }

        /// <summary>
        /// Mixes in bytes 0 to 15 by multiplying the running result by 397 and then xoring the next
        /// byte. A byte's hash code is its value, so bytes 0x01 then 0x02 give (1*397)^2 = 399
        /// before byte 2 is mixed in. unchecked lets the multiply wrap on overflow instead of
        /// throwing in checked builds.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int result = _wordHash[0].GetHashCode();
                result = (result*397) ^ _wordHash[1].GetHashCode();
                result = (result*397) ^ _wordHash[2].GetHashCode();
                result = (result*397) ^ _wordHash[3].GetHashCode();
                result = (result*397) ^ _wordHash[4].GetHashCode();
                result = (result*397) ^ _wordHash[5].GetHashCode();
                result = (result*397) ^ _wordHash[6].GetHashCode();
                result = (result*397) ^ _wordHash[7].GetHashCode();
                result = (result*397) ^ _wordHash[8].GetHashCode();
                result = (result*397) ^ _wordHash[9].GetHashCode();
                result = (result*397) ^ _wordHash[10].GetHashCode();
                result = (result*397) ^ _wordHash[11].GetHashCode();
                result = (result*397) ^ _wordHash[12].GetHashCode();
                result = (result*397) ^ _wordHash[13].GetHashCode();
                result = (result*397) ^ _wordHash[14].GetHashCode();
                result = (result*397) ^ _wordHash[15].GetHashCode();
                return result;
            }
        }

        #endregion
    }
}
