namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// Marks a text section of the Outlook toolbar.
    /// </summary>
    public interface IOutlookTextSection
    {
    }
}
