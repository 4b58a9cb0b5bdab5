/*
 * Presents one remote product group and its plugin cards for binding. Name, description, formatted
 * price, a pluralized plugin count and purchase state are read through from Source and Plugins
 * rather than stored. UpdateLicense swaps Source for a copy that carries a new license and raises
 * the dependent notifications. Purchase opens a prefilled mail compose link through the shell, and
 * OpenPluginInformationView navigates to a detail view for a chosen card.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using TorleTix.NordeRo.Application.ProductGroups.Dtos;
using TorleTix.UI.Commands;
using TorleTix.UI.Common.Base;
using TorleTix.UI.Helpers.Attributes;
using Microsoft.Extensions.DependencyInjection;

namespace TorleTix.NordeRo.ViewModels;

[AutoRelayCommand]
public sealed class PluginProductGroupViewModel(
    IServiceProvider serviceProvider,
    IShellContentNavigationService shellNavigation,
    RemoteProductGroupDto source,
    ObservableCollection<PluginCardViewModel> plugins
) : BaseBindableViewModel
{
    public RemoteProductGroupDto Source { get; private set; } = source;
    public ObservableCollection<PluginCardViewModel> Plugins { get; } = plugins;

    public string Name => Source.Name;
    public string Description => Source.Description;
    public string PriceText => FormatPrice(Source.Price, Source.CurrencyCode);
    public int PluginCount => Plugins.Count;
    public string PluginCountText => $"{PluginCount} {GetPluginWord(PluginCount)}";
    public bool IsPurchased => Source.License?.IsPaid == true;
    /// <summary>
    /// A card counts when its plugin is not free and its last available version exists and is not
    /// locked; a null version fails the property pattern. Nothing is cached, so
    /// RefreshPurchaseAvailability has to be called for bindings to re-read it after cards change.
    /// </summary>
    public bool HasAvailablePaidPlugins => Plugins.Any(card => !card.Plugin.IsFree && card.Plugin.LastAvailableVersion is { IsLocked: false });

    public void UpdateLicense(ProductGroupLicenseDto? license)
    {
        // Every other field is copied as is, so only License differs; Name, Description and
        // PriceText keep their values and raise no notification.
        Source = new RemoteProductGroupDto
        {
            Id = Source.Id,
            Name = Source.Name,
            Description = Source.Description,
            Price = Source.Price,
            CurrencyCode = Source.CurrencyCode,
            PurchaseUrl = Source.PurchaseUrl,
            PluginIds = Source.PluginIds,
            License = license
        };

        OnPropertyChanged(nameof(Source));
        OnPropertyChanged(nameof(IsPurchased));
        RefreshPurchaseAvailability();
    }

    public void RefreshPurchaseAvailability() => OnPropertyChanged(nameof(HasAvailablePaidPlugins));

    public bool IsSelected
    {
        get;
        set => Set(ref field, value);
    }

    public bool IsExpanded
    {
        get;
        set => Set(ref field, value);
    } = true;

    public Visibility Visibility
    {
        get;
        set => Set(ref field, value);
    }

    public AsyncRelayCommand<PluginCardViewModel> OpenPluginInformationViewCommand { get; }

    public RelayCommand PurchaseCommand { get; }

    /// <summary>
    /// The subject and body are escaped with Uri.EscapeDataString, then the whole mailto link is
    /// escaped again as the query value of a web compose page. UseShellExecute lets the shell open
    /// that URL, and the returned process is discarded.
    /// </summary>
    private void Purchase()
    {
        var body = "Добрый день! Предоставьте, пожалуйста, доступ к подписке " + Name + ".";
        var qmail = "mailto:info@company.example?subject=" + Uri.EscapeDataString("Доступ к подписке") + "&body=" + Uri.EscapeDataString(body);
        var uri = "https://e.mail.ru/compose/?mailto=" + Uri.EscapeDataString(qmail);
        _ = Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
    }

    private static string FormatPrice(decimal price, string currencyCode)
    {
        // Whole amounts drop decimals: 1500 uses N0 and becomes "1 500" with ru-RU grouping, while
        // 12.5 uses N2 and becomes "12,50"; RUB in any letter case then becomes the ruble sign.
        var format = price == decimal.Truncate(price) ? "N0" : "N2";
        var amount = price.ToString(format, CultureInfo.GetCultureInfo("ru-RU"));
        var currency = string.Equals(currencyCode, "RUB", StringComparison.OrdinalIgnoreCase)
            ? "₽"
            : currencyCode.ToUpperInvariant();
        return $"{amount} {currency}";
    }

    private static string GetPluginWord(int count)
    {
        // Russian plural choice: remainders 11 to 14 of 100 take the plural, so 12 and 111 give
        // "плагинов". Otherwise the last digit decides: 21 gives "плагин", 3 gives "плагина", and
        // 5 or 0 gives "плагинов".
        var mod100 = count % 100;
        if (mod100 is >= 11 and <= 14) return "плагинов";
        return (count % 10) switch { 1 => "плагин", 2 or 3 or 4 => "плагина", _ => "плагинов" };
    }

    private Task OpenPluginInformationView(PluginCardViewModel pluginCard)
    {
        // GetRequiredService throws if PluginInformationViewModel is not registered. The detail
        // view model gets the clicked card plus the whole group's Plugins collection before
        // navigation, and since nothing is awaited a completed task is returned.
        var pluginViewModel = serviceProvider.GetRequiredService<PluginInformationViewModel>();
        pluginViewModel.SetData(pluginCard, Plugins);
        shellNavigation.Navigate(pluginViewModel);
        return Task.CompletedTask;
    }
}
