using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BRIGHT.Shared.Abstractions.Database;
using BRIGHT.Shared.Abstractions.Settings;

namespace BRIGHT.Shared.Implementation.Database;

/// <summary>
/// Implementation of the IDatabaseService interface.
/// </summary>
public class DatabaseService : IDatabaseService
{
    /// <summary>
    /// Actual instance of the IDatabaseRepository interface.
    /// </summary>
    private readonly IDatabaseRepository _databaseRepository;

    /// <summary>
    /// Constructor for the DatabaseService class.
    /// </summary>
    public DatabaseService() : this(new DatabaseRepository())
    {
    }

    /// <summary>
    /// Constructor for the DatabaseService class.
    /// </summary>
    /// <param name="databaseRepository"></param>
    public DatabaseService(IDatabaseRepository databaseRepository)
    {
        _databaseRepository = databaseRepository;
    }

    /// <summary>
    /// Retrieves the list of user databases on the server, sorted by name.
    /// </summary>
    /// <param name="connectionInfo">The connectionInfo object.</param>
    /// <returns>A sorted list of database names, or an empty list when no connection can be made.</returns>
    public async Task<IReadOnlyList<string>> GetDatabasesAsync(IConnectionInfo connectionInfo)
    {
        ArgumentNullException.ThrowIfNull(connectionInfo);

        // The caller's object is changed temporarily; these values are restored in finally on
        // success, exception or early return.
        var originalIsDatabaseRequired = connectionInfo.IsDatabaseRequired;
        var originalDatabase = connectionInfo.Database;

        try
        {
            // Clearing both makes the connection test and the listing independent of any chosen
            // database.
            connectionInfo.IsDatabaseRequired = false;
            connectionInfo.Database = string.Empty;

            var canConnect = await connectionInfo.IsValidConnection();
            if (!canConnect)
            {
                // An unreachable server yields an empty list instead of an exception.
                return Array.Empty<string>();
            }

            _databaseRepository.SetConnectionInfo(connectionInfo);
            // Sorted with the default, culture-sensitive string comparer.
            return (await _databaseRepository.GetDatabasesAsync()).OrderBy(database => database).ToList();
        }
        finally
        {
            connectionInfo.IsDatabaseRequired = originalIsDatabaseRequired;
            connectionInfo.Database = originalDatabase;
        }
    }
}
