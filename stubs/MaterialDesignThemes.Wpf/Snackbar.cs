// Stand-in for MaterialDesignThemes.Wpf.Snackbar (the package is not served here). It shows the current message of its MessageQueue; its template in
// Themes/Generic.xaml hides it while there is none.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf;

/// <summary>
/// A bar that shows the messages of a <see cref="SnackbarMessageQueue"/>.
/// </summary>
public class Snackbar : Control
{
    public static readonly DependencyProperty MessageQueueProperty =
        DependencyProperty.Register(nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar));

    static Snackbar()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(typeof(Snackbar)));
    }

    public SnackbarMessageQueue? MessageQueue
    {
        get => (SnackbarMessageQueue?)GetValue(MessageQueueProperty);
        set => SetValue(MessageQueueProperty, value);
    }
}
