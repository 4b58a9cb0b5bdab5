/*
 * Shows the app's update, plugin and Windows startup settings for editing and saves each setting
 * through its own command. Initial values come from the update settings service in the
 * constructor, but the Windows startup value is read only by LoadWindowsStartupSetting; until that
 * succeeds, CanSaveWindowsStartupSetting stays at its default false and every startup save returns
 * early. Saves that can run for a while clear a Can… flag before awaiting and restore it in
 * finally, so repeat calls are ignored in the meantime. The _saved… fields hold the last value
 * known to be persisted, so a failed save can put the toggle back. Update and plugin checks are
 * sent through MediatR.
 */
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.Desktop.Updates;
using TorleTix.NordeRo.Application.Plugins.Commands.CheckNewPlugins;
using TorleTix.NordeRo.Application.Plugins.Repair;
using TorleTix.UI.Commands;
using TorleTix.UI.Common.Base;
using TorleTix.UI.Helpers.Attributes;
using MediatR;

namespace TorleTix.NordeRo.ViewModels;

[AutoRelayCommand]
public class SettingsViewModel : BaseViewModel
{
    public SettingsViewModel(IUpdateSettingsService updateSettingsService, IWindowsStartupService windowsStartupService, ISender sender)
    {
        _updateSettingsService = updateSettingsService;
        _windowsStartupService = windowsStartupService;
        _sender = sender;
        // This is the rollback snapshot, so it must hold the persisted value before any save can
        // fail.
        _savedAutomaticPluginRepairEnabled = _updateSettingsService.AutomaticPluginRepairEnabled;
        WindowsStartupStatus = "";
        // These are the fixed choices, in minutes. Labels are display text only.
        UpdateCheckIntervals =
        [
            new UpdateIntervalOption(15, "15 мин"),
            new UpdateIntervalOption(30, "30 мин"),
            new UpdateIntervalOption(60, "1 ч"),
            new UpdateIntervalOption(120, "2 ч"),
            new UpdateIntervalOption(360, "6 ч"),
            new UpdateIntervalOption(720, "12 ч"),
            new UpdateIntervalOption(1440, "24 ч"),
        ];
        UpdateCheckIntervalMinutes = _updateSettingsService.UpdateCheckIntervalMinutes;
        UpdateCheckStatus = "";
        UpdateIntervalStatus = "";
        // Both flags start true; otherwise the first save or check would hit the guard and do
        // nothing.
        CanCheckForUpdates = true;
        CanSaveUpdateInterval = true;
        AutomaticUpdatesEnabled = _updateSettingsService.AutomaticUpdatesEnabled;
        AutomaticNewPluginInstallationEnabled = _updateSettingsService.AutomaticNewPluginInstallationEnabled;
        AutomaticPluginUpdatesEnabled = _updateSettingsService.AutomaticPluginUpdatesEnabled;
        AutomaticPluginRepairEnabled = _updateSettingsService.AutomaticPluginRepairEnabled;
        CanSaveAutomaticPluginRepairSetting = true;
    }

    private readonly IUpdateSettingsService _updateSettingsService;
    private readonly IWindowsStartupService _windowsStartupService;
    private readonly ISender _sender;
    private bool _savedAutomaticPluginRepairEnabled;
    /// <summary>
    /// This holds the last startup state read or written. It stays false until a load succeeds.
    /// </summary>
    private bool _savedWindowsStartupEnabled;

    public bool WindowsStartupEnabled
    {
        get;
        set => Set(ref field, value);
    }

    public bool CanSaveWindowsStartupSetting
    {
        get;
        private set => Set(ref field, value);
    }

    public string WindowsStartupStatus
    {
        get;
        private set => Set(ref field, value);
    }

    public RelayCommand LoadWindowsStartupSettingCommand { get; }

    private void LoadWindowsStartupSetting()
    {
        try
        {
            // The chained assignment stores the one value read both in the bound toggle and in the
            // rollback snapshot.
            WindowsStartupEnabled = _savedWindowsStartupEnabled = _windowsStartupService.IsEnabled;
            CanSaveWindowsStartupSetting = true;
            WindowsStartupStatus = "";
        }
        catch (Exception)
        {
            // Saving is blocked so that a state the user never saw loaded is not written back.
            CanSaveWindowsStartupSetting = false;
            WindowsStartupStatus = "Не удалось прочитать настройки автозапуска Windows. Откройте настройки повторно.";
        }
    }

    public RelayCommand SaveWindowsStartupSettingCommand { get; }

    private void SaveWindowsStartupSetting()
    {
        if (!CanSaveWindowsStartupSetting)
        {
            return;
        }

        try
        {
            _windowsStartupService.SetEnabled(WindowsStartupEnabled);
            _savedWindowsStartupEnabled = WindowsStartupEnabled;
            WindowsStartupStatus = "";
        }
        catch (Exception)
        {
            // The toggle goes back to the last persisted state. For example, if the user switches
            // it on and SetEnabled throws, it returns to off.
            WindowsStartupEnabled = _savedWindowsStartupEnabled;
            WindowsStartupStatus = "Не удалось изменить автозапуск Windows. Попробуйте ещё раз.";
        }
    }

    public UpdateIntervalOption[] UpdateCheckIntervals { get; }
    public int UpdateCheckIntervalMinutes
    {
        get;
        set => Set(ref field, value);
    }
    public string UpdateCheckStatus
    {
        get;
        private set => Set(ref field, value);
    }
    public string UpdateIntervalStatus
    {
        get;
        private set => Set(ref field, value);
    }
    public bool CanCheckForUpdates
    {
        get;
        private set => Set(ref field, value);
    }
    public bool CanSaveUpdateInterval
    {
        get;
        private set => Set(ref field, value);
    }

