using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO
{
    /// <summary>
    /// Defines the logging interface.
    /// </summary>
    [ComVisible(false)]
    public interface ILogger
        : IDisposable
    {
        /// <summary>
        /// Logs the specified data.
        /// </summary>
        /// <param name="line">Specifies the line to be written into the log.</param>
        void LogData(string line);
    }
}
