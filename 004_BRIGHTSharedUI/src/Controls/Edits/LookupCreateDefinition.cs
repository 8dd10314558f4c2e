/*
 * Init-only, all-required settings naming the entity and the upsert page and view-model types a
 * lookup targets.
 */
namespace BRIGHT.Shared.UI.Controls.Edits;

public sealed class LookupCreateDefinition
{
    public required string EntityName { get; init; }

    public required string Kind { get; init; }

    public required System.Type TargetUpsertPage { get; init; }

    public required System.Type TargetUpsertViewModel { get; init; }
}