    public AsyncRelayCommand SaveUpdateIntervalCommand { get; }

    private async Task SaveUpdateInterval()
    {
        if (!CanSaveUpdateInterval)
        {
            return;
        }

        // Clearing the flag before the await makes a second call return at the guard. The finally
        // block restores it after both success and failure.
        CanSaveUpdateInterval = false;
        try
        {
            await _updateSettingsService.SetUpdateCheckIntervalMinutesAsync(UpdateCheckIntervalMinutes);
            UpdateIntervalStatus = "Интервал сохранён.";
        }
        catch (Exception)
        {
            UpdateIntervalStatus = "Не удалось сохранить интервал. Попробуйте ещё раз.";
        }
        finally
        {
            CanSaveUpdateInterval = true;
        }
    }

    public AsyncRelayCommand CheckForApplicationUpdatesCommand { get; }

    private async Task CheckForApplicationUpdates()
    {
        if (!CanCheckForUpdates)
        {
            return;
        }

        CanCheckForUpdates = false;
        UpdateCheckStatus = "Проверяем обновления. Если найдём новую версию — скачаем её.";
        try
        {
            var result = await _sender.Send(new CheckForUpdatesRequest());
            // Result values not listed here fall through to the generic failure text.
            UpdateCheckStatus = result switch
            {
                UpdateCheckResult.Checked => "Установлена последняя версия приложения.",
                UpdateCheckResult.Downloaded => "Обновление найдено и скачано.",
                UpdateCheckResult.Unavailable => "Проверка доступна в установленном приложении или тестовом режиме.",
                UpdateCheckResult.AlreadyCheckingOrDownloading => "Проверка или скачивание уже выполняется. Попробуйте позже.",
                _ => "Не удалось проверить или скачать обновление. Попробуйте ещё раз."
            };
        }
        catch (Exception)
        {
            // A thrown exception gets a different message from a failed result returned by the
            // handler.
            UpdateCheckStatus = "Не удалось проверить обновления. Попробуйте ещё раз.";
        }
        finally
        {
            CanCheckForUpdates = true;
        }
    }

    public bool AutomaticUpdatesEnabled
    {
        get;
        set => Set(ref field, value);
    }

    public AsyncRelayCommand SaveAutomaticUpdatesSettingCommand { get; }

    /// <summary>
    /// There is no try here, so failures from the service reach the command.
    /// </summary>
    private Task SaveAutomaticUpdatesSetting() => 
        _updateSettingsService.SetAutomaticUpdatesEnabledAsync(AutomaticUpdatesEnabled);

    public bool AutomaticNewPluginInstallationEnabled
    {
        get;
        set => Set(ref field, value);
    }

    public bool AutomaticPluginUpdatesEnabled
    {
        get;
        set => Set(ref field, value);
    }

    public AsyncRelayCommand SaveAutomaticNewPluginInstallationSettingCommand { get; }

    private async Task SaveAutomaticNewPluginInstallationSetting()
    {
        // The setting is persisted before the check. If persisting throws, no check request is
        // sent; the check runs only when the option was turned on.
        await _updateSettingsService.SetAutomaticNewPluginInstallationEnabledAsync(AutomaticNewPluginInstallationEnabled);
        if (AutomaticNewPluginInstallationEnabled)
        {
            await _sender.Send(new CheckNewPluginsRequest(null));
        }
    }

    public AsyncRelayCommand SaveAutomaticPluginUpdatesSettingCommand { get; }

    private Task SaveAutomaticPluginUpdatesSetting() =>
        _updateSettingsService.SetAutomaticPluginUpdatesEnabledAsync(AutomaticPluginUpdatesEnabled);

    public bool AutomaticPluginRepairEnabled
    {
        get;
        set => Set(ref field, value);
    }

    public bool CanSaveAutomaticPluginRepairSetting
    {
        get;
        private set => Set(ref field, value);
    }

    public AsyncRelayCommand SaveAutomaticPluginRepairSettingCommand { get; }

    private async Task SaveAutomaticPluginRepairSetting()
    {
        // The value is captured once, so changes made in the UI during the awaits don't alter what
        // is persisted or recorded as saved.
        var requestedValue = AutomaticPluginRepairEnabled;
        CanSaveAutomaticPluginRepairSetting = false;
        try
        {
            await _updateSettingsService.SetAutomaticPluginRepairEnabledAsync(requestedValue);
            // The snapshot is updated right after a successful persist. If the repair check then
            // throws, the catch resets the toggle to this same value, so an option that was
            // actually saved stays on.
            _savedAutomaticPluginRepairEnabled = requestedValue;
            if (requestedValue)
            {
                await _sender.Send(new CheckBrokenPluginInstallationsRequest());
            }
        }
        catch
        {
            AutomaticPluginRepairEnabled = _savedAutomaticPluginRepairEnabled;
            // The exception is rethrown after the rollback, unlike the interval save, which turns
            // failures into status text.
            throw;
        }
        finally
        {
            CanSaveAutomaticPluginRepairSetting = true;
        }
    }

    /// <summary>
    /// Pairs an interval in minutes with the label shown for it.
    /// </summary>
    public record UpdateIntervalOption(int Minutes, string Label);
}
