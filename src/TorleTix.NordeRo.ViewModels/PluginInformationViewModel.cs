/*
 * Backs a plugin details page: SetData takes the selected card and the full card list, picks up to
 * three other cards as related plugins, and assigns Plugin. Assigning Plugin moves the
 * PropertyChanged subscription to the new plugin, refreshes Version and ExpireTime, raises
 * notifications for the computed properties and starts loading the version list through the
 * mediator. Later changes on the plugin are routed by property name to the matching notifications,
 * so the install, update and status properties follow the plugin without being stored here.
 * Commands go back, open a related plugin in a new instance, or open a web page through the shell.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using TorleTix.NordeRo.Application.Plugins.Queries.GetPluginVersions;
using TorleTix.NordeRo.Domain.Plugins;
using TorleTix.UI;
using TorleTix.UI.Common.Base;
using TorleTix.UI.Extensions;
using TorleTix.UI.Helpers.Attributes;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace TorleTix.NordeRo.ViewModels;

[AutoRelayCommand]
public class PluginInformationViewModel : BaseViewModel
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IMediator _mediator;
    private readonly IShellContentNavigationService _shellNavigation;

    public PluginInformationViewModel(
        IServiceProvider serviceProvider,
        IMediator mediator,
        IShellContentNavigationService shellNavigation)
    {
        _serviceProvider = serviceProvider;
        _mediator = mediator;
        _shellNavigation = shellNavigation;
    }

    #region Properties

    public string Name => Plugin?.Name ?? string.Empty;
    public string Description => Plugin?.Description ?? string.Empty;
    /// <summary>
    /// A null plugin falls back to the general-tools group text, unlike Name and Description, which
    /// fall back to empty.
    /// </summary>
    public string ProductGroupName => Plugin?.ProductGroupName ?? "Общие инструменты";
    /// <summary>
    /// Compared with == false so a null Plugin gives false rather than true; RequiresPurchase below
    /// treats HasAccess the same way.
    /// </summary>
    public bool IsPro => Plugin?.IsFree == false;

    public bool RequiresPurchase => Plugin?.HasAccess == false;

    public string PriceText
    {
        // Purchase is checked before install state, so a plugin without access shows the price
        // even if a version is installed.
        get => RequiresPurchase
            ? "1 500 ₽"
            : !HasInstalledVersion ? "Бесплатно" : "Установлено";
    }

    /// <summary>
    /// The first matching case wins; the free and package texts both depend on CanInstallLatest, so
    /// a locked latest version or an inactive license falls through to the unavailable text.
    /// </summary>
    public string StatusDescription => RequiresPurchase ? string.Empty
        : HasInstalledVersion ? "Установлен и готов к работе"
        : IsFreeAvailable ? "Бесплатный плагин доступен для установки"
        : IsPackageAvailable ? "Плагин включён в ваш пакет и доступен для установки"
        : "Плагин сейчас недоступен для установки";

    /// <summary>
    /// A null plugin or a missing latest version gives a dash.
    /// </summary>
    public string LastUpdated => Plugin?.LastAvailableVersion?.UploadTime.ToString("dd.MM.yyyy") ?? "—";

    public string PackageSize => "3.1 МБ";

    public string Compatibility => "Revit 2022–2025";

    public bool HasRelatedPlugins => RelatedPlugins.Count > 0;

    public bool HasInstalledVersion => Plugin?.InstalledVersion is not null;
    /// <summary>
    /// Needs no installed version, an unlocked latest version and an active license; a null
    /// IsLicenseActive counts as inactive.
    /// </summary>
    public bool CanInstallLatest => Plugin?.InstalledVersion == null && Plugin?.LastAvailableVersion is { IsLocked: false } && (Plugin?.IsLicenseActive ?? false);
    /// <summary>
    /// True only when the latest version was uploaded strictly later than the installed one, e.g.
    /// installed on 01.03 and latest on 15.03 with an active license; equal upload times give
    /// false.
    /// </summary>
    public bool CanUpdate => Plugin?.InstalledVersion is not null && Plugin?.LastAvailableVersion is not null && Plugin.LastAvailableVersion.UploadTime > Plugin.InstalledVersion.UploadTime && (Plugin?.IsLicenseActive ?? false);
    /// <summary>
    /// Required plugins can never be deleted, and a null plugin gives false.
    /// </summary>
    public bool CanDelete => Plugin is { IsRequired: false } && HasInstalledVersion;
    public bool IsFreeAvailable => (Plugin?.IsFree ?? false) && CanInstallLatest;
    public bool IsPackageAvailable => Plugin?.IsFree == false && RequiresPurchase == false && CanInstallLatest;

    private string _version = "—";
    public string Version
    {
        get => _version;
        private set => Set(ref _version, value);
    }

    private string _expireTime = string.Empty;
    public string ExpireTime
    {
        get => _expireTime;
        private set => Set(ref _expireTime, value);
    }

    private ObservableCollection<PluginCardViewModel> _pluginCards = [];
    private ObservableCollection<PluginCardViewModel> _relatedPlugins = [];

    public ObservableCollection<PluginCardViewModel> RelatedPlugins
    {
        get => _relatedPlugins;
        // HasRelatedPlugins is computed from Count, so replacing the collection raises its change
        // as well.
        private set => Set(ref _relatedPlugins, value, onChanged: () => OnPropertyChanged(nameof(HasRelatedPlugins)));
    }

    private ReadOnlyObservableCollection<RemotePluginVersionItemViewModel>? _versions;

    public ReadOnlyObservableCollection<RemotePluginVersionItemViewModel>? Versions
    {
        get => _versions;
        private set => Set(ref _versions, value);
    }

    private PluginViewModel? _plugin;

    public PluginViewModel? Plugin
    {
        get => _plugin;
        private set
        {
            // Unsubscribing before the swap stops the previous plugin from updating this page; the
            // new one is subscribed only after Set has stored it.
            if (_plugin is not null)
            {
                _plugin.PropertyChanged -= OnPluginPropertyChanged;
            }

            // OnPluginDataChanged is handed to Set as its change callback and pulls all derived
            // values from the new plugin.
            Set(ref _plugin, value, OnPluginDataChanged);

            if (_plugin is not null)
            {
                _plugin.PropertyChanged += OnPluginPropertyChanged;
            }
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Keeps the full card list for OpenRelatedPlugin and takes as related cards up to three others
    /// with a different plugin Id, in list order after Distinct.
    /// </summary>
    public void SetData(PluginCardViewModel pluginCard, ObservableCollection<PluginCardViewModel> pluginCards)
    {
        _pluginCards = pluginCards;
        RelatedPlugins = pluginCards
            .Where(card => !card.Plugin.Id.Equals(pluginCard.Plugin.Id))
            .Distinct()
            .Take(3)
            .ToObservableCollection();

        Plugin = pluginCard.Plugin;
    }

    #endregion

    #region Commands

    [AutoRelayCommand]
    private void Back()
    {
        _shellNavigation.GoBack();
    }

    [AutoRelayCommand]
    private void OpenRelatedPlugin(PluginCardViewModel pluginCard)
    {
        // Each related plugin gets its own resolved instance, given the same full card list so its
        // related set comes from the same cards.
        var viewModel = _serviceProvider.GetRequiredService<PluginInformationViewModel>();
        viewModel.SetData(pluginCard, _pluginCards);
        _shellNavigation.Navigate(viewModel);
    }

    [AutoRelayCommand]
    private void Upgrade()
    {
        Process.Start(new ProcessStartInfo("https://plugin-store.example/") { UseShellExecute = true });
    }

    #endregion

    #region Private

    private void OnPluginDataChanged()
    {
        if (Plugin is null)
        {
            return;
        }

        // Version and ExpireTime are stored rather than computed, so they are set here; the other
        // properties only need notifications.
        Version = Plugin.LastAvailableVersion?.Name ?? "—";
        ExpireTime = GetExpirationText(Plugin.ExpireTime);

        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(Description));
        OnPropertyChanged(nameof(ProductGroupName));
        OnPropertyChanged(nameof(IsPro));
        OnPropertyChanged(nameof(PriceText));
        OnPropertyChanged(nameof(RequiresPurchase));
        OnPropertyChanged(nameof(LastUpdated));

        OnPluginInstallationStateChanged();
        // Runs without awaiting; Versions is replaced when the request finishes.
        LoadPluginVersions(Plugin.Id);
    }

    /// <summary>
    /// Null means there is no license data. Days are rounded up, so 2.3 days left shows 3 and an
    /// expiry 1.5 days ago gives -1, shown as 1 day ago; anything less than a day past gives 0 and
    /// is worded as expiring in 0 days. The date uses the ru-RU culture.
    /// </summary>
    public static string GetExpirationText(DateTimeOffset? expireTime)
    {
        if (expireTime is null)
        {
            return "Нет информации о лицензии";
        }

        var days = (int)Math.Ceiling((expireTime.Value - DateTimeOffset.Now).TotalDays);
        var dateText = expireTime.Value.ToString("dd MMM yyyy", System.Globalization.CultureInfo.GetCultureInfo("ru-RU"));

        if (days >= 0)
        {
            return $"{dateText} (истекает через {days} {PluralizeDays(days)})";
        }

        days = Math.Abs(days);
        return $"{dateText} (истекла {days} {PluralizeDays(days)} назад)";
    }

    /// <summary>
    /// Picks the Russian day word: 11–14 in the last two digits take the plural form; otherwise a
    /// last digit of 1 gives the singular, 2–4 the few form, and the rest the plural, e.g. 21 gives
    /// день, 22 gives дня, 112 gives дней. Callers pass a non-negative count.
    /// </summary>
    private static string PluralizeDays(int days)
    {
        var mod100 = days % 100;

        if (mod100 is >= 11 and <= 14)
        {
            return "дней";
        }

        return (days % 10) switch
        {
            1 => "день",
            2 or 3 or 4 => "дня",
            _ => "дней"
        };
    }

    /// <summary>
    /// Routes each plugin change only to the properties that depend on it.
    /// </summary>
    private void OnPluginPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (Plugin is null)
        {
            return;
        }

        if (e.PropertyName == nameof(PluginViewModel.ExpireTime))
        {
            ExpireTime = GetExpirationText(Plugin.ExpireTime);
        }

        if (e.PropertyName is nameof(PluginViewModel.InstalledVersion)
            or nameof(PluginViewModel.IsLicenseActive)
            or nameof(PluginViewModel.HasAccess))
        {
            OnPluginInstallationStateChanged();
        }

        // The latest version feeds Version, LastUpdated and the install and update checks, so all
        // three are refreshed.
        if (e.PropertyName == nameof(PluginViewModel.LastAvailableVersion))
        {
            Version = Plugin.LastAvailableVersion?.Name ?? "—";
            OnPropertyChanged(nameof(LastUpdated));
            OnPluginInstallationStateChanged();
        }
    }

    /// <summary>
    /// Raises every property derived from install, license, access or latest-version state; they
    /// hold no fields, so bindings re-read them from Plugin.
    /// </summary>
    private void OnPluginInstallationStateChanged()
    {
        OnPropertyChanged(nameof(RequiresPurchase));
        OnPropertyChanged(nameof(HasInstalledVersion));
        OnPropertyChanged(nameof(CanInstallLatest));
        OnPropertyChanged(nameof(CanUpdate));
        OnPropertyChanged(nameof(CanDelete));
        OnPropertyChanged(nameof(PriceText));
        OnPropertyChanged(nameof(StatusDescription));
        OnPropertyChanged(nameof(IsFreeAvailable));
        OnPropertyChanged(nameof(IsPackageAvailable));
    }

    /// <summary>
    /// async void lets this start from a property setter without awaiting; a failed request is shown
    /// in the error dialog, as a failed command is, since the caller cannot catch it.
    /// </summary>
    private async void LoadPluginVersions(PluginId pluginId)
    {
        List<PluginVersion> result;
        try
        {
            result = await _mediator.Send(new GetPluginVersionsRequest { Id = pluginId });
        }
        catch (Exception e)
        {
            UserInteractionManager.ShowErrorDialog(e);
            return;
        }

        // Each remote version gets a freshly resolved item bound to the current Plugin, ordered
        // newest upload first.
        Versions = result
            .Select(remote =>
            {
                var item = _serviceProvider.GetRequiredService<RemotePluginVersionItemViewModel>();
                item.SetData(Plugin!, remote);
                return item;
            })
            .OrderByDescending(x => x.UploadTime)
            .ToReadOnlyObservableCollection();
    }

    #endregion
}
