namespace PellaLor.Common.Plugin.v1.Client.Filter
{
    /// <summary>
    /// A mail filter's settings.
    /// </summary>
    public interface IMailFilterSettings
    {
    }
}
