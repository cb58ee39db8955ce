using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Diagnostics
{
    /// <summary>
    /// A diagnostic log that is kept as a singleton.
    /// </summary>
    public interface IDiagnosticLog
    {
        SingletonDisposeStrategyEnum DisposeStrategy { get; }
    }
}
