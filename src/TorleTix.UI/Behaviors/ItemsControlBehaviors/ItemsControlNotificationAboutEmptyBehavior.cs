/*
 * Shows a placeholder over an ItemsControl's items area whenever its items are not reported
 * visible. On load, it finds the control's ItemsPresenter, wraps it in a named Grid when no such
 * grid is found, and adds a ContentPresenter holding the bound Content or a default faded text. It
 * then listens to each generated item container's IsVisibleChanged and to the container
 * generator's item and status changes. Each of these queues a re-check through the dispatcher.
 * Container subscriptions follow the presenter's Loaded and Unloaded, and presenter subscriptions
 * follow the control's Loaded and Unloaded.
 */
using static TorleTix.UI.Constants;

using TorleTix.UI.Extensions;

using Microsoft.Xaml.Behaviors;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TorleTix.UI.Behaviors.ItemsControlBehaviors;

public class ItemsControlNotificationAboutEmptyBehavior : Behavior<ItemsControl>
{
    /// <summary>
    /// Placeholder content. When it is null, a faded, centred text block is used instead.
    /// </summary>
    public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ItemsControlNotificationAboutEmptyBehavior), new PropertyMetadata(null));
    private const string CONTENT_GRID_NAME = "PART_ContentGrid";
    private const string CONTENT_NAME = "PART_Content";
    /// <summary>
    /// Set on the control's Loaded and cleared on Unloaded. Generator events are ignored while it
    /// is null or not loaded.
    /// </summary>
    private ItemsPresenter? _itemsPresenter;
    /// <summary>
    /// Created by ExtendTemplate. It stays null when no ItemsPresenter was found, which makes
    /// UpdateContentPresenterVisibility do nothing.
    /// </summary>
    private ContentPresenter? _contentPresenter;

    public object Content
    {
        get => GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.Loaded += OnLoaded;
        AssociatedObject.Unloaded += OnUnloaded;
        AssociatedObject.ItemContainerGenerator.ItemsChanged += OnGeneratorItemsChanged;
        AssociatedObject.ItemContainerGenerator.StatusChanged += OnItemContainerGeneratorStatusChanged;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        UnsubscribeToItemContainersVisibility();
        // Reuses the unload cleanup so the presenter handlers are removed even when the control is
        // detached without unloading.
        OnUnloaded(AssociatedObject, new RoutedEventArgs());
        AssociatedObject.Loaded -= OnLoaded;
        AssociatedObject.Unloaded -= OnUnloaded;
        AssociatedObject.ItemContainerGenerator.ItemsChanged -= OnGeneratorItemsChanged;
        AssociatedObject.ItemContainerGenerator.StatusChanged -= OnItemContainerGeneratorStatusChanged;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        _itemsPresenter = AssociatedObject.GetItemsPresenter();
        if (_itemsPresenter is not null)
        {
            _itemsPresenter.Loaded += OnItemsPresenterLoaded;
        }
        if (_itemsPresenter is not null)
        {
            _itemsPresenter.Unloaded += OnItemsPresenterUnloaded;
        }
        // Must run after _itemsPresenter is set, because ExtendTemplate looks up the wrapping grid
        // from that presenter.
        ExtendTemplate();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (_itemsPresenter is not null)
        {
            _itemsPresenter.Loaded -= OnItemsPresenterLoaded;
        }
        if (_itemsPresenter is not null)
        {
            _itemsPresenter.Unloaded -= OnItemsPresenterUnloaded;
        }
        _itemsPresenter = null;
    }

    private void OnGeneratorItemsChanged(object? sender, ItemsChangedEventArgs e)
    {
        // Skips until the presenter is loaded and all containers are generated. Before that,
        // OnItemsPresenterLoaded does the first check.
        if (_itemsPresenter is null || !_itemsPresenter.IsLoaded)
        {
            return;
        }
        if (AssociatedObject.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
        {
            return;
        }
        // Queued at Render priority instead of run at once, so the check happens after the current
        // change has finished being handled.
        Dispatcher.InvokeAsync(UpdateContentPresenterVisibility, System.Windows.Threading.DispatcherPriority.Render);
    }

    private void OnItemContainerGeneratorStatusChanged(object? sender, EventArgs e)
    {
        if (_itemsPresenter is null || !_itemsPresenter.IsLoaded)
        {
            return;
        }
        if (AssociatedObject.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
        {
            return;
        }
        // Containers generated after the presenter loaded are subscribed here.
        SubscribeToItemContainersVisibility();
        Dispatcher.InvokeAsync(UpdateContentPresenterVisibility, System.Windows.Threading.DispatcherPriority.Render);
    }

    private void OnItemsPresenterLoaded(object sender, RoutedEventArgs e)
    {
        // Containers that already exist are subscribed here; those generated later are subscribed
        // when the generator reports them.
        SubscribeToItemContainersVisibility();
        UpdateContentPresenterVisibility();
    }

    private void OnItemsPresenterUnloaded(object sender, RoutedEventArgs e)
    {
        UnsubscribeToItemContainersVisibility();
    }

    /// <summary>
    /// Any container showing or hiding triggers a queued re-check, the same way as the generator
    /// events.
    /// </summary>
    private void OnItemContainersVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        Dispatcher.InvokeAsync(UpdateContentPresenterVisibility, System.Windows.Threading.DispatcherPriority.Render);
    }

    private void SubscribeToItemContainersVisibility()
    {
        for (int i = 0; i < AssociatedObject.Items.Count; i++)
        {
            // ContainerFromIndex gives null for items without a generated container, such as
            // virtualized ones, and those are skipped.
            var container = AssociatedObject.ItemContainerGenerator.ContainerFromIndex(i);
            if (container is not UIElement element)
            {
                continue;
            }
            // Removed first, so that a container subscribed before is not subscribed twice.
            element.IsVisibleChanged -= OnItemContainersVisibilityChanged;
            element.IsVisibleChanged += OnItemContainersVisibilityChanged;
        }
    }

    private void UnsubscribeToItemContainersVisibility()
    {
        for (int i = 0; i < AssociatedObject.Items.Count; i++)
        {
            var container = AssociatedObject.ItemContainerGenerator.ContainerFromIndex(i);
            if (container is not UIElement element)
            {
                continue;
            }
            element.IsVisibleChanged -= OnItemContainersVisibilityChanged;
        }
    }

    private void UpdateContentPresenterVisibility()
    {
        // Visible when IsAnyOneVisible reports false, collapsed otherwise.
        Visibility visibility = !AssociatedObject.IsAnyOneVisible() ? Visibility.Visible : Visibility.Collapsed;
        // Returns early when the state is already right, so the property is set only on a real
        // change.
        if (_contentPresenter?.Visibility == visibility)
        {
            return;
        }
        if (_contentPresenter is not null)
        {
            _contentPresenter.Visibility = visibility;
        }
    }

    private void ExtendTemplate()
    {
        // Reuses a grid named PART_ContentGrid when one is found from the presenter, so a repeated
        // Loaded does not wrap the presenter again.
        var parentGrid = _itemsPresenter?.GetLogicalParent<Grid>(CONTENT_GRID_NAME);
        parentGrid ??= WrapItemsPresenterInGrid();
        // A null grid means no ItemsPresenter exists. An existing PART_Content child means the
        // placeholder was added before, so a second one is not created.
        if (parentGrid is null || parentGrid.GetVisualChild<ContentPresenter>(CONTENT_NAME) is not null)
        {
            return;
        }
        _contentPresenter = new ContentPresenter() { Name = CONTENT_NAME, Content = (Content ?? new TextBlock() { Text = "*список пуст", Margin = MarginConstants.Normal, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, Opacity = 0.5 }) };
        // ZIndex 1 draws the placeholder above the items presenter in the same grid.
        Panel.SetZIndex(_contentPresenter, 1);
        parentGrid.Children.Add(_contentPresenter);
    }

    private Grid? WrapItemsPresenterInGrid()
    {
        var itemsPresenter = AssociatedObject.GetItemsPresenter();
        if (itemsPresenter is null)
        {
            return null;
        }
        Grid grid = new() { Name = CONTENT_GRID_NAME };
        // The grid is returned so ExtendTemplate can add the placeholder next to the presenter.
        itemsPresenter.InsertParent(grid);
        return grid;
    }
}
