/*
 * Lets System.Text.Json read and write values typed as IConnectionInfo by passing each one to the
 * serializer as the concrete ConnectionInfo class, with the same options.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using BRIGHT.Shared.Abstractions.Settings;
using BRIGHT.Shared.Implementation.Settings;

namespace BRIGHT.Shared.Implementation.Converters;

public class IConnectionInfoJsonConverter : JsonConverter<IConnectionInfo>
{
    public override IConnectionInfo? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return JsonSerializer.Deserialize<ConnectionInfo>(ref reader, options);
    }

    public override void Write(Utf8JsonWriter writer, IConnectionInfo value, JsonSerializerOptions options)
    {
        // The cast needs the value to be a ConnectionInfo; any other IConnectionInfo
        // implementation throws InvalidCastException here.
        JsonSerializer.Serialize(writer, (ConnectionInfo)value, options);
    }
}
