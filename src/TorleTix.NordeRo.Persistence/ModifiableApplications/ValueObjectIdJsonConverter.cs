/*
 * Lets System.Text.Json store a BaseValueObjectId subtype as just its wrapped value, and rebuild
 * the id from that raw value when reading.
 */
using TorleTix.NordeRo.Domain._common;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TorleTix.NordeRo.Persistence.ModifiableApplications;

public class ValueObjectIdJsonConverter<TId, TValue> : JsonConverter<TId>
    where TId : BaseValueObjectId<TId, TValue>
{
    public override TId Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var value = JsonSerializer.Deserialize<TValue>(ref reader, options);
        // TId needs a public constructor taking one TValue argument, or Activator throws.
        return (TId)Activator.CreateInstance(typeof(TId), value!)!;
    }

    public override void Write(Utf8JsonWriter writer, TId value, JsonSerializerOptions options)
    {
        JsonSerializer.Serialize(writer, value.Value, options);
    }
}
