/*
 * Shows one modifiable application group in a list, exposing its id, its name and an icon chosen
 * by name, and opens a settings dialog for it. Opening first initializes the settings view model
 * with the group. It then turns off click-away closing on the host window, starts monitoring and
 * awaits the dialog. The finally block stops monitoring and restores the saved click-away value,
 * even if the dialog throws.
 */
using TorleTix.NordeRo.Domain.ModifiableApplications;
using MaterialDesignThemes.Wpf;
using TorleTix.UI.Commands;
using TorleTix.UI.Common.Base;
using TorleTix.UI.Helpers.Attributes;
using TorleTix.UI.Themes.Controls.Base;

namespace TorleTix.NordeRo.ViewModels;

[AutoRelayCommand]
public class ModifiableApplicationGroupListItemViewModel : BaseViewModel
{
    private readonly ModifiableApplicationGroupSettingsViewModel _settingsViewModel;
    private readonly BaseHostWindow _hostWindow;

    public ModifiableApplicationGroupListItemViewModel(
        ModifiableApplicationGroupSettingsViewModel settingsViewModel,
        BaseHostWindow hostWindow)
    {
        _settingsViewModel = settingsViewModel;
        _hostWindow = hostWindow;
    }

    public required ModifiableApplicationGroup Source { get; set => Set(ref field, value); }

    public ModifiableApplicationGroupId Id => Source.Id;

    public string Name => Source.Name;

    /// <summary>
    /// Only the exact name "Revit" maps to the account-box icon; any other name, including other
    /// casing, gets the plain settings icon.
    /// </summary>
    public PackIconKind Icon => Source.Name switch
    {
        "Revit" => PackIconKind.SettingsAccountBox,
        _ => PackIconKind.Settings
    };

    public AsyncRelayCommand OpenSettingsCommand { get; }
    private async Task OpenSettings()
    {
        await _settingsViewModel.InitializeAsync(Source);

        var closeOnClickAway = _hostWindow.IsCloseDialogHostOnClickAway;

        try
        {
            _hostWindow.SetCurrentValue(BaseHostWindow.IsCloseDialogHostOnClickAwayProperty, false);
            _settingsViewModel.StartMonitoring();
            await ShowDialogHost(_settingsViewModel, _hostWindow.DialogIdentifier);
        }
        finally
        {
            _settingsViewModel.StopMonitoring();
            _hostWindow.SetCurrentValue(BaseHostWindow.IsCloseDialogHostOnClickAwayProperty, closeOnClickAway);
        }
    }
}
