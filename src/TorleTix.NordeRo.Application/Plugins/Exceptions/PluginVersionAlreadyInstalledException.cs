using System;

using TorleTix.NordeRo.Domain.Plugins;

namespace TorleTix.NordeRo.Application.Plugins.Exceptions;

/// <summary>
/// Thrown when the requested (<see cref="PluginId"/>, <see cref="PluginVersionId"/>) pair is
/// already installed for the target ApplicationGroup.
/// </summary>
public sealed class PluginVersionAlreadyInstalledException : InvalidOperationException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PluginVersionAlreadyInstalledException"/> class.
    /// </summary>
    /// <param name="pluginId">The plugin that is already installed at the requested version.</param>
    /// <param name="pluginVersionId">The version that is already installed.</param>
    public PluginVersionAlreadyInstalledException(PluginId pluginId, PluginVersionId pluginVersionId)
        : base($"Plugin '{pluginId}' version '{pluginVersionId}' is already installed.")
    {
    }
}
