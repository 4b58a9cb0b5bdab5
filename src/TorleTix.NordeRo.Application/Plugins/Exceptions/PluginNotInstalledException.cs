/*
 * Signals that a plugin is not installed for an application group, naming both ids in the message;
 * as an InvalidOperationException it is also caught by handlers for that base type.
 */
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;

namespace TorleTix.NordeRo.Application.Plugins.Exceptions;

public sealed class PluginNotInstalledException : InvalidOperationException
{
    public PluginNotInstalledException(
        ModifiableApplicationGroupId applicationGroupId,
        PluginId pluginId)
        : base($"Plugin '{pluginId}' is not installed for application group '{applicationGroupId}'.")
    {
    }
}
