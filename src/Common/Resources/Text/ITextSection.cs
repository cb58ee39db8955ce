namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// Marks a class that serves the texts of one section of the language files.
    /// </summary>
    public interface ITextSection
    {
    }
}
