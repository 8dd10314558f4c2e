using BRIGHT.Shared.Abstractions.Settings;
using BRIGHT.UpdateChecker.Models;
using NetSparkleUpdater;

namespace BRIGHT.UpdateChecker.Interfaces;

/// <summary>
/// Keeps the update state in TblDnetUpdate, so users of the same database see each other's updates.
/// </summary>
public interface IDatabaseConnector
{
    Task<UpdateStartedInfo?> GetUpdateInProgress(Package brightCode);

    Task SetUpdateInitializedFlag(AppCastItem appCastItem, Package brightCode);

    Task SetUpdateProgress(UpdateProgress progress, string initializedBy, Package brightCode, string? version = null);
}
