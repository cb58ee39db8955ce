using System;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// Counts the holders of a shared object; disposing releases the holder's reference.
    /// </summary>
    public interface IReferenceCounter : IDisposable
    {
        long ReferenceCount { get; }
        long AddReference();
        long ReleaseReference();
    }
}
