// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog (the WindowsAPICodePack
// package is not served here). It shows WPF's own OpenFileDialog, or OpenFolderDialog when
// IsFolderPicker is set.
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs;

/// <summary>
/// Lets the user pick an existing file or folder.
/// </summary>
public class CommonOpenFileDialog : IDisposable
{
    public string? Title { get; set; }

    public bool IsFolderPicker { get; set; }

    public bool Multiselect { get; set; }

    public bool EnsureFileExists { get; set; }

    public bool EnsurePathExists { get; set; }

    /// <summary>
    /// The name, or full path, the file-name box starts with.
    /// </summary>
    public string? DefaultFileName { get; set; }

    public Collection<CommonFileDialogFilter> Filters { get; } = [];

    /// <summary>
    /// The picked file or folder; the first one when several were picked.
    /// </summary>
    public string FileName { get; private set; } = string.Empty;

    public CommonFileDialogResult ShowDialog() => Show(null);

    public CommonFileDialogResult ShowDialog(Window owner) => Show(owner);

    private CommonFileDialogResult Show(Window? owner)
    {
        CommonItemDialog dialog;
        if (IsFolderPicker)
        {
            dialog = new OpenFolderDialog
            {
                Multiselect = Multiselect,
                FolderName = DefaultFileName ?? string.Empty,
            };
        }
        else
        {
            dialog = new OpenFileDialog
            {
                Multiselect = Multiselect,
                CheckFileExists = EnsureFileExists,
                CheckPathExists = EnsurePathExists,
                FileName = DefaultFileName ?? string.Empty,
                Filter = string.Join("|", Filters.Select(filter => filter.ToFilterString())),
            };
        }

        dialog.Title = Title;
        // The dialog opens in the folder of the default file when that folder exists.
        var directory = string.IsNullOrWhiteSpace(DefaultFileName) ? null : Path.GetDirectoryName(DefaultFileName);
        if (Directory.Exists(directory))
            dialog.InitialDirectory = directory;

        var isOk = (owner is null ? dialog.ShowDialog() : dialog.ShowDialog(owner)) == true;
        if (!isOk)
            return CommonFileDialogResult.Cancel;

        FileName = dialog switch
        {
            OpenFolderDialog folderDialog => folderDialog.FolderName,
            OpenFileDialog fileDialog => fileDialog.FileName,
            _ => string.Empty
        };
        return CommonFileDialogResult.Ok;
    }

    /// <summary>
    /// WPF's dialogs hold no native resources between calls, so there is nothing to release.
    /// </summary>
    public void Dispose()
    {
    }
}
