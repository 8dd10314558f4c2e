/*
 * Describes a database connection and builds its provider connection string. It is either SQL
 * Server, from server, database and credentials, or Access, from a file path. GetConnectionString
 * chooses the builder by ConnectionType. ValidateConnectionAsync opens a connection and lets any
 * failure throw, while IsValidConnection opens one and reports provider errors as false. Every
 * Access path first checks that it is running on Windows. Username and Password pass through
 * EncryptedStringJsonConverter when serialized with System.Text.Json.
 */
using System.Data.OleDb;
using System.Runtime.Versioning;
using System.Text.Json.Serialization;
using BRIGHT.Shared.Abstractions.Settings;
using BRIGHT.Shared.Implementation.Converters;
using Microsoft.Data.SqlClient;

namespace BRIGHT.Shared.Implementation.Settings
{
    public class ConnectionInfo : IConnectionInfo
    {
        public ConnectionType ConnectionType { get; set; }
        public string? AccessPath { get; set; }
        
        public string? Server { get; set; }
        public string? Database { get; set; }
        
        /// <summary>
        /// Only these two credentials use the converter; the other fields serialize as plain JSON
        /// values.
        /// </summary>
        [JsonConverter(typeof(EncryptedStringJsonConverter))]
        public string? Username { get; set; }
        [JsonConverter(typeof(EncryptedStringJsonConverter))]
        public string? Password { get; set; }


        /// <summary>
        /// Defaults to Unknown and is not read anywhere in this class; SettingsService copies it
        /// with the rest.
        /// </summary>
        public Package Package { get; set; } = Package.Unknown;

        /// <summary>
        /// When false, a SQL connection string may omit the database and rely on the server's
        /// default catalog.
        /// </summary>
        public bool IsDatabaseRequired { get; set; } = true;


        public string GetConnectionString()
        {
            switch (ConnectionType)
            {
                case ConnectionType.SQL:
                    return BuildSqlConnectionString();
                case ConnectionType.Access:
                    // OleDb is Windows-only, so this check comes before calling the Windows-only
                    // builder, which also satisfies the platform analyzer for its
                    // SupportedOSPlatform attribute.
                    if (!OperatingSystem.IsWindows())
                    {
                        throw new PlatformNotSupportedException("Access connections require Windows.");
                    }

                    return BuildAccessConnectionString();
                default:
                     // Any ConnectionType other than SQL or Access ends here.
                     throw new NotSupportedException($"Unsupported {nameof(ConnectionType)} value: {ConnectionType}.");
            }
        }

        public async Task ValidateConnectionAsync()
        {
            var connectionString = GetConnectionString();
            // The builders throw on missing fields rather than return empty text, so this guard is
            // only a backstop.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new InvalidOperationException("Connection string is empty.");
            }

            switch (ConnectionType)
            {
                case ConnectionType.SQL:
                    {
                        // Opening is the whole test; await using disposes the connection
                        // afterwards, and any exception from OpenAsync reaches the caller.
                        await using var connection = new SqlConnection(connectionString);
                        await connection.OpenAsync();
                        break;
                    }
                case ConnectionType.Access:
                    if (!OperatingSystem.IsWindows())
                    {
                        throw new PlatformNotSupportedException("Access connections require Windows.");
                    }

                    {
                        await using var connection = new OleDbConnection(connectionString);
                        await connection.OpenAsync();
                        break;
                    }
                default:
                    throw new NotSupportedException($"Unsupported {nameof(ConnectionType)} value: {ConnectionType}.");
            }
        }

        public Task<bool> IsValidConnection()
        {
            // Unlike the other two methods, an unknown type yields false instead of throwing,
            // while Access off Windows still throws.
            return ConnectionType switch
            {
                ConnectionType.SQL => IsValidSQLConnection(),
                ConnectionType.Access => OperatingSystem.IsWindows() ? IsValidAccessConnection() : throw new PlatformNotSupportedException("Access connections require Windows."),
                _ => Task.FromResult(false)
            };
        }

        private async Task<bool> IsValidSQLConnection()
        {
            // GetConnectionString can throw InvalidOperationException for missing settings; that
            // is not caught, so incomplete settings throw instead of returning false.
            var connectionString = GetConnectionString();

            if (string.IsNullOrWhiteSpace(connectionString))
            {
                return false;
            }

            using (var connection = new SqlConnection(connectionString))
            {
                try
                {
                    await connection.OpenAsync();
                    return true;
                }
                catch (SqlException)
                {
                    // Only SqlException becomes false; other exceptions, such as a timeout
                    // surfacing differently or bad arguments, propagate.
                    return false;
                }
            }
        }

        [SupportedOSPlatform("windows")]
        private async Task<bool> IsValidAccessConnection()
        {
            var connectionString = GetConnectionString();
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                return false;
            }

            using (var connection = new OleDbConnection(connectionString))
            {
                try
                {
                    await connection.OpenAsync();
                    return true;
                }
                catch (OleDbException)
                {
                    return false;
                }
            }
        }

        private string BuildSqlConnectionString()
        {
            if (string.IsNullOrWhiteSpace(Server))
            {
                throw new InvalidOperationException("Server must be provided. Check app settings.");
            }

            // The database is only mandatory when IsDatabaseRequired is true; server, username and
            // password are always required.
            if (string.IsNullOrWhiteSpace(Database) && IsDatabaseRequired)
            {
                throw new InvalidOperationException("Database must be provided. Check app settings.");
            }

            if (string.IsNullOrWhiteSpace(Username))
            {
                throw new InvalidOperationException("Username must be provided. Check app settings.");
            }
            if (string.IsNullOrWhiteSpace(Password))
            {
                throw new InvalidOperationException("Password must be provided. Check app settings.");
            }

            // Uses SQL Server authentication with the stored user and password rather than Windows
            // integrated security.
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = Server,
                IntegratedSecurity = false,
                UserID = Username,
                Password = Password
            };

            // InitialCatalog is set only when a database is given, matching the optional case
            // allowed above.
            if (!string.IsNullOrWhiteSpace(Database))
            {
                builder.InitialCatalog = Database;
            }

            return builder.ConnectionString;
        }

        [SupportedOSPlatform("windows")]
        private string BuildAccessConnectionString()
        {
            if (string.IsNullOrWhiteSpace(AccessPath))
            {
                throw new InvalidOperationException("AccessPath must be provided.");
            }
            
            // The ACE OLE DB 12.0 provider must be installed on the machine for this connection
            // string to open.
            var builder = new OleDbConnectionStringBuilder
            {
                Provider = "Microsoft.ACE.OLEDB.12.0",
                DataSource = AccessPath,
            };

            return builder.ConnectionString;
        }
    }
}
