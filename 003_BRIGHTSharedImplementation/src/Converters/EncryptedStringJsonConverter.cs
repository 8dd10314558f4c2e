using System.Text.Json;
using System.Text.Json.Serialization;
using BRIGHT.Shared.Implementation.Helpers;

namespace BRIGHT.Shared.Implementation.Converters;

/// <summary>
/// Custom JSON converter for encrypted strings.
/// </summary>
public sealed class EncryptedStringJsonConverter : JsonConverter<string>
{
    /// <summary>
    /// Reads the JSON string and decrypts it before returning the result.
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="typeToConvert"></param>
    /// <param name="options"></param>
    /// <returns></returns>
    public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // A JSON null reads back as an empty string, so a property using this converter is never
        // null after deserialization.
        if (reader.TokenType == JsonTokenType.Null)
        {
            return string.Empty;
        }
        return BrightEncryptorHelper.DecryptBright(reader.GetString() ?? string.Empty);
    }

    /// <summary>
    /// Writes the string value after encrypting it.
    /// </summary>
    /// <param name="writer"></param>
    /// <param name="value"></param>
    /// <param name="options"></param>
    public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
    {
        // Null and empty values are written as an empty JSON string without encryption; reading
        // that back gives an empty string again.
        if (string.IsNullOrEmpty(value))
        {
            writer.WriteStringValue(string.Empty);
            return;
        }
        var encrypted = BrightEncryptorHelper.EncryptBright(value);
        writer.WriteStringValue(encrypted ?? string.Empty);
    }
}
