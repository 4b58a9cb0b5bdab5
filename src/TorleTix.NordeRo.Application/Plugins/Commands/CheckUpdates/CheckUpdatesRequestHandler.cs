/*
 * Brings plugins up to date across all remote application groups, then tries to install new ones.
 * The handler first gathers each group's catalog into plugin sets. It then walks them in order:
 * required plugins are installed or updated whenever their latest version differs, while other
 * plugins are updated only when automatic updates are on, a licence grants access and the latest
 * version is newer. The first required plugin that triggers an install or update ends the scan.
 * Automatic new-plugin installation runs once over all the gathered sets, either at that early
 * exit or after the full scan.
 */
using System.Collections.Generic;
using TorleTix.NordeRo.Application.ModifiableApplications;
using TorleTix.NordeRo.Application.Plugins.AutomaticInstallation;
using TorleTix.NordeRo.Application.Plugins.Commands.Install;
using TorleTix.NordeRo.Application.Plugins.Commands.Update;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;
using TorleTix.NordeRo.Application.Desktop.Updates;
using TorleTix.NordeRo.Licensing.Licenses;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.CheckUpdates;

internal sealed class CheckUpdatesRequestHandler : IRequestHandler<CheckUpdatesRequest>
{
	private readonly IUpdateSettingsService _updateSettingsService;
	private readonly ILicenseService _licenseService;
	private readonly IRemoteModifiableApplicationGroupRepository _applicationGroupRepository;
	private readonly PluginCatalogProvider _pluginCatalogProvider;
	private readonly IAutomaticNewPluginInstallationService _automaticInstallationService;
	private readonly ISender _sender;

	public CheckUpdatesRequestHandler(
		IUpdateSettingsService updateSettingsService,
		ILicenseService licenseService,
		IRemoteModifiableApplicationGroupRepository applicationGroupRepository,
		PluginCatalogProvider pluginCatalogProvider,
		IAutomaticNewPluginInstallationService automaticInstallationService,
		ISender sender)
	{
		_updateSettingsService = updateSettingsService;
		_licenseService = licenseService;
		_applicationGroupRepository = applicationGroupRepository;
		_pluginCatalogProvider = pluginCatalogProvider;
		_automaticInstallationService = automaticInstallationService;
		_sender = sender;
	}

	public async Task Handle(CheckUpdatesRequest request, CancellationToken cancellationToken)
	{
		var applicationGroups = await _applicationGroupRepository.GetAsync(cancellationToken).ConfigureAwait(false);

		// Catalogs for all groups are loaded before any update is sent. Both the update pass and
		// the installation pass work from these same lists, which are not fetched again.
		var pluginSets = new List<PluginSet>(applicationGroups.Count);

		foreach (var applicationGroup in applicationGroups)
		{
			var plugins = await _pluginCatalogProvider.GetAsync([applicationGroup.Id], cancellationToken).ConfigureAwait(false);

			pluginSets.Add(new PluginSet(applicationGroup.Id, plugins));
		}

		foreach (var pluginSet in pluginSets)
		{
			foreach (var plugin in pluginSet.Plugins)
			{
				if (plugin is null)
					continue;

				// Only a required plugin's install or update returns true. For example, with group
				// A holding an optional plugin and then an outdated required one, the optional
				// update is sent and the scan goes on. The required update then returns true,
				// installation runs, and group B is never checked for updates.
				if (await TryUpdateAsync(plugin, pluginSet.ApplicationGroupId, cancellationToken).ConfigureAwait(false))
				{
					await InstallNewPluginsAsync(pluginSets, cancellationToken).ConfigureAwait(false);
					return;
				}
			}
		}
		// This is reached when no required plugin needed work, and it gives the same installation
		// pass as the early exit.
		await InstallNewPluginsAsync(pluginSets, cancellationToken).ConfigureAwait(false);
	}

