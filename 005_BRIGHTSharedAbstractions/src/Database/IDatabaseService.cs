/*
 * Lists database names asynchronously for connection info passed with each call.
 */
using BRIGHT.Shared.Abstractions.Settings;

namespace BRIGHT.Shared.Abstractions.Database;

public interface IDatabaseService
{
    Task<IReadOnlyList<string>> GetDatabasesAsync(IConnectionInfo connectionInfo);
}
