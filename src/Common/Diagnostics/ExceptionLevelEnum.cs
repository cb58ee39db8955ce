using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Diagnostics
{
    /// <summary>
    /// Defines the <see cref="Exception"/> level.
    /// </summary>
    [ComVisible(false)]
    public enum ExceptionLevelEnum : uint
    {
        /// <summary>
        /// Dummy
        /// </summary>
        Any = 0,

        /// <summary>
        /// Only verbose output
        /// </summary>
        Verbose = 1,

        /// <summary>
        /// Most output
        /// </summary>
        Medium = 2,

        /// <summary>
        /// Only important output
        /// </summary>
        Important = 3,

        /// <summary>
        /// Only fatal output
        /// </summary>
        Fatal = 4
    }
}
