/*
 * Exposes license modules set through SetActiveLicenses and answers a bool for an int number.
 */
namespace BRIGHT.Shared.Abstractions.License;

public interface ILicenseStore
{
    IEnumerable<ILicenseModule> ActiveLicenses { get; }
    void SetActiveLicenses(IEnumerable<ILicenseModule> licenses);
    bool GetActiveLicense(int nummer);
}
