/*
 * Filters an ItemsControl's default collection view by text typed into a given TextBox, and swaps
 * in a "nothing found" template while the view is empty. Typing restarts a 500 ms one-shot timer.
 * When the timer fires, or when the source collection changes, the ItemsSource is replaced or the
 * predicate changes, the last typed text is set as the view's Filter on the UI thread and the view
 * is refreshed. Items are matched by SearchPredicate when it is set, and otherwise by a
 * case-insensitive substring search in their ToString. The control's Template is recorded on each
 * ItemsSource change and restored when the view's current item changes while the view is not
 * empty.
 */
using Microsoft.Xaml.Behaviors;

using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace TorleTix.UI.Behaviors.ItemsControlBehaviors;

public class ItemsControlSearchFilterBehavior : Behavior<ItemsControl>
{
    /// <summary>
    /// Custom match taking the item and the filter text. Changing it after load re-filters with the
    /// last typed text.
    /// </summary>
    public static readonly DependencyProperty SearchPredicateProperty = DependencyProperty.Register("SearchPredicate", typeof(Func<object, string, bool>), typeof(ItemsControlSearchFilterBehavior), new PropertyMetadata(null, OnSearchPredicatePropertyChanged));
    /// <summary>
    /// Static, so one template is shared by all instances. It replaces the items view while the
    /// filtered view is empty.
    /// </summary>
    private static readonly ControlTemplate EMPTY_CONTROL_TEMPLATE = CreateEmptyControlTemplate();
    private DependencyPropertyDescriptor _itemsSourceDescriptor;
    private readonly TextBox _textBox;
    /// <summary>
    /// Template recorded before the empty template is swapped in, and put back once the view has
    /// items again.
    /// </summary>
    private ControlTemplate? _defaultControlTemplate;
    private ICollectionView? _collectionView;
    /// <summary>
    /// Source collection currently watched, kept so it can be unhooked when ItemsSource is replaced
    /// or on detach.
    /// </summary>
    private INotifyCollectionChanged _currentCollection;
    private Timer _filterTimer;
    /// <summary>
    /// Last typed text. It is null until the first change, and IsPassDefault treats null like empty
    /// text, so every item passes.
    /// </summary>
    private string _pendingText;

    public Func<object, string, bool> SearchPredicate
    {
        get => (Func<object, string, bool>)GetValue(SearchPredicateProperty);
        set => SetValue(SearchPredicateProperty, value);
    }

