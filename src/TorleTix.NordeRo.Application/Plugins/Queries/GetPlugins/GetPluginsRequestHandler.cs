/*
 * Answers a GetPluginsRequest by asking the PluginCatalogProvider for the plugins of the requested
 * application groups and returning its task directly, so how the catalog is built is up to the
 * provider.
 */
using TorleTix.NordeRo.Domain.Plugins;

using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Queries.GetPlugins;

internal sealed class GetPluginsRequestHandler : IRequestHandler<GetPluginsRequest, IReadOnlyList<Plugin>>
{
    private readonly PluginCatalogProvider pluginCatalogProvider;

    public GetPluginsRequestHandler(PluginCatalogProvider pluginCatalogProvider)
    {
        this.pluginCatalogProvider = pluginCatalogProvider;
    }

    public Task<IReadOnlyList<Plugin>> Handle(
        GetPluginsRequest request,
        CancellationToken cancellationToken)
    {
        return pluginCatalogProvider.GetAsync(request.ApplicationGroupIds, cancellationToken);
    }
}
