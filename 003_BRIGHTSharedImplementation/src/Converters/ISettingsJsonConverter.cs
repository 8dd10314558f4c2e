/*
 * Lets System.Text.Json read and write values typed as ISettings by passing each one to the
 * serializer as the concrete Settings class, with the same options.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using BRIGHT.Shared.Abstractions.Settings;

namespace BRIGHT.Shared.Implementation.Converters;

public class ISettingsJsonConverter : JsonConverter<ISettings>
{
    public override ISettings? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return JsonSerializer.Deserialize<Settings.Settings>(ref reader, options);
    }

    public override void Write(Utf8JsonWriter writer, ISettings value, JsonSerializerOptions options)
    {
        // The cast needs the value to be a Settings instance; any other ISettings implementation
        // throws InvalidCastException.
        JsonSerializer.Serialize(writer, (Settings.Settings)value, options);
    }
}
