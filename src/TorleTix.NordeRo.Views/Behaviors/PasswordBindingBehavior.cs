using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace TorleTix.NordeRo.Views.Behaviors;

/// <summary>
/// Makes the text of a PasswordBox bindable: PasswordBox.Password is not a dependency property,
/// so <see cref="Password"/> mirrors it both ways.
/// </summary>
public sealed class PasswordBindingBehavior : Behavior<PasswordBox>
{
    public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
        nameof(Password),
        typeof(string),
        typeof(PasswordBindingBehavior),
        new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordPropertyChanged));

    public string Password
    {
        get => (string)GetValue(PasswordProperty);
        set => SetValue(PasswordProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.Password = Password ?? string.Empty;
        AssociatedObject.PasswordChanged += OnPasswordChanged;
    }

    protected override void OnDetaching()
    {
        AssociatedObject.PasswordChanged -= OnPasswordChanged;
        base.OnDetaching();
    }

    private void OnPasswordChanged(object sender, RoutedEventArgs e) =>
        SetCurrentValue(PasswordProperty, AssociatedObject.Password);

    /// <summary>
    /// A value set from the source, such as a password cleared after a sign-in attempt, is copied
    /// into the box; the comparison stops the echo of the box's own change.
    /// </summary>
    private static void OnPasswordPropertyChanged(DependencyObject owner, DependencyPropertyChangedEventArgs e)
    {
        var behavior = (PasswordBindingBehavior)owner;
        var password = (string?)e.NewValue ?? string.Empty;
        if (behavior.AssociatedObject is { } box && box.Password != password)
            box.Password = password;
    }
}
