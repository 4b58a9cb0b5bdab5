using TorleTix.NordeRo.Domain.Plugins;

namespace TorleTix.NordeRo.Application.Plugins.AutomaticInstallation;

public interface IAutomaticNewPluginInstallationService
{
    /// <summary>
    /// Installs the plugin when it is new and automatic installation allows it; failures are logged,
    /// not thrown.
    /// </summary>
    Task TryInstallAsync(Plugin plugin, CancellationToken cancellationToken);
}
