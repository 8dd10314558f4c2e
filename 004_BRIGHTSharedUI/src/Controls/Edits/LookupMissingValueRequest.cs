/*
 * Immutable bundle of an input string, a Guid id, an IBsLookupControl, and the target upsert page
 * and view-model types with an entity name and kind; every member must be set at initialization.
 */
namespace BRIGHT.Shared.UI.Controls.Edits;

public sealed class LookupMissingValueRequest
{
    public required System.Guid RequestId { get; init; }
    public required string Input { get; init; }
    public required IBsLookupControl LookupControl { get; init; }
    public required System.Type TargetUpsertPage { get; init; }
    public required System.Type TargetUpsertViewModel { get; init; }

    public required string TargetEntityName { get; init; }
    public required string TargetKind { get; init; }
}
