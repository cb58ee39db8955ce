using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// Declares the singleton interface.
    /// </summary>
    [ComVisible(false)]
    public interface ISingleton
        : IDisposable
    {
        /// <summary>
        /// Gets the dispose strategy.
        /// </summary>
        SingletonDisposeStrategyEnum DisposeStrategy
        {
            // Read-only, so the dispose strategy is fixed by the implementing class and cannot be
            // changed by the caller.
            get;
        }

    }
}
