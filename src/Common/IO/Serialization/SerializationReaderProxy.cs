using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization
{
    /// <summary>
    /// Wraps a SerializationReader so fields appended to the format later can be read from older,
    /// shorter data: each defaulted read checks for end of stream first and returns the caller's
    /// fallback instead of reading.
    /// </summary>
    [ComVisible(false)]
    public sealed class SerializationReaderProxy
    {
        private readonly SerializationReader _reader;

        public SerializationReaderProxy(SerializationReader reader)
        {
            this._reader = reader;
        }

        #region Properties

        /// <summary>
        /// True only when no bytes remain; a partly filled value still reaches the underlying
        /// reader.
        /// </summary>
        private bool EOF
        {
            get { return this._reader.BytesRemaining == 0; }
        }

        #endregion

        #region Read... methods

        public bool ReadBoolean(bool defaultValue)
        {
            return EOF ? defaultValue : this._reader.ReadBoolean();
        }

        /// <summary>
        /// Has no fallback, so reading here at end of stream is left to the underlying reader.
        /// </summary>
        public byte ReadByte()
        {
            return this._reader.ReadByte();
        }

        public byte ReadByte(byte defaultValue)
        {
            return EOF ? defaultValue : this._reader.ReadByte();
        }

        public int ReadInt32(int defaultValue)
        {
            return EOF ? defaultValue : this._reader.ReadInt32();
        }

        public String ReadString(String defaultValue)
        {
            return EOF ? defaultValue : this._reader.ReadString();
        }

        /// <summary>
        /// Reads the bytes directly.
        /// </summary>
        /// <param name="count">The count.</param>
        /// <remarks>
        /// At the moment no way to tell if the end is reached and no default value
        /// </remarks>
        public byte[] ReadBytesDirect(int count)
        {
            return _reader.ReadBytesDirect(count);
        }

        public Guid ReadGuid(Guid defaultValue)
        {
            return EOF ? defaultValue : this._reader.ReadGuid();
        }

        /// <summary>
        /// No end-of-stream check, unlike the defaulted reads.
        /// </summary>
        public Object ReadObject()
        {
            return this._reader.ReadObject();
        }

        /// <summary>
        /// The fallback is returned as given, not copied, so callers sharing one dictionary
        /// instance will see each other's changes.
        /// </summary>
        public Dictionary<K, V> ReadDictionary<K, V>(Dictionary<K, V> defaultValue)
        {
            return EOF ? defaultValue : this._reader.ReadDictionary<K, V>();
        }

        /// <summary>
        /// Reads a string array.
        /// </summary>
        /// <returns>The read string array</returns>
        public String[] ReadStringArray(String[] defaultValue)
        {
            // A non-empty stream always goes to the underlying reader, so the fallback is used
            // only at end of stream.
            return EOF ? defaultValue : this._reader.ReadStringArray();
        }

        /// <summary>
        /// Reads an integer array.
        /// </summary>
        /// <returns>The read integer array</returns>
        public Int32[] ReadInt32Array(Int32[] defaultValue)
        {
            return EOF ? defaultValue : this._reader.ReadInt32Array();
        }

        /// <summary>
        /// Reads an unsigned integer array.
        /// </summary>
        /// <returns>The read unsigned integer array</returns>
        [CLSCompliant(false)]
        public UInt32[] ReadUInt32Array(UInt32[] defaultValue)
        {
            return EOF ? defaultValue : this._reader.ReadUInt32Array();
        }

        #endregion
    }
}
