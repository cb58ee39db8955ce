using System.Runtime.InteropServices;

namespace PellaLor.Common.IO
{
    /// <summary>
    ///     Contains information about an assembly.
    ///     Possibly the newest version of them.
    /// </summary>
    [ComVisible(false)]
    public sealed class AssemblyBindingRedirectInformation
    {
        /// <summary>
        /// Regex pattern matched against the requested assembly name.
        /// </summary>
        public readonly string AssemblySearchString;
        /// <summary>
        /// Full name of a found assembly; it is also used as a regex when looking for a loaded
        /// match.
        /// </summary>
        public readonly string AssemblyRedirectName;

        public AssemblyBindingRedirectInformation(string assemblySearchString, string assemblyRedirectName)
        {
            AssemblySearchString = assemblySearchString;
            AssemblyRedirectName = assemblyRedirectName;
        }
    }
}
