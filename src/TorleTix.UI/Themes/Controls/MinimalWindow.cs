using System.Windows;
using TorleTix.UI.Themes.Controls.Base;

namespace TorleTix.UI.Themes.Controls;

/// <summary>
/// Окно-диалог с заголовком и кнопками сверния,
/// разворачивания и закрытия.
/// </summary>
/// <remarks>
/// Может содержать без ограниченное количество контента.
/// </remarks>
public class MinimalWindow : BaseWindow
{
    #region Fields

    public static readonly DependencyProperty IsHideTopBarProperty =
        DependencyProperty.Register(nameof(IsHideTopBar),
            typeof(bool), typeof(MinimalWindow));

    public bool IsHideTopBar
    {
        get => (bool)GetValue(IsHideTopBarProperty);
        set => SetValue(IsHideTopBarProperty, value);
    }

    #endregion

    static MinimalWindow()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
            typeof(MinimalWindow), new FrameworkPropertyMetadata(typeof(MinimalWindow)));
    }

    /// <summary>
    /// The style is looked up by the MinimalWindow type key and assigned explicitly. FindResource
    /// throws if no such resource is reachable.
    /// </summary>
    public MinimalWindow()
    {
        Style = (Style)FindResource(typeof(MinimalWindow));
    }
}
