/*
 * Lists the non-system databases on a SQL Server instance. SetConnectionInfo must be called first.
 * GetDatabasesAsync then builds a connection string from the stored info, opens a SqlConnection
 * and lets Dapper map the single name column to strings.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using BRIGHT.Shared.Abstractions.Database;
using BRIGHT.Shared.Abstractions.Settings;
using Dapper;
using Microsoft.Data.SqlClient;

namespace BRIGHT.Shared.Implementation.Database
{
    internal class DatabaseRepository : IDatabaseRepository
    {
        private IConnectionInfo? _connectionInfo;

        public async Task<IEnumerable<string>> GetDatabasesAsync()
        {
            if (_connectionInfo is null)
            {
                // Calling before SetConnectionInfo fails here instead of later with a null
                // connection string.
                throw new InvalidOperationException("Connection information is not set.");
            }

            try
            {
                var connectionString = _connectionInfo.GetConnectionString();

                // Excludes the four built-in system databases by name; with no ORDER BY, row order
                // is left to the server.
                const string query = """
                                     SELECT name -- Aanpassen naar benodigde kolom(men)
                                     FROM sys.databases 
                                     WHERE name not in ('master', 'tempdb', 'model', 'msdb');
                                     """;

                // await using disposes the connection when the method ends; Dapper opens the
                // closed connection itself.
                await using DbConnection connection = new SqlConnection(connectionString);
                return await connection.QueryAsync<string>(query);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void SetConnectionInfo(IConnectionInfo connectionInfo) => _connectionInfo = connectionInfo;
    }
}
