using TorleTix.NordeRo.Domain.Plugins;

namespace TorleTix.NordeRo.Application.Plugins.Download;

public interface IPluginArtifactSource
{
    /// <summary>
    /// Absolute address of the package of one plugin version.
    /// </summary>
    Uri GetDownloadUri(PluginId pluginId, PluginVersionId pluginVersionId);
}
