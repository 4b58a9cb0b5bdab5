/*
 * Contract for queuing an installation key for automatic plugin repair.
 */
using TorleTix.NordeRo.Application.Plugins.Installation;

namespace TorleTix.NordeRo.Application.Plugins.Repair;

public interface IAutomaticPluginRepairService
{
    void Enqueue(PluginInstallationKey key);
}
