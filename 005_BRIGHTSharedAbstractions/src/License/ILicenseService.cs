/*
 * Asynchronously gets license modules for a bool flag, and opens a connection from given info,
 * returning a bool.
 */
using BRIGHT.Shared.Abstractions.Settings;

namespace BRIGHT.Shared.Abstractions.License;

public interface ILicenseService
{
    Task<IEnumerable<ILicenseModule>> GetAllActiveLicenseModules(bool isActive);
    Task<bool> OpenConnection(IConnectionInfo connectionInfo);
}
