/*
 * Result of a count, with the required total, truncation and reconnecting flags, and an optional
 * list refusal.
 */
namespace ZenvoMex.Contracts.Resources;

public sealed record ResourceCount
{
    public required int Count { get; init; }
    public bool IsTruncated { get; init; }
    public bool Reconnecting { get; init; }
    public ResourceListRefusal? Refusal { get; init; }
}
