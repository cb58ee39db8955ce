namespace PellaLor.Common.Plugin.v1.Client.Filter
{
    /// <summary>
    /// The state a filter starts in. AllAllow is state 1, "don't receive the selected", which with
    /// nothing selected lets every mail through.
    /// </summary>
    public enum MailFilterState : byte
    {
        AllAllow = 1
    }
}
