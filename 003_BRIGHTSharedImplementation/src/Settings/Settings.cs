/*
 * General settings: an AppCastUrl plus any unrecognised JSON properties, kept by JsonExtensionData
 * so they survive a load and save.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using BRIGHT.Shared.Abstractions.Settings;

namespace BRIGHT.Shared.Implementation.Settings;

public class Settings : ISettings
{
    public string? AppCastUrl { get; set; }

    [JsonExtensionData]
    public Dictionary<string, JsonElement>? AdditionalProperties { get; set; }
}
