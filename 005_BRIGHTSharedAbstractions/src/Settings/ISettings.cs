/*
 * Settings contract carrying a single optional AppCastUrl string.
 */
namespace BRIGHT.Shared.Abstractions.Settings;

public interface ISettings
{
    string? AppCastUrl { get; set; }
}
