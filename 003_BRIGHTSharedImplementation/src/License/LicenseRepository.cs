using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BRIGHT.Shared.Abstractions.License;
using BRIGHT.Shared.Abstractions.Settings;
using Dapper;
using Microsoft.Data.SqlClient;

namespace BRIGHT.Shared.Implementation.License;

/// <summary>
/// Repository class for retrieving license modules from the database.
/// Implements the ILicenseRepository interface.
/// </summary>
public class LicenseRepository : ILicenseRepository
{
    /// <summary>
    /// Holds the connection information for the database from the backend file.
    /// </summary>
    private IConnectionInfo? _connectionInfo;

    /// <summary>
    /// Fetches all license modules with the given active state that are valid today.
    /// Throws if no connection is set or the table does not exist.
    /// </summary>
    /// <param name="isActive"></param>
    /// <returns>IEnumerable of license modules</returns>
    public async Task<IEnumerable<ILicenseModule>> FetchAllActiveLicenseModules(bool isActive)
    {
        // SetConnection must have been called first, normally through
        // LicenseService.OpenConnection after a successful test.
        if (_connectionInfo == null)
            throw new InvalidOperationException("Ophalen modules niet mogelijk, er is geen geldige verbinding met een database.");
        try
        {
            var connectionString = _connectionInfo.GetConnectionString();

            // A module is valid when DatumVanaf is not in the future and DatumTotEnMet is NULL or
            // not yet passed, by the database server clock. Rows with NULL DatumVanaf never match.
            const string query = """
                                 SELECT [LicentieModuleId] As LicenseModuleId,
                                        [Nummer] As Number,
                                        [Omschrijving] As Description,
                                        [ActiefJN] As ActiveYN,
                                        [DatumVanaf] As DateFrom,
                                        [DatumTotEnMet] As DateUntil,
                                        [Stuks] As Amount
                                 FROM [TblLicentieModule]
                                 WHERE [ActiefJN] = @isActive
                                   AND [DatumVanaf] <= GETDATE()
                                   AND ([DatumTotEnMet] IS NULL OR [DatumTotEnMet] >= GETDATE())
                                 """;

            await using var DBConnection = new SqlConnection(connectionString);
            // Dapper binds the anonymous member isActive to @isActive; rows are buffered, so they
            // outlive the connection.
            return await DBConnection.QueryAsync<LicenseModule>(query, new { isActive});
        }
        catch (SqlException sqlEx) when (sqlEx.Number == 208)
        {
            // SQL Server error 208 is an invalid object name; only that case is translated, other
            // SQL errors propagate unchanged.
            throw new InvalidOperationException("De Tabel TblLicentieModule bestaat niet", sqlEx);
        } 
    }

    /// <summary>
    /// Sets the connection information for this repository.
    /// </summary>
    /// <param name="connectionInfo"></param>
    public void SetConnection(IConnectionInfo connectionInfo) => _connectionInfo = connectionInfo;
}
