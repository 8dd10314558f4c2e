/*
 * Lists database names asynchronously, taking its connection info through a separate setter call.
 */
using BRIGHT.Shared.Abstractions.Settings;

namespace BRIGHT.Shared.Abstractions.Database;

public interface IDatabaseRepository
{
    Task<IEnumerable<string>> GetDatabasesAsync();
    void SetConnectionInfo(IConnectionInfo connectionInfo);
}
