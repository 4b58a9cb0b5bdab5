namespace TorleTix.NordeRo.Domain.Entities;

/// <summary>
/// Holds nothing: it only makes this namespace exist, because the view models import it.
/// </summary>
internal static class EntitiesNamespace
{
} // EntitiesNamespace
