using BRIGHT.Shared.Abstractions.Settings;
using BRIGHT.Shared.Implementation.Converters;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BRIGHT.Shared.Implementation.Settings;

/// <summary>
/// Has no members, so it saves as "{}" and loads as a default instance.
/// </summary>
public class UserSettings : ISettingsBaseModel
{
}
