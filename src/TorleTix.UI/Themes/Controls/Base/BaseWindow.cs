using System.Windows;
using System.Windows.Input;

namespace TorleTix.UI.Themes.Controls.Base
{
    /// <summary>
    /// Окно с собственной рамкой: заголовок и кнопки окна рисует его шаблон.
    /// </summary>
    /// <remarks>The style gives it a WindowChrome, which keeps dragging by the title bar and resizing
    /// by the edges; the template's buttons use the <see cref="SystemCommands"/> commands handled
    /// here.</remarks>
    public abstract class BaseWindow : Window
    {
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(BaseWindow),
                new PropertyMetadata(default(CornerRadius)));

        /// <summary>
        /// The rounding of the window's border.
        /// </summary>
        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        protected BaseWindow()
        {
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, (_, _) => SystemCommands.CloseWindow(this)));
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, (_, _) => SystemCommands.MinimizeWindow(this)));
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, (_, _) =>
            {
                // One button toggles between maximized and normal.
                if (WindowState == WindowState.Maximized)
                    SystemCommands.RestoreWindow(this);
                else
                    SystemCommands.MaximizeWindow(this);
            }));
        }
    }
}
