/*
 * Represents one version row of a plugin. SetData must run first to bind the owning
 * PluginViewModel and the version, and it then fills Status and the upload time text. The row
 * listens to the plugin's PropertyChanged and recomputes Status whenever InstalledVersion is
 * raised. Its Install command sends a request for this exact version.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using TorleTix.NordeRo.Application.Plugins.Commands.Install;
using TorleTix.NordeRo.Domain.Plugins;
using TorleTix.NordeRo.ViewModels.Enums;
using TorleTix.UI.Commands;
using TorleTix.UI.Common.Base;
using TorleTix.UI.Helpers.Attributes;
using MediatR;

namespace TorleTix.NordeRo.ViewModels;

[AutoRelayCommand]
public class RemotePluginVersionItemViewModel(IMediator mediator) : BaseViewModel
{
    private PluginViewModel _plugin = null!;
    private PluginVersion _version = null!;

    public PluginVersionId Id => _version.Id;
    public string Name => _version.Name;
    public DateTimeOffset UploadTime => _version.UploadTime;
    public PluginVersionStatusType Status { get; private set => Set(ref field, value); }
    public string UploadTimeString { get; set => Set(ref field, value); } = null!;

    #region Команда установки версии (Install)

    public AsyncRelayCommand InstallCommand { get; }

    /// <summary>
    /// Depends only on the owning plugin's license flag, not on this version's own status.
    /// </summary>
    private bool IsInstallCommandEnable() => _plugin.IsLicenseActive;

    private async Task Install()
    {
        var request = new InstallPluginRequest
        {
            ApplicationGroupId = _plugin.ApplicationGroupId,
            PluginId = _plugin.Id,
            VersionId = Id
        };
        await mediator.Send(request);
    }

    #endregion

    public void SetData(PluginViewModel pluginViewModel, PluginVersion version)
    {
        _plugin = pluginViewModel;
        _plugin.PropertyChanged += OnPluginPropertyChanged;
        _version = version;
        UpdateStatus();
        UploadTimeString = GetPluginUploadTime();
    }

    public void UpdateStatus()
    {
        Status = GetPluginVersionStatusType();
    }

    private void OnPluginPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(PluginViewModel.InstalledVersion))
            return;

        Status = GetPluginVersionStatusType();
    }

    private PluginVersionStatusType GetPluginVersionStatusType()
    {
        // Order decides. The installed version is Current even if it is locked or the plugin is
        // required. Other versions of a required plugin are Undefined, locked ones are Expired,
        // and the rest are Install.
        if (_plugin.InstalledVersion?.Id == _version.Id)
            return PluginVersionStatusType.Current;

        if (_plugin.IsRequired)
            return PluginVersionStatusType.Undefined;

        if (_version.IsLocked)
            return PluginVersionStatusType.Expired;

        return PluginVersionStatusType.Install;
    }

    /// <summary>
    /// Produces a day without a leading zero, the full month name from the current UI culture, a
    /// comma, then the four-digit year.
    /// </summary>
    private string GetPluginUploadTime() => UploadTime.ToString("d MMMM, yyyy", CultureInfo.CurrentUICulture);
}
