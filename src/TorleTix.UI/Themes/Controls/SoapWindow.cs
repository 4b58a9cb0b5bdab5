using System.Windows;
using TorleTix.UI.Themes.Controls.Base;

namespace TorleTix.UI.Themes.Controls;

/// <summary>
/// Главное окно приложения: рамка с заголовком, версией и кнопками окна, содержимое и диалоги
/// поверх него.
/// </summary>
/// <remarks>Its default style is the one keyed "TorleTixTheme.Windows.Soap" in Themes/Generic.xaml.</remarks>
public class SoapWindow : BaseHostWindow
{
    static SoapWindow()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
            typeof(SoapWindow), new FrameworkPropertyMetadata(typeof(SoapWindow)));
    }
}
