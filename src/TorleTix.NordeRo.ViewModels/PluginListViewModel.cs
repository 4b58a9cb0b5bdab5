/*
 * Loads the plugins for the chosen application groups, wraps each one in a card, groups the cards
 * into product-group sections, and shows or hides cards by search text, status, availability and
 * selected group. Setting ApplicationGroupIds starts RefreshAsync. RefreshAsync refreshes product
 * access, queries the plugins through MediatR, and throws the results away if a newer load has
 * started or the access session has changed. Public methods called from outside
 * (ApplyProductAccess, version updates, installation-state changes, busy flags) update single
 * cards in place and then rerun ApplyProductGroupFilter so visibility stays consistent.
 * _processedPlugins holds the busy keys across reloads, so rebuilt cards keep their in-progress
 * flag.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using TorleTix.UI.Helpers.Attributes;
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Application.ProductGroups;
using TorleTix.NordeRo.Application.ProductGroups.Dtos;
using TorleTix.NordeRo.Domain.ProductGroups;
using Microsoft.Extensions.DependencyInjection;
using TorleTix.NordeRo.ViewModels.Enums;
using TorleTix.UI.Commands;
using TorleTix.UI.Themes.Controls;
using TorleTix.UI.Common.Base;
using TorleTix.UI.Common.Events.RoutedEvents;
using TorleTix.UI.Commands.Base;
using MediatR;
using TorleTix.NordeRo.Application.Plugins.Queries.GetPlugins;
using TorleTix.NordeRo.ViewModels.Helpers;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;
using TorleTix.UI;
using static TorleTix.UI.Constants;
using TorleTix.UI.Common.Enums;
using TorleTix.UI.Extensions;

namespace TorleTix.NordeRo.ViewModels;

[AutoRelayCommand]
public class PluginListViewModel : BaseViewModel
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IMediator _mediator;
    private readonly IProductAccessRefreshService _productAccess;
    /// <summary>
    /// Keys of plugins with an operation running. The set outlives the card list, so cards rebuilt
    /// by RefreshAsync get their busy flag back, and a key can be stored while its plugin has no
    /// card.
    /// </summary>
    private readonly HashSet<PluginInstallationKey> _processedPlugins = new();
    /// <summary>
    /// Session of the access snapshot the current cards were built from. ApplyProductAccess ignores
    /// snapshots from any other session.
    /// </summary>
    private Guid? _accessSessionId;
    /// <summary>
    /// Incremented by each RefreshAsync call. A load publishes its results only if no later load
    /// started while it was awaiting.
    /// </summary>
    private int _loadVersion;
    private List<ModifiableApplicationGroupId>? _applicationGroupIds;
    private ObservableCollection<PluginCardViewModel>? _pluginCards;
    private string? _currentTabName;
    private string? _searchText;
    private bool _onlyAvailable;
    private PluginStatus? _selectedPluginStatus;
    /// <summary>
    /// The constructor does not assign this, so it stays null until the first RefreshAsync that
    /// gets through its checks.
    /// </summary>
    private List<RemoteProductGroupDto> _productGroups;
    private RemoteProductGroupDto? _selectedProductGroup;
    private ObservableCollection<PluginProductGroupViewModel> _productGroupSections;

    public PluginListViewModel(
        IServiceProvider serviceProvider,
        IMediator mediator,
        IProductAccessRefreshService productAccess)
    {
        _serviceProvider = serviceProvider;
        _mediator = mediator;
        _productAccess = productAccess;
        // The status filter options are ordered by PluginStatusComparer, not by the order the enum
        // declares them.
        PluginStatuses = Enum.GetValues<PluginStatus>()
            .OrderBy(status => status, PluginStatusComparer.Instance)
            .ToArray();
        _productGroupSections = new ObservableCollection<PluginProductGroupViewModel>();
    }

    public IReadOnlyList<PluginStatus> PluginStatuses { get; }

    public List<ModifiableApplicationGroupId>? ApplicationGroupIds
    {
        get => _applicationGroupIds;
        set => Set(ref _applicationGroupIds, value, OnApplicationGroupIdsChanged);
    }

    /// <summary>
    /// This is async void because it runs as a property-change callback, so no caller can observe
    /// its exceptions. They are caught and shown here, and the loading dialog closes in finally
    /// even on error.
    /// </summary>
    private async void OnApplicationGroupIdsChanged()
    {
        ShowDialogHost(new LoadingContentViewModel());
        try
        {
            // A null list (the ! operator) or an empty list (First) throws, and the catch below
            // reports it. The tab name is the text of the first group id.
            CurrentTabName = ApplicationGroupIds!.First().ToString();
            await RefreshAsync();
        }
        catch (Exception e)
        {
            UserInteractionManager.ShowError(e);
        }
        finally
        {
            CloseDialogHost();
        }
    }
    
    public ObservableCollection<PluginCardViewModel>? PluginCards
    {
        get => _pluginCards;
        set => Set(ref _pluginCards, value);
    }

    public string? CurrentTabName
    {
        get => _currentTabName;
        set => Set(ref _currentTabName, value);
    }

    public string? SearchText
    {
        get => _searchText;
        // Changing any filter property only reruns ApplyProductGroupFilter, which changes
        // visibility. No reload happens.
        set => Set(ref _searchText, value, ApplyProductGroupFilter);
    }

    public bool OnlyAvailable
    {
        get => _onlyAvailable;
        set => Set(ref _onlyAvailable, value, ApplyProductGroupFilter);
    }

    public PluginStatus? SelectedPluginStatus
    {
        get => _selectedPluginStatus;
        set => Set(ref _selectedPluginStatus, value, ApplyProductGroupFilter);
    }

    public List<RemoteProductGroupDto> ProductGroups
    {
        get => _productGroups;
        private set => Set(ref _productGroups, value);
    }

    public RemoteProductGroupDto? SelectedProductGroup
    {
        get => _selectedProductGroup;
        set => Set(ref _selectedProductGroup, value, ApplyProductGroupFilter);
    }

    public ObservableCollection<PluginProductGroupViewModel> ProductGroupSections
    {
        get => _productGroupSections;
        private set => Set(ref _productGroupSections, value);
    }

    [AutoRelayCommand]
    private void SelectProductGroup(RemoteProductGroupDto productGroup)
    {
        SelectedProductGroup = productGroup;
    }

    [AutoRelayCommand]
    private void SelectAllProductGroups()
    {
        SelectedProductGroup = null;
    }

    [AutoAsyncRelayCommand]
    private async Task InstallAll()
    {
        // This takes every card, including ones the filters hide. ExecuteBulkOperation skips
        // plugins whose command cannot execute.
        List<PluginViewModel> plugins = PluginCards?.Select(card => card.Plugin).ToList() ?? [];
        await ExecuteBulkOperation(plugins, plugin => plugin.InstallCommand);
    }

    [AutoAsyncRelayCommand]
    private async Task UpdateAll()
    {
        List<PluginViewModel> plugins = PluginCards?.Select(card => card.Plugin).ToList() ?? [];
        await ExecuteBulkOperation(plugins, plugin => plugin.UpdateCommand);
    }

    [AutoAsyncRelayCommand]
    private async Task ReinstallAll()
    {
        List<PluginViewModel> plugins = PluginCards?.Select(card => card.Plugin).ToList() ?? [];
        await ExecuteBulkOperation(plugins, plugin => plugin.ReinstallCommand);
    }

    [AutoAsyncRelayCommand]
    private async Task RemoveAll()
    {
        // Only plugins whose RemoveCommand can execute right now are counted, so the confirmation
        // shows that number rather than the total number of cards.
        List<PluginViewModel> plugins = PluginCards?
            .Select(card => card.Plugin)
            .Where(plugin => plugin.RemoveCommand.CanExecute(null))
            .ToList() ?? [];

        // No dialog appears when nothing can be removed. If the user declines, nothing runs.
        if (plugins.Count == 0 || !await ConfirmRemoveAll(plugins.Count))
        {
            return;
        }

        await ExecuteBulkOperation(plugins, plugin => plugin.RemoveCommand);
    }

    private async Task<bool> ConfirmRemoveAll(int pluginCount)
    {
        // The local handler captures this variable, so the value it sets when the user picks Yes
        // is read after the await below.
        var isConfirmed = false;
        var dialog = new Dialog
        {
            Action = ActionType.Yes | ActionType.No,
            Content = new Message
            {
                MessageType = MessageType.Warning,
                Header = "Удалить все плагины?",
                Text = $"Будет удалено плагинов: {pluginCount}.",
                FooterText = "Системные плагины удалить нельзя"
            },
            Margin = MarginConstants.Normal
        };

        void OnActionSelected(object sender, ActionSelectedEventArgs args)
        {
            // The handler unsubscribes before it acts, so it runs at most once for this dialog.
            dialog.ActionSelected -= OnActionSelected;
            isConfirmed = args.Action == ActionType.Yes;
            CloseDialogHost();
        }

        dialog.ActionSelected += OnActionSelected;
        await ShowDialogHost(dialog);
        // Stays false unless Yes was picked before the awaited dialog task completed.
        return isConfirmed;
    }

    /// <summary>
    /// Each command is started with Execute and not awaited, so the returned task is already
    /// complete while the operations may still be running. CanExecute is checked again for each
    /// plugin at the moment it is reached.
    /// </summary>
    private Task ExecuteBulkOperation(
        IReadOnlyCollection<PluginViewModel> plugins,
        Func<PluginViewModel, AsyncRelayCommand> commandSelector)
    {
        if (plugins.Count == 0)
        {
            return Task.CompletedTask;
        }

        foreach (var plugin in plugins)
        {
            AsyncRelayCommand command = commandSelector(plugin);
            if (command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        return Task.CompletedTask;
    }

    private void ApplyProductGroupFilter()
    {
        // A null selection means all groups, so the group test passes for every card.
        IReadOnlyCollection<PluginId>? selectedPluginIds = SelectedProductGroup?.PluginIds;
        var isAllGroupsSelected = SelectedProductGroup is null;
        if (PluginCards is null)
        {
            return;
        }

        foreach (PluginCardViewModel item in PluginCards)
        {
            // A card is visible only when all four tests below pass. For example, the search text
            // "log" matches the name "Logger" because the comparison ignores case, yet the card is
            // still collapsed if a status is selected that the plugin does not have.
            var isSelectedGroup = isAllGroupsSelected || (selectedPluginIds?.Contains(item.Plugin.Id) ?? false);
            var isSearchMatched = string.IsNullOrWhiteSpace(SearchText)
                                   || item.Plugin.Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase)
                                   || item.Plugin.Description.Contains(SearchText, StringComparison.OrdinalIgnoreCase);
            var isStatusMatched = SelectedPluginStatus is null || item.Plugin.Status == SelectedPluginStatus;
            var isAvailableForProcess = !OnlyAvailable || IsAvailableForInstallationOrInstalled(item.Plugin);

            item.Visibility = isSelectedGroup && isSearchMatched && isStatusMatched && isAvailableForProcess
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        // Sections are processed after the cards because containsVisiblePlugins reads the card
        // visibility set just above. A selected section with no visible cards is collapsed.
        foreach (PluginProductGroupViewModel section in ProductGroupSections)
        {
            var isSelectedGroup = SelectedProductGroup is null || section.Source.Id.Equals(SelectedProductGroup.Id);
            var containsVisiblePlugins = section.Plugins.Any(plugin => plugin.Visibility == Visibility.Visible);
            // IsSelected stays false for every section while all groups are shown.
            section.IsSelected = SelectedProductGroup is not null && isSelectedGroup;
            section.Visibility = isSelectedGroup && containsVisiblePlugins
                ? Visibility.Visible
                : Visibility.Collapsed;

            // Selecting a group expands its section. Clearing the selection leaves each section's
            // expansion as it was.
            if (SelectedProductGroup is not null && isSelectedGroup)
            {
                section.IsExpanded = true;
            }
        }
    }

    private static bool IsAvailableForInstallationOrInstalled(PluginViewModel plugin)
    {
        // An installed plugin always counts as available. An uninstalled one needs an active
        // license and a latest version that is present and not locked; a null LastAvailableVersion
        // fails the pattern.
        if (plugin.InstalledVersion is null)
        {
            return plugin.IsLicenseActive && plugin.LastAvailableVersion is { IsLocked: false };
        }

        return true;
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        if (ApplicationGroupIds is null)
        {
            return;
        }

        // This call's version is captured before any await, so the check after the awaits can tell
        // whether another load began in between.
        int loadVersion = ++_loadVersion;
        var access = await _productAccess.RefreshAsync(cancellationToken);
        IReadOnlyList<Domain.Plugins.Plugin> plugins = await _mediator.Send(new GetPluginsRequest
        {
            ApplicationGroupIds = ApplicationGroupIds
        }, cancellationToken);

        ProductAccessSnapshot? current = _productAccess.Current;
        // The results are dropped when a newer RefreshAsync has started, when there is no current
        // snapshot, or when the current snapshot's session differs from the one just refreshed. In
        // each case the existing cards stay as they are.
        if (loadVersion != _loadVersion || current is null || current.SessionId != access.SessionId)
        {
            return;
        }

        IReadOnlyList<RemoteProductGroupDto> productGroups = current.ProductGroups;
        _accessSessionId = current.SessionId;
        PluginCards = plugins
            .Select(pluginData =>
            {
                // Both view models come from the service provider. Each plugin gets every product
                // group whose PluginIds contain its id, so a plugin can belong to several groups.
                var plugin = _serviceProvider.GetRequiredService<PluginViewModel>();
                plugin.Source = pluginData;
                plugin.SetProductGroups(productGroups.Where(productGroup => productGroup.PluginIds.Contains(pluginData.Id)));
                var card = _serviceProvider.GetRequiredService<PluginCardViewModel>();
                card.Plugin = plugin;
                // Restores the busy flag from _processedPlugins, so an operation that started
                // before the reload still shows as running.
                plugin.IsPluginOperationInProgress = _processedPlugins.Contains(new PluginInstallationKey(plugin.ApplicationGroupId, plugin.Id));
                return card;
            })
            .ToObservableCollection();

        // Sections are built from the new PluginCards, so they must be created after it is
        // assigned. Groups with no plugins in the list are dropped, so ProductGroups lists only
        // groups that have a visible section.
        ProductGroupSections = productGroups
            .OrderBy(productGroup => productGroup.Name)
            .Select(productGroup => ActivatorUtilities.CreateInstance<PluginProductGroupViewModel>(
                _serviceProvider,
                productGroup,
                PluginCards.Where(card => productGroup.PluginIds.Contains(card.Plugin.Id)).ToObservableCollection()))
            .Where(section => section.Plugins.Count > 0)
            .ToObservableCollection();
        ProductGroups = ProductGroupSections.Select(section => section.Source).ToList();
        // The selection is cleared on every reload. The filter then runs on the new cards, so the
        // current search, status and availability settings carry over.
        SelectedProductGroup = null;
        ApplyProductGroupFilter();
    }

    public void ApplyProductAccess(ProductAccessSnapshot snapshot)
    {
        // A snapshot is applied only if it comes from the session the cards were built from.
        // Before the first load, nothing happens.
        if (_accessSessionId != snapshot.SessionId || PluginCards is null)
        {
            return;
        }

        // Expansion is saved because ApplyProductGroupFilter expands the selected section. The
        // saved states are restored afterwards so the user's expand and collapse choices survive.
        // Duplicate group ids would make ToDictionary throw.
        Dictionary<ProductGroupId, bool> expandedStates = ProductGroupSections.ToDictionary(
            section => section.Source.Id,
            section => section.IsExpanded);

        foreach (PluginCardViewModel card in PluginCards)
        {
            card.Plugin.SetProductGroups(
                snapshot.ProductGroups.Where(group => group.PluginIds.Contains(card.Plugin.Id)));
            card.RefreshLicenseMessage();
        }

        Dictionary<ProductGroupId, RemoteProductGroupDto> groupsById =
            snapshot.ProductGroups.ToDictionary(group => group.Id);
        ProductGroupId? selectedId = SelectedProductGroup?.Id;
        foreach (PluginProductGroupViewModel section in ProductGroupSections)
        {
            // A section whose group is missing from the snapshot gets a null license.
            groupsById.TryGetValue(section.Source.Id, out RemoteProductGroupDto? group);
            section.UpdateLicense(group?.License);
        }

        // Sections are not rebuilt here. The groups and sections stay those from the last
        // RefreshAsync; only plugin groups, licenses and messages change.
        ProductGroups = ProductGroupSections.Select(section => section.Source).ToList();
        // The previously selected group is found again by its saved id in the rebuilt list.
        SelectedProductGroup = ProductGroups.FirstOrDefault(group => group.Id.Equals(selectedId));
        ApplyProductGroupFilter();
        foreach (PluginProductGroupViewModel section in ProductGroupSections)
        {
            // The indexer cannot miss: ProductGroupSections is not replaced between building the
            // dictionary and this loop.
            section.IsExpanded = expandedStates[section.Source.Id];
        }
        // Card states have changed without any command running, so WPF is asked to query
        // CanExecute again.
        CommandManager.InvalidateRequerySuggested();
    }

    public PluginViewModel? UpdateLastAvailableVersion(PluginId pluginId, PluginVersion version)
    {
        // This matches on plugin id alone and takes the first card with it, unlike the key-based
        // methods below, which also match the application group.
        PluginViewModel? plugin = PluginCards?.FirstOrDefault(x => x.Plugin.Id == pluginId)?.Plugin;
        if (plugin is null)
        {
            return null;
        }

        plugin.UpdateLastAvailableVersion(version);
        // Only sections whose group lists this plugin refresh their purchase availability.
        foreach (PluginProductGroupViewModel section in ProductGroupSections.Where(section => section.Source.PluginIds.Contains(pluginId)))
        {
            section.RefreshPurchaseAvailability();
        }
        ApplyProductGroupFilter();
        // Returns null when no card has the id, for example before the first load.
        return plugin;
    }

    public void MarkPluginInstallationAsBroken(PluginInstallationKey key)
    {
        // The lookup matches both plugin id and application group. If no card matches, the method
        // does nothing.
        PluginViewModel? plugin = PluginCards?
            .FirstOrDefault(x => x.Plugin.Id == key.PluginId && x.Plugin.ApplicationGroupId == key.ApplicationGroupId)?
            .Plugin;
        if (plugin is null)
        {
            return;
        }

        plugin.MarkInstallationAsBroken();
        ApplyProductGroupFilter();
    }
    
    public void RefreshPluginInstallationState(PluginInstallationKey key)
    {
        PluginViewModel? plugin = PluginCards?
            .FirstOrDefault(x => x.Plugin.Id == key.PluginId && x.Plugin.ApplicationGroupId == key.ApplicationGroupId)?
            .Plugin;
        if (plugin is null)
        {
            return;
        }

        plugin.RefreshInstallationState();
        ApplyProductGroupFilter();
    }
    
    public void RestorePluginInstallationIntegrity(PluginInstallationKey key)
    {
        PluginViewModel? plugin = PluginCards?
            .FirstOrDefault(x => x.Plugin.Id == key.PluginId && x.Plugin.ApplicationGroupId == key.ApplicationGroupId)?
            .Plugin;
        if (plugin is null)
        {
            return;
        }

        plugin.RestoreInstallationIntegrity();
        ApplyProductGroupFilter();
    }

    public void SetPluginOperationInProgress(PluginInstallationKey key, bool isBusy)
    {
        PluginViewModel? plugin = PluginCards?
            .FirstOrDefault(x => x.Plugin.Id == key.PluginId && x.Plugin.ApplicationGroupId == key.ApplicationGroupId)?
            .Plugin;

        // The busy set is updated even when no card matches, so a later RefreshAsync still applies
        // the flag to the rebuilt card.
        if (isBusy)
        {
            _processedPlugins.Add(key);
        }
        else if (_processedPlugins.Contains(key))
        {
            _processedPlugins.Remove(key);
        }

        if (plugin is not null)
        {
            plugin.IsPluginOperationInProgress = isBusy;
            // Set from notifications, not from a command, so the buttons are asked again here.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
