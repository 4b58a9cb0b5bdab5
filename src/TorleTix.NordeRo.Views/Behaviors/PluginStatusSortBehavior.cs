/*
 * Keeps an ItemsControl's default collection view sorted by plugin execution status and then by
 * name, and re-sorts it whenever a plugin's Status changes. Attaching watches for ItemsSource
 * replacement. Each configuration first removes the previous sort, collection-change handler and
 * per-plugin subscriptions, then installs the comparer and hooks every plugin card in the source.
 * Later collection changes adjust the plugin hooks item by item, and _subscribedPlugins records
 * what is hooked so a Reset can undo it.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using TorleTix.NordeRo.ViewModels;
using TorleTix.NordeRo.ViewModels.Helpers;
using TorleTix.UI.Common.Base;
using Microsoft.Xaml.Behaviors;

namespace TorleTix.NordeRo.Views.Behaviors;

/// <summary>
/// Applies execution-status ordering to a card collection's view while leaving the backing collection
/// order untouched.
/// </summary>
public class PluginStatusSortBehavior : Behavior<ItemsControl>
{
    /// <summary>
    /// ItemsControl has no CLR event for ItemsSource changes, so this shared descriptor's
    /// AddValueChanged is how a replaced source is noticed.
    /// </summary>
    private static readonly DependencyPropertyDescriptor ItemsSourcePropertyDescriptor =
        DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(ItemsControl));

    private ICollectionView? _collectionView;
    private INotifyCollectionChanged? _notifyingSource;
    private IEnumerable? _subscribedSource;
    /// <summary>
    /// After a Reset the removed items are gone from the source, so this list is the only way left
    /// to unhook their plugins.
    /// </summary>
    private readonly List<PluginViewModel> _subscribedPlugins = [];

    protected override void OnAttached()
    {
        base.OnAttached();

        ItemsSourcePropertyDescriptor.AddValueChanged(AssociatedObject, OnItemsSourceChanged);
        // Configuring at once makes an ItemsSource that was set before attaching sorted too.
        ConfigureCollectionView();
    }

    protected override void OnDetaching()
    {
        // Removes the sort and every handler so neither the view nor the plugins keep calling into
        // this behavior after detach.
        UnsubscribeFromSource();
        ItemsSourcePropertyDescriptor.RemoveValueChanged(AssociatedObject, OnItemsSourceChanged);

        base.OnDetaching();
    }

    private void OnItemsSourceChanged(object? sender, EventArgs eventArgs) => ConfigureCollectionView();

    private void ConfigureCollectionView()
    {
        // Clearing first means a replaced ItemsSource leaves no handlers on the old source or its
        // plugins, and takes the comparer off the old view.
        UnsubscribeFromSource();

        _collectionView = AssociatedObject.ItemsSource is { } itemsSource
            ? CollectionViewSource.GetDefaultView(itemsSource)
            : null;

        // Only ListCollectionView exposes CustomSort; other views get no sort here but are still
        // refreshed on status changes.
        if (_collectionView is ListCollectionView listCollectionView)
        {
            listCollectionView.CustomSort = PluginCardComparer.Instance;
        }

        _subscribedSource = AssociatedObject.ItemsSource;
        SubscribeToPluginStatusChanges(_subscribedSource);

        // Without change notification, the plugins hooked just above stay the only ones tracked.
        if (AssociatedObject.ItemsSource is not INotifyCollectionChanged notifyingSource)
        {
            return;
        }

        _notifyingSource = notifyingSource;
        _notifyingSource.CollectionChanged += OnSourceCollectionChanged;
    }

    private void OnSourceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs eventArgs)
    {
        // For Replace this unhooks OldItems and hooks NewItems; for Move both lists hold the same
        // items, so they are unhooked then hooked again.
        UnsubscribeFromPluginStatusChanges(eventArgs.OldItems);
        SubscribeToPluginStatusChanges(eventArgs.NewItems);

        if (eventArgs.Action == NotifyCollectionChangedAction.Reset)
        {
            // A Reset carries no OldItems or NewItems, and the items it removed are no longer in the
            // source, so every plugin hooked so far is unhooked and every current item is
            // re-subscribed.
            foreach (var plugin in _subscribedPlugins)
            {
                plugin.PropertyChanged -= OnPluginPropertyChanged;
            }

            _subscribedPlugins.Clear();
            SubscribeToPluginStatusChanges(_subscribedSource);
        }
    }

    private void SubscribeToPluginStatusChanges(IEnumerable? items)
    {
        if (items is null)
        {
            return;
        }

        foreach (var item in items)
        {
            if (item is not PluginCardViewModel { Plugin: { } plugin })
            {
                continue;
            }

            plugin.PropertyChanged += OnPluginPropertyChanged;
            _subscribedPlugins.Add(plugin);
        }
    }

    private void UnsubscribeFromSource()
    {
        if (_notifyingSource is not null)
        {
            _notifyingSource.CollectionChanged -= OnSourceCollectionChanged;
        }

        _notifyingSource = null;

        UnsubscribeFromPluginStatusChanges(_subscribedSource);
        _subscribedSource = null;

        // Clears CustomSort only if it is still this comparer, so a sort set by someone else on
        // the shared default view is kept.
        if (_collectionView is ListCollectionView listCollectionView &&
            listCollectionView.CustomSort is PluginCardComparer)
        {
            listCollectionView.CustomSort = null;
        }

        _collectionView = null;
    }

    private void UnsubscribeFromPluginStatusChanges(IEnumerable? items)
    {
        if (items is null)
        {
            return;
        }

        foreach (var item in items)
        {
            if (item is not PluginCardViewModel { Plugin: { } plugin })
            {
                continue;
            }

            plugin.PropertyChanged -= OnPluginPropertyChanged;
            _subscribedPlugins.Remove(plugin);
        }
    }

    private void OnPluginPropertyChanged(object? sender, PropertyChangedEventArgs eventArgs)
    {
        // Only Status changes trigger Refresh, which re-sorts the whole view.
        if (eventArgs.PropertyName == nameof(PluginViewModel.Status))
        {
            _collectionView?.Refresh();
        }
    }

    private sealed class PluginCardComparer : IComparer
    {
        public static PluginCardComparer Instance { get; } = new();

        /// <summary>
        /// Status decides first, then a case-insensitive name compare; two cards with equal status
        /// named "beta" and "Alpha" give Alpha first.
        /// </summary>
        public int Compare(object? x, object? y)
        {
            var statusComparison = CompareStatuses(x, y);

            if (statusComparison != 0)
            {
                return statusComparison;
            }

            return StringComparer.InvariantCultureIgnoreCase.Compare(GetPluginName(x), GetPluginName(y));
        }

        private static string? GetPluginName(object? value) => value is PluginCardViewModel pluginCard
            ? pluginCard.Plugin.Name
            : null;

        /// <summary>
        /// Non-card items go after cards: card versus non-card returns -1, the reverse 1, and two
        /// non-cards 0, after which their null names also compare equal.
        /// </summary>
        private static int CompareStatuses(object? x, object? y)
        {
            if (x is not PluginCardViewModel left)
            {
                return y is PluginCardViewModel ? 1 : 0;
            }

            if (y is not PluginCardViewModel right)
            {
                return -1;
            }

            // The order among statuses comes entirely from PluginStatusComparer.
            return PluginStatusComparer.Instance.Compare(left.Plugin.Status, right.Plugin.Status);
        }
    }
}
