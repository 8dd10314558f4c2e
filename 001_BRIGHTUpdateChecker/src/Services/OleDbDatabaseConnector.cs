/*
 * Reads and writes update-progress rows for one product in the TblDnetUpdate table over OLE DB.
 * The constructor only checks and stores the connection string. Each method opens its own
 * connection, runs one parameterized command and disposes both when it returns, so no connection
 * is kept between calls. GetUpdateInProgress reports the first row whose progress is 1 or 2.
 * SetUpdateInitializedFlag inserts a new row at progress 1. SetUpdateProgress advances an existing
 * row by exactly one step.
 */
using System.Data;
using System.Data.OleDb;
using BRIGHT.Shared.Abstractions.Settings;
using BRIGHT.UpdateChecker.Exceptions;
using BRIGHT.UpdateChecker.ExtensionsMethods;
using BRIGHT.UpdateChecker.Interfaces;
using BRIGHT.UpdateChecker.Models;
using BRIGHT.UpdateChecker.Utility;
using NetSparkleUpdater;

namespace BRIGHT.UpdateChecker.Services;

/// <summary>
/// Database connector for access.
/// </summary>
internal class OleDbDatabaseConnector : IDatabaseConnector
{
    private readonly string _connectionString;

    /// <summary>
    /// Only rows at progress 1 or 2 for the product are selected, and the caller reads just the
    /// first row returned.
    /// </summary>
    private const string _getUpdateInProgressQuery = @"
SELECT Progress,InitializedUserName, InitializedDateTime 
FROM TblDnetUpdate 
WHERE 
Progress IN (1, 2) AND BrightProductNumber = @BrightProductNumber";

    /// <summary>
    /// The new row starts at progress 1, and its start time comes from the database clock through
    /// NOW() rather than from the client.
    /// </summary>
    private const string _setUpdateInitializedFlagQuery = @"
INSERT INTO TblDnetUpdate (BrightProductNumber, Progress, [Version], InitializedDateTime, InitializedUserName)
VALUES (@BrightProductNumber, 1, @Version, NOW(), @InitializedUserName)";

    private const string _setUpdateProgressCompletedQuery = @"
UPDATE TblDnetUpdate SET Progress = @Progress,CompletedDateTime = NOW() 
WHERE [Version] = @Version AND Progress = @Progress - 1 AND BrightProductNumber = @BrightProductNumber";

    private const string _setUpdateProgressQuery = @"
UPDATE TblDnetUpdate SET Progress = @Progress
WHERE [Version] = @Version AND Progress = @Progress - 1 AND BrightProductNumber = @BrightProductNumber";

    /// <summary>
    /// Initializes a new instance of the <see cref="OleDbDatabaseConnector"/> class.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    /// <exception cref="InvalidConnectionStringException"></exception>
    public OleDbDatabaseConnector(string connectionString)
    {
        // Validation happens before the string is stored, so every method can rely on
        // _connectionString having passed the Access check.
        if (!connectionString.IsValidAccessConnectionString())
        {
            throw new InvalidConnectionStringException(connectionString);
        }

        _connectionString = connectionString;
    }

    /// <summary>
    /// Gets the information about an update in progress for the given product number in the database.
    /// </summary>
    /// <returns></returns>
    public async Task<UpdateStartedInfo?> GetUpdateInProgress(Package brightCode)
    {
        await using var connection = new OleDbConnection(_connectionString);

        await using var command = new OleDbCommand
        {
            CommandText = _getUpdateInProgressQuery,
            CommandType = CommandType.Text,
            Connection = connection
        };

        // This is the query's only placeholder, so it is bound directly without conversion.
        command.Parameters.AddWithValue("@BrightProductNumber", (int)brightCode);

        await connection.OpenAsync();

        await using var reader = await command.ExecuteReaderAsync();

        if (await reader.ReadAsync())
        {
            // These direct casts throw InvalidCastException if a column holds DBNull or a
            // different type.
            var progress = (int)reader.GetValue(0);
            var initializedBy = (string)reader.GetValue(1);
            var initializedDateTime = (DateTime)reader.GetValue(2);

            return new UpdateStartedInfo((UpdateProgress)progress, initializedBy, initializedDateTime);
        }

        // Returning null signals that no row is at progress 1 or 2 for this product.
        return null;
    }

    /// <summary>
    /// Sets the update initialized flag for the given product and the Version in the AppUpdate. Please only set this flag before calling
    /// the updater, otherwise its useless.
    /// </summary>
    /// <param name="appCastItem">The update app cast item.</param>
    /// <param name="brightCode"></param>
    /// <returns></returns>
    public async Task SetUpdateInitializedFlag(AppCastItem appCastItem, Package brightCode)
    {
        await using var connection = new OleDbConnection(_connectionString);
        await using var command = new OleDbCommand
        {
            CommandText = _setUpdateInitializedFlagQuery,
            CommandType = CommandType.Text,
            Connection = connection
        };

        command.AddParameterWithValue("@Version", appCastItem.Version);
        command.AddParameterWithValue("@BrightProductNumber", (int)brightCode);
        // The row records the current machine user as the one who started the update; later checks
        // compare this name to decide who owns it.
        command.AddParameterWithValue("@InitializedUserName", SystemUtility.CurrentUser);

        // OLE DB binds parameters by position, so the named placeholders are converted only after
        // every parameter has been added.
        command.ConvertNamedParametersToPositionalParameters();

        await connection.OpenAsync();
        await command.ExecuteNonQueryAsync();
    }

    public async Task SetUpdateProgress(UpdateProgress progress, string initializedBy, Package brightCode, string? version = null)
    {
        await using var connection = new OleDbConnection(_connectionString);

        // Completed selects the query that also stamps CompletedDateTime; every other progress
        // value changes only Progress.
        var commandText = progress == UpdateProgress.Completed ? _setUpdateProgressCompletedQuery : _setUpdateProgressQuery;

        await using var command = new OleDbCommand
        {
            CommandText = commandText,
            CommandType = CommandType.Text,
            Connection = connection
        };

        command.Parameters.AddWithValue("@Progress", (int)progress);
        command.Parameters.AddWithValue("@InitializedUserName", initializedBy);
        command.Parameters.AddWithValue("@BrightProductNumber", (int)brightCode);

        // A null or empty version is bound as DBNull rather than as an empty string.
        if (!string.IsNullOrEmpty(version))
           command.Parameters.AddWithValue("@Version", version);
        else
            command.Parameters.AddWithValue("@Version", DBNull.Value);
        
        command.ConvertNamedParametersToPositionalParameters();

        await connection.OpenAsync();
        await command.ExecuteNonQueryAsync();
    }
}
