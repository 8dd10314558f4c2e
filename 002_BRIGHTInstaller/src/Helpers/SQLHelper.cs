/*
 * Runs the installer's SQL Server steps: reading the database version, backing a catalog up,
 * keeping the last-run migration per product, and running migration scripts. Every call opens its
 * own connection from a connection string plus a separate SqlCredential and disposes it, so calls
 * share no state.
 */
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;

namespace BRIGHT.Installer.Helpers;

/// <summary>
/// SQL Server work of the installer. Each call opens and disposes its own connection.
/// </summary>
public static class SQLHelper
{
    /// <summary>The database version number of the application, kept in TblVersie.</summary>
    public static async Task<int> GetDatabaseVersion(string connectionString, SqlCredential credential)
    {
        await using var connection = new SqlConnection(connectionString, credential);
        await using var command = new SqlCommand("SELECT MAX([Versie]) FROM [TblVersie]", connection);
        await connection.OpenAsync();
        return Convert.ToInt32(await command.ExecuteScalarAsync());
    }

    /// <summary>Backs the catalog up to the server's default backup folder as &lt;catalog&gt;_&lt;yyyyMMddHHmmss&gt;.bak.</summary>
    public static async Task BackupServer(string connectionString, SqlCredential credential, string catalog)
    {
        await using var connection = new SqlConnection(connectionString, credential);
        // A timeout of 0 means no limit, as a backup can take long; T-SQL accepts a variable for
        // the database name, so the catalog is not spliced into the text.
        await using var command = new SqlCommand("BACKUP DATABASE @Catalog TO DISK = @BackupFile", connection) { CommandTimeout = 0 };
        command.Parameters.AddWithValue("@Catalog", catalog);
        // The name has no folder, so the server resolves it; the stamp uses this machine's local
        // clock to the second.
        command.Parameters.AddWithValue("@BackupFile", $"{catalog}_{DateTime.Now:yyyyMMddHHmmss}.bak");
        await connection.OpenAsync();
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>The name of the last migration folder run for the product, or "" when none ran.</summary>
    public static async Task<string> GetLastMigrationVersion(string connectionString, int brightCode, SqlCredential credential)
    {
        await using var connection = new SqlConnection(connectionString, credential);
        await using var command = new SqlCommand("SELECT LastMigration FROM dbo.TblDnetMigration WHERE BrightProductNumber = @BrightProductNumber", connection);
        command.Parameters.AddWithValue("@BrightProductNumber", brightCode);
        await connection.OpenAsync();
        // ExecuteScalarAsync gives null for no row and DBNull for a NULL value; both become the
        // empty string.
        return await command.ExecuteScalarAsync() as string ?? string.Empty;
    }

    public static async Task SetLastMigrationVersion(string version, int brightCode, string connectionString, SqlCredential credential)
    {
        // Insert only when no row for the product was updated, so the table keeps one row per
        // product.
        const string query = """
                             UPDATE dbo.TblDnetMigration SET LastMigration = @LastMigration, MigrationDateTime = GETDATE()
                             WHERE BrightProductNumber = @BrightProductNumber;
                             IF @@ROWCOUNT = 0
                                 INSERT INTO dbo.TblDnetMigration (BrightProductNumber, LastMigration) VALUES (@BrightProductNumber, @LastMigration);
                             """;

        await using var connection = new SqlConnection(connectionString, credential);
        await using var command = new SqlCommand(query, connection);
        command.Parameters.AddWithValue("@LastMigration", version);
        command.Parameters.AddWithValue("@BrightProductNumber", brightCode);
        await connection.OpenAsync();
        await command.ExecuteNonQueryAsync();
    }

    public static async Task ExecuteSqlScript(string connectionString, SqlCredential credential, string scriptPath, string catalog)
    {
        string script = await File.ReadAllTextAsync(scriptPath);
        await ExecuteSqlScriptFromScriptText(connectionString, credential, script, catalog);
    }

    /// <summary>Runs the script in the catalog, batch by batch as split by GO lines.</summary>
    public static async Task ExecuteSqlScriptFromScriptText(string connectionString, SqlCredential credential, string scriptText, string catalog)
    {
        await using var connection = new SqlConnection(connectionString, credential);
        await connection.OpenAsync();
        // With an empty catalog the connection stays on the database of the connection string.
        if (!string.IsNullOrWhiteSpace(catalog))
        {
            await connection.ChangeDatabaseAsync(catalog);
        }

        // Multiline makes ^ and $ match per line, so only a line holding just GO, in any case and
        // with an optional semicolon, splits the script; the server itself would reject GO.
        // Example: "CREATE TABLE A (X INT)\nGO\nINSERT ..." gives two batches.
        foreach (string batch in Regex.Split(scriptText, @"^\s*GO\s*;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        {
            if (string.IsNullOrWhiteSpace(batch))
            {
                continue;
            }

            // Batches run in order on one connection with no transaction, so a failing batch
            // throws and leaves earlier batches applied.
            await using var command = new SqlCommand(batch, connection) { CommandTimeout = 0 };
            await command.ExecuteNonQueryAsync();
        }
    }
}
