using System.Windows;
using System.Windows.Controls;
using TorleTix.NordeRo.ViewModels;
using TorleTix.UI.Commands.Base;

namespace TorleTix.NordeRo.Views;

public partial class NotificationCenterItemView : UserControl
{
    private ScrollContentPresenter? _scrollContentPresenter;
    private ScrollViewer? _scrollViewer;
    /// <summary>
    /// Stops the command from running again before the view model reports IsRead.
    /// </summary>
    private bool _markAsReadStarted;

    public NotificationCenterItemView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        IsVisibleChanged += OnIsVisibleChanged;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        _scrollViewer = FindAncestor<ScrollViewer>(this);
        _scrollContentPresenter = FindAncestor<ScrollContentPresenter>(this);

        if (_scrollViewer is not null)
            _scrollViewer.ScrollChanged += OnScrollChanged;

        // Deferred to Loaded priority so that layout has set RenderSize and positions before the
        // first check.
        Dispatcher.BeginInvoke(new Action(CheckVisibility), System.Windows.Threading.DispatcherPriority.Loaded);
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (_scrollViewer is not null)
        {
            _scrollViewer.ScrollChanged -= OnScrollChanged;
            _scrollViewer = null;
        }
        _scrollContentPresenter = null;
    }

    /// <summary>
    /// A hidden item that becomes visible raises no ScrollChanged, so check here too, once layout
    /// has placed it.
    /// </summary>
    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        Dispatcher.BeginInvoke(new Action(CheckVisibility), System.Windows.Threading.DispatcherPriority.Loaded);
    }

    private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        CheckVisibility();
    }

    private void CheckVisibility()
    {
        // An item that is not shown, or has no enclosing ScrollContentPresenter, is never marked
        // read.
        if (_markAsReadStarted || _scrollContentPresenter is null || !IsVisible)
            return;

        if (DataContext is not NotificationCenterItemViewModel vm || vm.IsRead)
            return;

        // Only an overlap with some area between the item's bounds in presenter coordinates and the
        // presenter's own area counts as in view; a zero-size item or presenter is not.
        var bounds = TransformToAncestor(_scrollContentPresenter).TransformBounds(new Rect(new Point(0, 0), RenderSize));
        var viewport = new Rect(new Point(0, 0), _scrollContentPresenter.RenderSize);

        bounds.Intersect(viewport);

        if (bounds.IsEmpty || bounds.Width == 0 || bounds.Height == 0)
            return;

        _markAsReadStarted = true;
        vm.MarkAsReadCommand.Execute(null);
    }

    private static T? FindAncestor<T>(DependencyObject element) where T : DependencyObject
    {
        var parent = System.Windows.Media.VisualTreeHelper.GetParent(element);
        while (parent is not null)
        {
            if (parent is T match)
                return match;
            parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
        }
        return null;
    }
}
