using System.Data;
using System.Data.OleDb;

namespace BRIGHT.Installer.Helpers;

/// <summary>
/// Access work of the installer, through the ACE OLE DB provider. Each call opens and disposes its own connection.
/// </summary>
public static class AccessHelper
{
    /// <summary>The database version number of the application, kept in TblVersie.</summary>
    public static async Task<int> GetDatabaseVersion(string connectionString)
    {
        await using var connection = new OleDbConnection(connectionString);
        await using var command = new OleDbCommand("SELECT MAX([Versie]) FROM [TblVersie]", connection);
        await connection.OpenAsync();
        return Convert.ToInt32(await command.ExecuteScalarAsync());
    }

    /// <summary>Creates TblDnetMigration, the last migration folder run per product, when it is not there.</summary>
    public static async Task CreateMigrationsTable(string connectionString)
    {
        await using var connection = new OleDbConnection(connectionString);
        await connection.OpenAsync();
        if (Exists(connection, "Tables", "TblDnetMigration"))
        {
            return;
        }

        await using var command = new OleDbCommand(
            "CREATE TABLE TblDnetMigration (BrightProductNumber INTEGER NOT NULL PRIMARY KEY, LastMigration TEXT(50) NOT NULL, MigrationDateTime DATETIME NOT NULL)",
            connection);
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>Creates the stored queries that read and write TblDnetMigration, when they are not there.</summary>
    public static async Task CreateMigrationsProcs(string connectionString)
    {
        var procedures = new Dictionary<string, string>
        {
            ["GetLastMigration"] = "CREATE PROCEDURE GetLastMigration (pBrightProductNumber INTEGER) AS SELECT LastMigration FROM TblDnetMigration WHERE BrightProductNumber = pBrightProductNumber",
            ["InsertLastMigration"] = "CREATE PROCEDURE InsertLastMigration (pBrightProductNumber INTEGER, pLastMigration TEXT(50)) AS INSERT INTO TblDnetMigration (BrightProductNumber, LastMigration, MigrationDateTime) VALUES (pBrightProductNumber, pLastMigration, NOW())",
            ["UpdateLastMigration"] = "CREATE PROCEDURE UpdateLastMigration (pBrightProductNumber INTEGER, pLastMigration TEXT(50)) AS UPDATE TblDnetMigration SET LastMigration = pLastMigration, MigrationDateTime = NOW() WHERE BrightProductNumber = pBrightProductNumber"
        };

        await using var connection = new OleDbConnection(connectionString);
        await connection.OpenAsync();
        foreach (var procedure in procedures)
        {
            if (Exists(connection, "Procedures", procedure.Key))
            {
                continue;
            }

            await using var command = new OleDbCommand(procedure.Value, connection);
            await command.ExecuteNonQueryAsync();
        }
    }

    /// <summary>Whether the schema collection (Tables, Procedures) holds the name; column 2 is its name in both.</summary>
    private static bool Exists(OleDbConnection connection, string collection, string name) =>
        connection.GetSchema(collection).Rows.Cast<DataRow>().Any(row => string.Equals(row[2] as string, name, StringComparison.OrdinalIgnoreCase));
}
