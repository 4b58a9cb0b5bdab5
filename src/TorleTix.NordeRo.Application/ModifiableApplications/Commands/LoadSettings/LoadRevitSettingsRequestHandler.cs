/*
 * Loads the Revit settings stored for a group id, handing the store's own task straight back so
 * nothing else happens here.
 */
using TorleTix.NordeRo.Domain.ModifiableApplications;
using MediatR;

namespace TorleTix.NordeRo.Application.ModifiableApplications.Commands.LoadSettings;

internal sealed class LoadRevitSettingsRequestHandler(
    IApplicationSettingsStore settingsStore) : IRequestHandler<LoadRevitSettingsRequest, RevitSettings>
{
    public Task<RevitSettings> Handle(LoadRevitSettingsRequest request, CancellationToken ct)
        => settingsStore.LoadAsync(request.GroupId, ct);
}
