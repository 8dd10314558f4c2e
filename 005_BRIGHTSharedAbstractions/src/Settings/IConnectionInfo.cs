/*
 * Settable connection settings, including the connection kind and a Package, that produce a
 * connection string and report asynchronously whether the connection is valid.
 */
namespace BRIGHT.Shared.Abstractions.Settings;

public interface IConnectionInfo
{
    ConnectionType ConnectionType { get; set; }
    string? AccessPath { get; set; }
    string? Server { get; set; }
    string? Database { get; set; }
    string? Username { get; set; }
    string? Password { get; set; }
    Package Package { get; set; }
    bool IsDatabaseRequired { get; set; }

    string GetConnectionString();
    Task<bool> IsValidConnection();
}
