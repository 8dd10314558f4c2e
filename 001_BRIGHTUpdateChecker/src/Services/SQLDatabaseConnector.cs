/*
 * Reads and writes update rows in TblDnetUpdate on SQL Server, keyed by product number, so clients
 * of one database see an update another has begun. The constructor checks the connection string
 * once; each method then opens its own connection, runs one fixed query and disposes everything.
 * The update queries touch a row only when its Progress is one below the new value.
 */
using System.Data;
using BRIGHT.Shared.Abstractions.Settings;
using BRIGHT.UpdateChecker.Exceptions;
using BRIGHT.UpdateChecker.ExtensionsMethods;
using BRIGHT.UpdateChecker.Interfaces;
using BRIGHT.UpdateChecker.Models;
using BRIGHT.UpdateChecker.Utility;
using Microsoft.Data.SqlClient;
using NetSparkleUpdater;

namespace BRIGHT.UpdateChecker.Services;

/// <summary>
/// Database connector for SQL Server, the twin of <see cref="OleDbDatabaseConnector"/>: the same
/// queries on the same table, with named parameters.
/// </summary>
internal class SQLDatabaseConnector : IDatabaseConnector
{
    private readonly string _connectionString;

    /// <summary>
    /// Progress 1 and 2 are Initialized and Started; Completed and Failed rows are not returned.
    /// </summary>
    private const string _getUpdateInProgressQuery = @"
SELECT Progress, InitializedUserName, InitializedDateTime
FROM TblDnetUpdate
WHERE Progress IN (1, 2) AND BrightProductNumber = @BrightProductNumber";

    private const string _setUpdateInitializedFlagQuery = @"
INSERT INTO TblDnetUpdate (BrightProductNumber, Progress, [Version], InitializedDateTime, InitializedUserName)
VALUES (@BrightProductNumber, 1, @Version, GETDATE(), @InitializedUserName)";

    private const string _setUpdateProgressCompletedQuery = @"
UPDATE TblDnetUpdate SET Progress = @Progress, CompletedDateTime = GETDATE()
WHERE [Version] = @Version AND Progress = @Progress - 1 AND BrightProductNumber = @BrightProductNumber";

    private const string _setUpdateProgressQuery = @"
UPDATE TblDnetUpdate SET Progress = @Progress
WHERE [Version] = @Version AND Progress = @Progress - 1 AND BrightProductNumber = @BrightProductNumber";

    /// <exception cref="InvalidConnectionStringException"></exception>
    public SQLDatabaseConnector(string connectionString)
    {
        // A string needs a server, a database and a user ID to pass, so one relying on integrated
        // security alone is rejected here.
        if (!connectionString.IsValidSqlConnectionString())
        {
            throw new InvalidConnectionStringException(connectionString);
        }

        _connectionString = connectionString;
    }

    public async Task<UpdateStartedInfo?> GetUpdateInProgress(Package brightCode)
    {
        await using var connection = new SqlConnection(_connectionString);
        await using var command = new SqlCommand(_getUpdateInProgressQuery, connection) { CommandType = CommandType.Text };
        command.Parameters.AddWithValue("@BrightProductNumber", (int)brightCode);

        await connection.OpenAsync();
        await using var reader = await command.ExecuteReaderAsync();

        if (await reader.ReadAsync())
        {
            // Only the first row read is returned; without an ORDER BY, which row that is with
            // several in progress is up to the server.
            return new UpdateStartedInfo((UpdateProgress)reader.GetInt32(0), reader.GetString(1), reader.GetDateTime(2));
        }

        return null;
    }

    public async Task SetUpdateInitializedFlag(AppCastItem appCastItem, Package brightCode)
    {
        await using var connection = new SqlConnection(_connectionString);
        await using var command = new SqlCommand(_setUpdateInitializedFlagQuery, connection) { CommandType = CommandType.Text };
        // The version is what later progress updates match on; the new row starts at Progress 1
        // with the server's own time.
        command.AddParameterWithValue("@Version", appCastItem.Version);
        command.AddParameterWithValue("@BrightProductNumber", (int)brightCode);
        command.AddParameterWithValue("@InitializedUserName", SystemUtility.CurrentUser);

        await connection.OpenAsync();
        await command.ExecuteNonQueryAsync();
    }

    public async Task SetUpdateProgress(UpdateProgress progress, string initializedBy, Package brightCode, string? version = null)
    {
        // Only a move to Completed also stamps CompletedDateTime. Example: Started (2) changes
        // rows at 1, and Completed (3) changes rows at 2.
        var commandText = progress == UpdateProgress.Completed ? _setUpdateProgressCompletedQuery : _setUpdateProgressQuery;

        await using var connection = new SqlConnection(_connectionString);
        await using var command = new SqlCommand(commandText, connection) { CommandType = CommandType.Text };
        command.AddParameterWithValue("@Progress", (int)progress);
        command.AddParameterWithValue("@BrightProductNumber", (int)brightCode);
        // An empty version is sent as null, which AddParameterWithValue turns into DBNull.
        command.AddParameterWithValue("@Version", string.IsNullOrEmpty(version) ? null : version);

        await connection.OpenAsync();
        await command.ExecuteNonQueryAsync();
    }
}
