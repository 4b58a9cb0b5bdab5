/*
 * Identifies a plugin within an application group; record value equality makes identical pairs
 * compare equal.
 */
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;

namespace TorleTix.NordeRo.Application.Plugins.Installation;

public sealed record class PluginInstallationKey(
    ModifiableApplicationGroupId ApplicationGroupId,
    PluginId PluginId);
