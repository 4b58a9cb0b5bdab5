using TorleTix.NordeRo.Domain.ModifiableApplications;

namespace TorleTix.NordeRo.Application.ModifiableApplications;

public interface IApplicationConfigurationService
{
    /// <summary>
    /// Writes the group's Revit settings into the programs' configuration files and returns how
    /// many programs were handled.
    /// </summary>
    int Apply(ModifiableApplicationGroup group);
}
