using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using BRIGHT.Shared.Abstractions.License;
using BRIGHT.Shared.Abstractions.Settings;

namespace BRIGHT.Shared.Implementation.License;

/// <summary>
/// Service for managing licenses in the BRIGHT system.
/// Handles fetching license modules and setting up the database connection.
/// </summary>
public class LicenseService : ILicenseService
{
    /// <summary>
    /// The repository instance for accessing license data.
    /// </summary>
    private readonly ILicenseRepository _licenseRepository;

    /// <summary>
    /// Constructor for LicenseService.
    /// </summary>
    public LicenseService(ILicenseRepository licenseRepository) =>
        _licenseRepository = licenseRepository;

    /// <summary>
    /// Retrieves all license modules with the given active state from the repository.
    /// </summary>
    /// <param name="isActive"></param>
    /// <returns></returns>
    public async Task<IEnumerable<ILicenseModule>> GetAllActiveLicenseModules(bool isActive)
    {
        try
        {
            // Errors are written to the console and rethrown with the original stack trace.
            return await _licenseRepository.FetchAllActiveLicenseModules(isActive);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// Opens a connection to the database using the provided connection information.
    /// </summary>
    /// <param name="connectionInfo"></param>
    /// <returns></returns>
    public async Task<bool> OpenConnection(IConnectionInfo connectionInfo)
    {
        try
        {
            // Only a connection that passes the test is handed to the repository; a failed test
            // leaves any previously set connection in place. An exception from the test reaches
            // the caller.
            var canConnect = await connectionInfo.IsValidConnection();

            if (canConnect)
                _licenseRepository.SetConnection(connectionInfo);

            return canConnect;
        }
        catch (Exception)
        {
            throw;
        }
    }
}
