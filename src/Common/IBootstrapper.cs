using System.Runtime.InteropServices;

namespace PellaLor.Common
{
    /// <summary>
    /// Declares a bootstrapper.
    /// </summary>
    [ComVisible(false)]
    public interface IBootstrapper
    {
        /// <summary>
        /// Runs the bootstrapper.
        /// </summary>
        void RunBootstrapper();
    }
}
