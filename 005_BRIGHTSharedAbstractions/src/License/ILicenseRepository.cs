/*
 * Fetches license modules asynchronously for a bool flag; connection info comes through a separate
 * setter.
 */
using BRIGHT.Shared.Abstractions.Settings;

namespace BRIGHT.Shared.Abstractions.License;

public interface ILicenseRepository
{
    Task<IEnumerable<ILicenseModule>> FetchAllActiveLicenseModules(bool isActive);
    void SetConnection(IConnectionInfo connectionInfo);
}
