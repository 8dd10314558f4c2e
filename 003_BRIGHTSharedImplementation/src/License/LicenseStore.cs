using System.Collections.Generic;
using System.Linq;
using BRIGHT.Shared.Abstractions.License;

namespace BRIGHT.Shared.Implementation.License;

/// <summary>
/// Implementation of the <see cref="ILicenseStore"/> interface that stores active licenses in memory.
/// This class provides methods to set active licenses retrieved typically at login and to check
/// if a specific license is active based on its number.
/// </summary>
public class LicenseStore : ILicenseStore
{
    /// <summary>
    /// Stores the active licenses in memory as retrieved at logon.
    /// </summary>
    public IEnumerable<ILicenseModule> ActiveLicenses { get; private set; } = Enumerable.Empty<ILicenseModule>();
    
    /// <summary>
    /// Sets the active licenses in memory.
    /// </summary>
    /// <param name="licenses"></param>
    public void SetActiveLicenses(IEnumerable<ILicenseModule> licenses) => ActiveLicenses = licenses;

    /// <summary>
    /// Checks if a specific license is active based on its number.
    /// </summary>
    /// <param name="nummer"></param>
    /// <returns></returns>
    public bool GetActiveLicense(int nummer) => ActiveLicenses != null && ActiveLicenses.Any(lic => lic.Number == nummer);
}
