namespace PellaLor.Common.IO {
    public static partial class Obfuscator {
        /// <summary>
        /// Key bytes, taken in turn from the start of the obfuscated range.
        /// </summary>
        private static readonly byte[] _key = new byte[] { 0x5A, 0xC3, 0x17, 0x8E, 0x2B, 0xF4, 0x61, 0x9D, 0x36, 0xE8, 0x0F, 0xB2, 0x74, 0x4D, 0xA9, 0xD0 };

        /// <summary>
        /// Method Obfuscates part of a buffer in place. Each byte is XORed with the key byte for its
        /// position and then has its position (mod 256), counted from offset, added.
        /// </summary>
        /// <param name="buffer">Buffer containing data to obfuscate.</param>
        /// <param name="offset">Offset of the first byte to obfuscate.</param>
        /// <param name="count">Number of bytes to obfuscate.</param>
        public static void Obfuscate(byte[] buffer, int offset, int count) {
            for (var i = 0; i < count; i++) {
                buffer[offset + i] = (byte)((buffer[offset + i] ^ _key[i % _key.Length]) + i);
            }
        }

        /// <summary>
        /// Deobfuscate part of a buffer in place; the exact inverse of <see cref="Obfuscate(byte[], int, int)"/>
        /// over the same range.
        /// </summary>
        /// <param name="buffer">Data buffer to deobfuscate.</param>
        /// <param name="offset">Offset of the first byte to deobfuscate.</param>
        /// <param name="count">Number of bytes to deobfuscate.</param>
        public static void DeObfuscate(byte[] buffer, int offset, int count) {
            for (var i = 0; i < count; i++) {
                buffer[offset + i] = (byte)((buffer[offset + i] - i) ^ _key[i % _key.Length]);
            }
        }
    }
}
