/*
 * A license module record with settable properties; all but its integer id are nullable.
 */
namespace BRIGHT.Shared.Abstractions.License;

public interface ILicenseModule
{
    int LicenseModuleId { get; set; }
    int? Number { get; set; }
    string? Description { get; set; }
    bool? ActiveYN { get; set; }
    DateTime? DateFrom { get; set; }
    DateTime? DateUntil { get; set; }
    int? Amount { get; set; }
}
