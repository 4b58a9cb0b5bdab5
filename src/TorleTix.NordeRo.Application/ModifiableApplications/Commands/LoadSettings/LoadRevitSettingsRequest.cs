using TorleTix.NordeRo.Domain.ModifiableApplications;
using MediatR;

namespace TorleTix.NordeRo.Application.ModifiableApplications.Commands.LoadSettings;

/// <summary>
/// Gives the Revit settings kept for the application group named by GroupId.
/// </summary>
public sealed record LoadRevitSettingsRequest(ModifiableApplicationGroupId GroupId) : IRequest<RevitSettings>;
