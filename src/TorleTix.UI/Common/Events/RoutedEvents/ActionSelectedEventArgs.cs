using System.Windows;
using TorleTix.UI.Common.Enums;

namespace TorleTix.UI.Common.Events.RoutedEvents
{
    /// <summary>
    /// Данные события выбора действия.
    /// </summary>
    /// <param name="routedEvent">The event being raised.</param>
    /// <param name="source">The element that raised it, e.g. the pressed button.</param>
    /// <param name="action">The action the user selected.</param>
    public class ActionSelectedEventArgs(RoutedEvent routedEvent, object source, ActionType action)
        : RoutedEventArgs(routedEvent, source)
    {
        /// <summary>
        /// The action the user selected.
        /// </summary>
        public ActionType Action { get; } = action;
    }
}
