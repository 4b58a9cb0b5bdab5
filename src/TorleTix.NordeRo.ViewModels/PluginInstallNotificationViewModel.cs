/*
 * Holds a plugin and one of its versions for an install prompt; SetData must run before
 * PluginName, VersionName or Install are used, since they dereference the stored values without
 * null checks. Install sends one install request for that plugin, version and application group.
 */
using TorleTix.NordeRo.Application.Plugins.Commands.Install;
using TorleTix.NordeRo.Domain.Plugins;
using TorleTix.UI.Common.Base;
using TorleTix.UI.Helpers.Attributes;
using MediatR;

namespace TorleTix.NordeRo.ViewModels;

[AutoRelayCommand]
public sealed class PluginInstallNotificationViewModel(IMediator mediator) : BaseViewModel
{
    #region Properties

    public string PluginName => _plugin!.Name;

    public string VersionName => _version!.Name;

    private PluginViewModel? _plugin;
    private PluginVersion? _version;

    #endregion

    #region Commands

    [AutoAsyncRelayCommand(AllowConcurrentExecutions = false)]
    private async Task Install()
    {
        await mediator.Send(new InstallPluginRequest
        {
            ApplicationGroupId = _plugin!.ApplicationGroupId,
            PluginId = _plugin!.Id,
            VersionId = _version!.Id
        });
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Notifies both name properties because they read the fields directly.
    /// </summary>
    public void SetData(PluginViewModel plugin, PluginVersion version)
    {
        _plugin = plugin;
        _version = version;

        OnPropertyChanged(nameof(PluginName));
        OnPropertyChanged(nameof(VersionName));
    }

    #endregion
}
