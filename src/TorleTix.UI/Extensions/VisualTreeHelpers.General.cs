using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Xaml.Behaviors;

namespace TorleTix.UI.Extensions;

public static partial class VisualTreeHelpers
{
    #region GetVisualChild

    /// <summary>
    /// The first visual descendant of type <typeparamref name="T"/>, depth-first, or null: the
    /// search of the older <see cref="GetFirstVisualChild{T}(DependencyObject)"/> under the name
    /// callers use.
    /// </summary>
    public static T? GetVisualChild<T>(this DependencyObject dependencyObject)
        where T : DependencyObject
#pragma warning disable CS0612
        => GetFirstVisualChild<T>(dependencyObject);
#pragma warning restore CS0612

    #endregion

    #region Safe subscriptions

    /// <summary>
    /// Subscribes <paramref name="handler"/> to Click; does nothing when the button is null.
    /// </summary>
    public static void SubscribeToClickSafe(this Button? button, RoutedEventHandler handler)
    {
        if (button is not null)
            button.Click += handler;
    }

    /// <summary>
    /// Unsubscribes <paramref name="handler"/> from Click; does nothing when the button is null.
    /// </summary>
    public static void UnsubscribeFromClickSafe(this Button? button, RoutedEventHandler handler)
    {
        if (button is not null)
            button.Click -= handler;
    }

    /// <summary>
    /// Calls <paramref name="handler"/> whenever the button's Visibility changes; does nothing when
    /// the button or the descriptor is null.
    /// </summary>
    public static void SubscribeToVisibilitySafe(this Button? button, DependencyPropertyDescriptor? descriptor, EventHandler handler)
    {
        if (button is not null)
            descriptor?.AddValueChanged(button, handler);
    }

    /// <summary>
    /// Stops the calls set up by <see cref="SubscribeToVisibilitySafe"/>; does nothing when the
    /// button is null. A null descriptor stands for Button's Visibility descriptor, which is shared,
    /// so the handler is removed either way.
    /// </summary>
    public static void UnsubscribeFromVisibilitySafe(this Button? button, DependencyPropertyDescriptor? descriptor, EventHandler handler)
    {
        if (button is null)
            return;

        descriptor ??= DependencyPropertyDescriptor.FromProperty(UIElement.VisibilityProperty, typeof(Button));
        descriptor.RemoveValueChanged(button, handler);
    }

    #endregion

    #region Behaviors

    /// <summary>
    /// The first behavior of type <typeparamref name="T"/> attached to the object, or null.
    /// </summary>
    public static T? GetBehavior<T>(this DependencyObject dependencyObject)
        where T : Behavior =>
        Interaction.GetBehaviors(dependencyObject).OfType<T>().FirstOrDefault();

    /// <summary>
    /// Attaches a new <typeparamref name="T"/> to the object and returns it.
    /// </summary>
    public static T AddBehavior<T>(this DependencyObject dependencyObject)
        where T : Behavior, new()
    {
        var behavior = new T();
        Interaction.GetBehaviors(dependencyObject).Add(behavior);
        return behavior;
    }

    /// <summary>
    /// Detaches <paramref name="behavior"/> from the object.
    /// </summary>
    public static void RemoveBehavior<T>(this DependencyObject dependencyObject, T behavior)
        where T : Behavior =>
        Interaction.GetBehaviors(dependencyObject).Remove(behavior);

    #endregion

    #region Collections

    public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source) => new(source);

    public static ReadOnlyObservableCollection<T> ToReadOnlyObservableCollection<T>(this IEnumerable<T> source) =>
        new(new ObservableCollection<T>(source));

    #endregion

    #region Objects

    /// <summary>
    /// The value at a dotted property path such as "Group.Name"; the object itself for an empty
    /// path, and null when a step is null or has no such property.
    /// </summary>
    public static object? GetNestedPropertyValue(this object? obj, string? path)
    {
        if (string.IsNullOrEmpty(path))
            return obj;

        var value = obj;
        foreach (var name in path.Split('.'))
        {
            // TypeDescriptor also sees the properties that view models add at run time.
            value = value is null ? null : TypeDescriptor.GetProperties(value)[name]?.GetValue(value);
            if (value is null)
                return null;
        }

        return value;
    }

    #endregion

    #region Exceptions

    /// <summary>
    /// The stack trace of the exception followed by each inner exception's type, message and stack
    /// trace.
    /// </summary>
    public static string GetFormatted(this Exception exception)
    {
        var builder = new StringBuilder();
        for (var current = exception; current is not null; current = current.InnerException)
        {
            if (!ReferenceEquals(current, exception))
                builder.AppendLine().AppendLine().AppendLine($"---> {current.GetType().Name}: {current.Message}");

            builder.Append(current.StackTrace?.Trim());
        }

        return builder.ToString();
    }

    #endregion
}
