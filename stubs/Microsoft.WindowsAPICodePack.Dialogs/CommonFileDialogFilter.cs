// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogFilter (the WindowsAPICodePack
// package is not served here).
namespace Microsoft.WindowsAPICodePack.Dialogs;

/// <summary>
/// One file type entry of an open-file dialog.
/// </summary>
/// <param name="displayName">The text shown for the entry, e.g. "XML files".</param>
/// <param name="extensionList">Extensions separated by commas or semicolons, with or without "*." or
/// ".", e.g. "xml" or "ini, txt".</param>
public class CommonFileDialogFilter(string displayName, string extensionList)
{
    public string DisplayName { get; } = displayName;

    public IReadOnlyList<string> Extensions { get; } = extensionList
        .Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(extension => extension.TrimStart('*').TrimStart('.'))
        .ToList();

    /// <summary>
    /// The entry in the "name (*.a;*.b)|*.a;*.b" form that WPF's file dialogs read.
    /// </summary>
    internal string ToFilterString()
    {
        var patterns = string.Join(";", Extensions.Select(extension => $"*.{extension}"));
        return $"{DisplayName} ({patterns})|{patterns}";
    }
}
