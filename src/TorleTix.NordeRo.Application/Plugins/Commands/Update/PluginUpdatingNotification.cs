using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Domain.Plugins;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Update;

/// <summary>
/// Notification published when a plugin update is starting.
/// This allows other parts of the system to prepare for the update.
/// </summary>
/// <param name="Key">The unique installation key containing GroupId and PluginId.</param>
/// <param name="PluginVersionId">The version being updated to.</param>
/// <param name="IsAutoUpdate">Whether this is an automatic update (true) or manual update (false).</param>
public sealed record PluginUpdatingNotification(
    PluginInstallationKey Key,
    PluginVersionId PluginVersionId,
    bool IsAutoUpdate
) : INotification;
