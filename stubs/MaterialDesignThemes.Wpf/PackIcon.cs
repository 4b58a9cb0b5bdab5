// Stand-in for MaterialDesignThemes.Wpf.PackIcon (the package is not served here). The real control draws vector paths; this one shows a Unicode symbol
// for each kind, in the control's Foreground and FontSize.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf;

/// <summary>
/// Shows the icon named by <see cref="Kind"/>.
/// </summary>
public class PackIcon : Control
{
    public static readonly DependencyProperty KindProperty =
        DependencyProperty.Register(nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
            new PropertyMetadata(default(PackIconKind), (d, e) => ((PackIcon)d).Glyph = GetGlyph((PackIconKind)e.NewValue)));

    private static readonly DependencyPropertyKey GlyphPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(Glyph), typeof(string), typeof(PackIcon),
            new PropertyMetadata(GetGlyph(default)));

    public static readonly DependencyProperty GlyphProperty = GlyphPropertyKey.DependencyProperty;

    static PackIcon()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
    }

    public PackIconKind Kind
    {
        get => (PackIconKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    /// <summary>
    /// The symbol the template shows for <see cref="Kind"/>.
    /// </summary>
    public string Glyph
    {
        get => (string)GetValue(GlyphProperty);
        private set => SetValue(GlyphPropertyKey, value);
    }

    private static string GetGlyph(PackIconKind kind) => kind switch
    {
        PackIconKind.Settings => "\u2699",
        PackIconKind.SettingsAccountBox => "\u2699",
        PackIconKind.Information => "\u2139",
        PackIconKind.QuestionMark => "?",
        PackIconKind.AlertRemove => "\u26A0",
        PackIconKind.ErrorOutline => "\u2716",
        _ => string.Empty
    };
}
