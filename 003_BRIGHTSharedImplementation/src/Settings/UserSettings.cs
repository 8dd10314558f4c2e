/*
 * Empty user-settings model with no properties; it serializes as an empty JSON object.
 */
using BRIGHT.Shared.Abstractions.Settings;

namespace BRIGHT.Shared.Implementation.Settings;

public class UserSettings : ISettingsBaseModel
{
}
