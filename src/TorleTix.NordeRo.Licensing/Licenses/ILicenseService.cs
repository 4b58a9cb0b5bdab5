namespace TorleTix.NordeRo.Licensing.Licenses;

public interface ILicenseService
{
    /// <summary>Есть ли у пользователя кейс лицензии для выбранной группы.</summary>
    Task<bool> HasProductGroupAccessAsync(Guid productGroupId, CancellationToken cancellationToken = default);

    /// <summary>Есть ли у пользователя кейс лицензии для выбранного плагина.</summary>
    Task<bool> HasPluginAccessAsync(Guid pluginId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Null presumably means no expiry is known for the group.
    /// </summary>
    Task<DateTimeOffset?> GetProductGroupExpireTimeAsync(
        Guid productGroupId,
        CancellationToken cancellationToken = default);
}
