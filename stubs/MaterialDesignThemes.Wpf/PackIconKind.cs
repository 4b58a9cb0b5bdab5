// Stand-in for MaterialDesignThemes.Wpf.PackIconKind (the package is not served here). Only the icons the program uses.
namespace MaterialDesignThemes.Wpf;

/// <summary>
/// The icons a <see cref="PackIcon"/> can show.
/// </summary>
public enum PackIconKind
{
    Settings,
    SettingsAccountBox,
    Information,
    QuestionMark,
    AlertRemove,
    ErrorOutline,
}
