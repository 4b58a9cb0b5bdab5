// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult (the WindowsAPICodePack
// package is not served here).
namespace Microsoft.WindowsAPICodePack.Dialogs;

/// <summary>
/// How a common file dialog was closed.
/// </summary>
public enum CommonFileDialogResult
{
    None = 0,
    Ok = 1,
    Cancel = 2,
}
