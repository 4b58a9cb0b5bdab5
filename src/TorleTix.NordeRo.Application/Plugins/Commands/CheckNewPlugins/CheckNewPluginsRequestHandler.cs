/*
 * Installs newly available plugins automatically, but only when that option is enabled in the
 * update settings. If the request names a plugin, the handler looks that plugin up to find its one
 * application group; otherwise it takes every remote application group. For each group it loads
 * the plugin catalog, keeps only the requested plugin when one is named, and hands each remaining
 * plugin to the automatic installation service. Groups and plugins are handled one after another,
 * never in parallel.
 */
using TorleTix.NordeRo.Application.ModifiableApplications;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Application.Plugins.AutomaticInstallation;
using TorleTix.NordeRo.Application.Desktop.Updates;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.CheckNewPlugins;

internal sealed class CheckNewPluginsRequestHandler : IRequestHandler<CheckNewPluginsRequest>
{
	private readonly IUpdateSettingsService _updateSettingsService;
	private readonly IRemoteModifiableApplicationGroupRepository _applicationGroupRepository;
	private readonly IRemotePluginRepository _remotePluginRepository;
	private readonly PluginCatalogProvider _pluginCatalogProvider;
	private readonly IAutomaticNewPluginInstallationService _installationService;

	public CheckNewPluginsRequestHandler(
		IUpdateSettingsService updateSettingsService,
		IRemoteModifiableApplicationGroupRepository applicationGroupRepository,
		IRemotePluginRepository remotePluginRepository,
		PluginCatalogProvider pluginCatalogProvider,
		IAutomaticNewPluginInstallationService installationService)
	{
		_updateSettingsService = updateSettingsService;
		_applicationGroupRepository = applicationGroupRepository;
		_remotePluginRepository = remotePluginRepository;
		_pluginCatalogProvider = pluginCatalogProvider;
		_installationService = installationService;
	}

	public async Task Handle(CheckNewPluginsRequest request, CancellationToken cancellationToken)
	{
		// When the setting is off, nothing is fetched and nothing is installed.
		if (!_updateSettingsService.AutomaticNewPluginInstallationEnabled)
			return;

		var applicationGroupIds = await GetApplicationGroupIdsAsync(
			request,
			cancellationToken).ConfigureAwait(false);

		foreach (var applicationGroupId in applicationGroupIds)
		{
			var plugins = await _pluginCatalogProvider.GetAsync(
				[applicationGroupId],
				cancellationToken).ConfigureAwait(false);

			// Without a plugin id, the predicate is true for every plugin, so the group's whole
			// catalog is passed on.
			var targetPlugins = plugins
				.Where(plugin =>
					request.PluginId is null ||
					plugin.Id == request.PluginId)
				.ToArray();

			foreach (var plugin in targetPlugins)
			{
				// The installation service decides per plugin whether to install. Each call is
				// awaited before the next one starts.
				await _installationService.TryInstallAsync(
					plugin,
					cancellationToken).ConfigureAwait(false);
			}
		}
	}

	private async Task<IReadOnlyList<ModifiableApplicationGroupId>> GetApplicationGroupIdsAsync(
		CheckNewPluginsRequest request,
		CancellationToken cancellationToken)
	{
		// A named plugin costs one remote lookup, and only its own group's catalog is loaded
		// instead of every group's.
		if (request.PluginId is not null)
		{
			var plugin = await _remotePluginRepository.GetAsync(
				request.PluginId,
				cancellationToken).ConfigureAwait(false);

			return [plugin.ApplicationGroupId];
		}

		var applicationGroups = await _applicationGroupRepository.GetAsync(
			cancellationToken).ConfigureAwait(false);

		return applicationGroups
			.Select(group => group.Id)
			.ToArray();
	}
}
