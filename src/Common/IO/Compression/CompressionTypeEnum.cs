using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Compression
{
    /// <summary>
    /// Defines the compression types.
    /// </summary>
    [ComVisible(false)]
    public enum CompressionTypeEnum
        : byte
    {
        /// <summary>
        /// No compression (not implemented).
        /// Legacy: Do not change this value!
        /// </summary>
        None = 0,

        /// <summary>
        /// ZIP compression.
        /// Legacy: Do not change this value!
        /// </summary>
        Zip = 1,

        /// <summary>
        /// LZF compression.
        /// Legacy: Do not change this value!
        /// </summary>
        LZF = 2,

        /// <summary>
        /// LZMA compression.
        /// Legacy: Do not change this value!
        /// </summary>
        LZMA = 3,

        /// <summary>
        /// CAB compression.
        /// Legacy: Do not change this value!
        /// </summary>
        CAB = 4,

        /// <summary>
        /// Smaz (simple maybe string compression) compression.
        /// </summary>
        Smaz = 5,

        /// <summary>
        /// LZ4 compression.
        /// </summary>
        LZ4 = 6,

        /// <summary>
        /// TAR (ustar) compression.
        /// </summary>
        TAR = 7
    }
}
