namespace PellaLor.Common.IO {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Obfuscates and deobfuscates data buffers.
    /// </summary>
    [ComVisible(false)]
    public static partial class Obfuscator {
        /// <summary>
        /// Deobfuscate data.
        /// </summary>
        /// <param name="buffer">Data buffer to deobfuscate.</param>
        public static void DeObfuscate(byte[] buffer) => Obfuscator.DeObfuscate(buffer, 0, buffer.Length);

        /// <summary>
        /// Method Obfuscates of a buffer.
        /// </summary>
        /// <param name="buffer">Buffer containing data to obfuscate.</param>
        public static void Obfuscate(byte[] buffer) => Obfuscator.Obfuscate(buffer, 0, buffer.Length);
    }
}
