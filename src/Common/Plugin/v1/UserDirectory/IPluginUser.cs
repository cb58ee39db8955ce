namespace PellaLor.Common.Plugin.v1.UserDirectory
{
    /// <summary>
    /// The user a plug-in works for.
    /// </summary>
    public interface IPluginUser
    {
    }
}
