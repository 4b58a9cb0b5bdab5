/*
 * Validates a group's Revit settings, saves them to the settings store, then applies the whole
 * group through the configuration service and returns that service's integer result.
 */
using MediatR;

namespace TorleTix.NordeRo.Application.ModifiableApplications.Commands.SaveAndApplySettings;

/// <summary>
/// Обёртка вокруг интерфейсов сохранения настроек и конфигурационных файлов, позволяющих
/// одновременно сохранить настройки и применить их к Revit.
/// </summary>
internal sealed class SaveAndApplyRevitSettingsRequestHandler(
    IApplicationSettingsStore settingsStore,
    IApplicationConfigurationService configurationService) : IRequestHandler<SaveAndApplyRevitSettingsRequest, int>
{
    public async Task<int> Handle(SaveAndApplyRevitSettingsRequest request, CancellationToken ct)
    {
        // Validation runs first, so settings that fail it are neither saved nor applied.
        RevitSettingsValidation.Validate(request.Group.RevitSettings);

        await settingsStore.SaveAsync(request.Group.Id, request.Group.RevitSettings, ct)
            .ConfigureAwait(false);

        try
        {
            return configurationService.Apply(request.Group);
        }
        catch (Exception exception)
        {
            // Failures while applying are wrapped because the settings are already saved at this
            // point; the original exception is kept as the inner exception.
            throw new InvalidOperationException(
                "Настройки сохранены в AppData, но применить их к Revit не удалось. Проверьте доступ к файлам Revit и RSN.ini.",
                exception);
        }
    }
}