	private async Task<bool> TryUpdateAsync(
		Plugin plugin,
		ModifiableApplicationGroupId applicationGroupId,
		CancellationToken cancellationToken)
	{
		// Required plugins skip the automatic-updates setting and the licence check entirely.
		if (plugin.IsRequired)
			return await TryUpdateMasterPluginAsync(plugin, applicationGroupId, cancellationToken).ConfigureAwait(false);
		if (!_updateSettingsService.AutomaticPluginUpdatesEnabled)
			return false;
		var canUpdate = await CanUpdatePluginAsync(plugin, cancellationToken).ConfigureAwait(false);
		if (!canUpdate)
			return false;

		// The null-forgiving operator relies on CanUpdatePluginAsync having already rejected a
		// missing latest version.
		await _sender.Send(new UpdatePluginRequest
		{
			ApplicationGroupId = applicationGroupId,
			PluginId = plugin.Id,
			VersionId = plugin.LastAvailableVersion!.Id,
			IsAutoUpdate = true
		}, cancellationToken).ConfigureAwait(false);

		// Returning false even after sending an update lets the caller keep scanning, so several
		// optional plugins can be updated in one run.
		return false;
	}

	private async Task<bool> TryUpdateMasterPluginAsync(
		Plugin plugin,
		ModifiableApplicationGroupId applicationGroupId,
		CancellationToken cancellationToken)
	{
		if (!plugin.IsRequired)
			return false;

		if (plugin.LastAvailableVersion is null)
			return false;

		// A missing installed version gives null, which never equals the latest id, so that case
		// falls through to the install branch below.
		var isSameVersion = plugin.InstalledVersion?.Id == plugin.LastAvailableVersion.Id;

		if (isSameVersion)
			return false;

		if (plugin.InstalledVersion is null)
		{
			await _sender.Send(new InstallPluginRequest
			{
				ApplicationGroupId = applicationGroupId,
				PluginId = plugin.Id,
				VersionId = plugin.LastAvailableVersion.Id,
				IsAutoInstall = true
			}, cancellationToken).ConfigureAwait(false);

			return true;
		}

		await _sender.Send(new UpdatePluginRequest
		{
			ApplicationGroupId = applicationGroupId,
			PluginId = plugin.Id,
			VersionId = plugin.LastAvailableVersion.Id,
			IsAutoUpdate = true
		}, cancellationToken).ConfigureAwait(false);

		return true;
	}


	private async Task<bool> CanUpdatePluginAsync(Plugin plugin, CancellationToken cancellationToken)
	{
		if (plugin.InstalledVersion is null)
			return false;

		if (plugin.LastAvailableVersion is null)
			return false;

		if (plugin.LastAvailableVersion.IsLocked)
			return false;

		// The licence is asked about only after the cheaper local checks have passed.
		var hasAccess = await _licenseService.HasPluginAccessAsync(plugin.Id.Value, cancellationToken).ConfigureAwait(false);

		if (!hasAccess)
			return false;

		// The comparison uses upload times, not version ids. A latest version uploaded after the
		// installed one gives true; an equal or earlier time gives false, so no downgrade is sent.
		return plugin.LastAvailableVersion.UploadTime > plugin.InstalledVersion.UploadTime;
	}
	
	private async Task InstallNewPluginsAsync(
		IReadOnlyList<PluginSet> pluginSets,
		CancellationToken cancellationToken)
	{
		foreach (var pluginSet in pluginSets)
		{
			foreach (var plugin in pluginSet.Plugins)
			{
				await _automaticInstallationService.TryInstallAsync(
					plugin,
					cancellationToken).ConfigureAwait(false);
			}
		}
	}		
		
	/// <summary>
	/// Pairs a group id with its catalog, so updates are sent for the right group.
	/// </summary>
	private sealed record PluginSet(ModifiableApplicationGroupId ApplicationGroupId, IReadOnlyList<Plugin> Plugins);
}
