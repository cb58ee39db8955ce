namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// Two values held together.
    /// </summary>
    public interface IPair<F, S>
    {
        F First { get; }
        S Second { get; }
    }
}
