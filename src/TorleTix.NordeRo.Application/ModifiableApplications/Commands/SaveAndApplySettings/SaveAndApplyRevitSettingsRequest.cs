using TorleTix.NordeRo.Domain.ModifiableApplications;
using MediatR;

namespace TorleTix.NordeRo.Application.ModifiableApplications.Commands.SaveAndApplySettings;

/// <summary>
/// Saves the group's Revit settings and applies them; answers with the number of programs handled.
/// </summary>
public sealed record SaveAndApplyRevitSettingsRequest(ModifiableApplicationGroup Group) : IRequest<int>;
