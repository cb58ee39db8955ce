// Stand-in for the Outlook object model's enums (namespace Outlook, as Add-in Express names the Outlook interop; no
// Outlook here): the values the add-in uses.
namespace Outlook {
    public enum OlBodyFormat {
        olFormatUnspecified = 0,
        olFormatPlain = 1,
        olFormatHTML = 2,
        olFormatRichText = 3
    }

    public enum OlInspectorClose {
        olSave = 0,
        olDiscard = 1,
        olPromptForSave = 2
    }
}
