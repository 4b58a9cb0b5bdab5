using TorleTix.NordeRo.Application.Plugins.Installation;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Install;

/// <summary>
/// Reports an install or update that failed after its start was announced, by key alone.
/// </summary>
public sealed record PluginInstallationFailedNotification(PluginInstallationKey Key)
: INotification;
