namespace PellaLor.Common.Plugin.v1.Client.Filter
{
    /// <summary>
    /// A mail filter's settings for one user.
    /// </summary>
    public interface IMailFilterUserSettings
    {
    }
}
