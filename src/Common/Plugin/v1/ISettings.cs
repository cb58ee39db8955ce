namespace PellaLor.Common.Plugin.v1
{
    /// <summary>
    /// A plug-in's settings object.
    /// </summary>
    public interface ISettings
    {
    }
}
