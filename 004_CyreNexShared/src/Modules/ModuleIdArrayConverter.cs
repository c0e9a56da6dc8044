using System.Text.Json;
using System.Text.Json.Serialization;

namespace CyreNex.Shared.Modules;

/// <summary>
/// Writes module ids by name; reads names (any case) or numbers, and skips the ids this build
/// does not know, so a newer server does not break an older client.
/// </summary>
public sealed class ModuleIdArrayConverter : JsonConverter<ModuleId[]>
{
    public override bool HandleNull => true;

    public override ModuleId[] Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
            return Array.Empty<ModuleId>();
        if (reader.TokenType != JsonTokenType.StartArray)
            throw new JsonException("EnabledModules must be an array.");

        var ids = new List<ModuleId>();
        while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
        {
            if (reader.TokenType == JsonTokenType.String
                && Enum.TryParse<ModuleId>(reader.GetString(), ignoreCase: true, out var byName)
                && Enum.IsDefined(byName))
                ids.Add(byName);
            else if (reader.TokenType == JsonTokenType.Number
                && reader.TryGetInt32(out var n) && Enum.IsDefined(typeof(ModuleId), n))
                ids.Add((ModuleId)n);
        }
        return ids.ToArray();
    }

    public override void Write(Utf8JsonWriter writer, ModuleId[] value, JsonSerializerOptions options)
    {
        writer.WriteStartArray();
        foreach (var id in value ?? [])
            writer.WriteStringValue(id.ToString());
        writer.WriteEndArray();
    }
}
