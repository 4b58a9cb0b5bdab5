/*
 * Hooks a FrameworkElement's Loaded event and, each time it fires, executes the bound command if
 * the command says it can run. The handler is added in OnAttached and removed in OnDetaching, so a
 * detached behavior stops reacting.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace TorleTix.NordeRo.Views.Behaviors;

/// <summary>
/// Runs <see cref="Command"/> with <see cref="CommandParameter"/> each time the element is loaded,
/// so a view starts its view model's loading command from XAML.
/// </summary>
public sealed class LoadedCommandBehavior : Behavior<FrameworkElement>
{
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
        nameof(Command),
        typeof(ICommand),
        typeof(LoadedCommandBehavior));

    public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
        nameof(CommandParameter),
        typeof(object),
        typeof(LoadedCommandBehavior));

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.Loaded += OnLoaded;
    }

    protected override void OnDetaching()
    {
        AssociatedObject.Loaded -= OnLoaded;
        base.OnDetaching();
    }

    /// <summary>
    /// Loaded can fire again when the element re-enters the visual tree, so the command may run
    /// more than once. A null Command, or CanExecute returning false, skips it.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (Command?.CanExecute(CommandParameter) == true)
            Command.Execute(CommandParameter);
    }
}
