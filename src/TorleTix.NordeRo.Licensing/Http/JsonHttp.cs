/*
 * Shares one options object between writing request bodies and reading responses, so both use the
 * same web naming rules.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace TorleTix.NordeRo.Licensing.Http;

/// <summary>
/// JSON bodies for the licensing services: camelCase out, case-insensitive in.
/// </summary>
public static class JsonHttp
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

    public static HttpContent Content<T>(T value)
        => JsonContent.Create(value, options: Options);

    /// <summary>
    /// A body that deserializes to null, such as a literal JSON null, becomes a JsonException, so
    /// callers never get null.
    /// </summary>
    public static async Task<T> ReadAsync<T>(HttpContent content, CancellationToken cancellationToken = default)
        => await content.ReadFromJsonAsync<T>(Options, cancellationToken).ConfigureAwait(false)
            ?? throw new JsonException("Пустой ответ сервера.");
}
