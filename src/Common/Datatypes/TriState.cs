using System.Runtime.InteropServices;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// Defines a helper enumerator that represents tri-state value.
    /// </summary>
    [ComVisible(false)]
    public enum TriState : sbyte
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// False
        /// </summary>
        False = 0,

        /// <summary>
        /// True
        /// </summary>
        True = 1
    }
}
