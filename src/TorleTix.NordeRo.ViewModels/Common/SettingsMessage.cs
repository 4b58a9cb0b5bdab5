/*
 * Immutable value-equality record holding a message and optional detail text.
 */
namespace TorleTix.NordeRo.ViewModels.Common
{
    /// <summary>
    /// Details is null unless a second argument is supplied.
    /// </summary>
    public sealed record SettingsMessage(string Message, string? Details = null);
}
