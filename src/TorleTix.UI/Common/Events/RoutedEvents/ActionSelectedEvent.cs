namespace TorleTix.UI.Common.Events.RoutedEvents
{
    /// <summary>
    /// Делегат для события действия.
    /// </summary>
    public delegate void ActionSelectedEventHandler(object sender, ActionSelectedEventArgs e);
}