    private static void OnSearchPredicatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var behavior = (ItemsControlSearchFilterBehavior)d;
        if (behavior.AssociatedObject is null || !behavior.AssociatedObject.IsLoaded)
        {
            return;
        }
        // Runs on the thread pool. ApplyFilter marshals the work back to the UI thread with
        // Dispatcher.Invoke.
        Task.Run(() => behavior.ApplyFilter(behavior._pendingText));
    }

    /// <summary>
    /// The TextBox is fixed at construction. Its TextChanged is hooked on Loaded.
    /// </summary>
    public ItemsControlSearchFilterBehavior(TextBox textBox)
    {
        _textBox = textBox;
    }

    private static ControlTemplate CreateEmptyControlTemplate()
    {
        var textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
        textBlockFactory.SetValue(TextBlock.TextProperty, "*Ничего не найдено");
        textBlockFactory.SetValue(TextBlock.ForegroundProperty, Brushes.Gray);
        textBlockFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        textBlockFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        return new ControlTemplate() { VisualTree = textBlockFactory };
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        _itemsSourceDescriptor = DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(ItemsControl));
        // Both handlers run on each ItemsSource change. OnTemplateChanged records whatever
        // Template the control has at that moment.
        _itemsSourceDescriptor.AddValueChanged(AssociatedObject, OnTemplateChanged);
        _itemsSourceDescriptor.AddValueChanged(AssociatedObject, OnItemsSourceChanged);
        // Takes the view for an ItemsSource set before attach, or null when none is set.
        // CurrentChanged is hooked only in OnItemsSourceChanged.
        _collectionView = CollectionViewSource.GetDefaultView(AssociatedObject.ItemsSource);
        AssociatedObject.Loaded += OnLoaded;
        // AutoReset false makes this a one-shot debounce: each keystroke restarts the 500 ms wait.
        // Elapsed is raised on a thread-pool thread, not the UI thread.
        _filterTimer = new Timer(500) { AutoReset = false };
        _filterTimer.Elapsed += OnFilterTimerElapsed;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        _itemsSourceDescriptor.RemoveValueChanged(AssociatedObject, OnTemplateChanged);
        _itemsSourceDescriptor.RemoveValueChanged(AssociatedObject, OnItemsSourceChanged);
        AssociatedObject.Loaded -= OnLoaded;
        _textBox.TextChanged -= OnTextBoxTextChanged;
        if (_collectionView is not null)
            _collectionView.CurrentChanged -= OnCollectionViewCurrentChanged;
        UnsubscribeFromCollectionChanges();
        _filterTimer?.Dispose();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Removed first, so that a repeated Loaded keeps a single subscription.
        _textBox.TextChanged -= OnTextBoxTextChanged;
        _textBox.TextChanged += OnTextBoxTextChanged;
        // The first pass uses empty text, so all items show unless a SearchPredicate rejects them.
        ApplyFilter(string.Empty);
    }

    private void OnTemplateChanged(object? sender, EventArgs e)
    {
        // Ignores the empty template so the recorded one is never overwritten by it.
        if (AssociatedObject.Template is null || ReferenceEquals(EMPTY_CONTROL_TEMPLATE, AssociatedObject.Template))
        {
            return;
        }
        _defaultControlTemplate = AssociatedObject.Template;
    }

    private void OnItemsSourceChanged(object? sender, EventArgs e)
    {
        // Unhooks the old view before replacing it. The collection subscription is then redone for
        // the new source, so only one collection is watched at a time.
        if (_collectionView is not null)
            _collectionView.CurrentChanged -= OnCollectionViewCurrentChanged;
        if (AssociatedObject.ItemsSource is null)
            return;
        _collectionView = CollectionViewSource.GetDefaultView(AssociatedObject.ItemsSource);
        _collectionView.CurrentChanged += OnCollectionViewCurrentChanged;
        UnsubscribeFromCollectionChanges();
        SubscribeToCollectionChanges();
    }

    private void SubscribeToCollectionChanges()
    {
        // Only sources raising CollectionChanged are watched. Others still get the single filter
        // pass below.
        if (AssociatedObject.ItemsSource is INotifyCollectionChanged notifyCollectionChanged)
        {
            _currentCollection = notifyCollectionChanged;
            _currentCollection.CollectionChanged += OnCollectionChanged;
        }
        Task.Run(() => ApplyFilter(_pendingText));
    }

    private void UnsubscribeFromCollectionChanges()
    {
        if (_currentCollection is null)
        {
            return;
        }
        _currentCollection.CollectionChanged -= OnCollectionChanged;
        _currentCollection = null;
    }

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        Task.Run(() => ApplyFilter(_pendingText));
    }

    private void OnFilterTimerElapsed(object? sender, ElapsedEventArgs e)
    {
        Task.Run(() => ApplyFilter(_pendingText));
    }

    private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
    {
        var textBox = (TextBox)sender;
        // Only stores the text, and filtering waits for the timer. For example, typing "abc"
        // quickly restarts the timer three times and filters once, with "abc".
        _pendingText = textBox.Text;
        _filterTimer.Stop();
        _filterTimer.Start();
    }

    private void ApplyFilter(string filterText)
    {
        // Filter and Refresh work on a view owned by the UI thread. Invoke blocks the calling pool
        // thread until they finish.
        Dispatcher.Invoke(() =>
        {
            // Without an ItemsSource there is no view yet; the filter is applied when one is set.
            if (_collectionView is null)
                return;
            // filterText is captured, so the view keeps filtering by this text until the next
            // ApplyFilter.
            _collectionView.Filter = obj => IsPass(obj, filterText);
            _collectionView.Refresh();
        });
    }

    private void OnCollectionViewCurrentChanged(object? sender, EventArgs e)
    {
        // An empty view shows the shared empty template. Otherwise the recorded template is
        // restored.
        AssociatedObject.Template = _collectionView.IsEmpty is true ? EMPTY_CONTROL_TEMPLATE : _defaultControlTemplate;
    }

    /// <summary>
    /// When SearchPredicate is set, its result is used as it is. The default is used only when
    /// SearchPredicate is null.
    /// </summary>
    private bool IsPass(object? obj, string filterText) => SearchPredicate?.Invoke(obj, filterText) ?? IsPassDefault(obj, filterText);

    private bool IsPassDefault(object? obj, string filterText)
    {
        if (string.IsNullOrWhiteSpace(filterText))
        {
            return true;
        }
        // Case-insensitive substring test on ToString. For example, "ab" matches "Cabin" (found at
        // index 1) but not "Apple".
        return obj!.ToString()!.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
