namespace PellaLor.Common.Data
{
    /// <summary>
    /// Marks a Settings class whose fields are serialized automatically.
    /// </summary>
    public interface IAutomateSerialization
    {
    }
}
