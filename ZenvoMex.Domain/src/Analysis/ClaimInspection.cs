namespace ZenvoMex.Domain.Analysis;

using System;


/// <summary>
/// One PersistentVolumeClaim, which is what a pod silently waits on if its volume never binds.
/// </summary>
public sealed record ClaimInspection
{
    /// <summary>
    /// Phase is compared against this exact string, so it is case-sensitive and must match what the
    /// cluster reports.
    /// </summary>
    public const string Pending = "Pending";

    public required string Namespace { get; init; }
    public required string Name { get; init; }
    public required DateTimeOffset CreatedAt { get; init; }
    public required string Phase { get; init; }
    /// <summary>
    /// Null when the claim names no storage class.
    /// </summary>
    public string? StorageClass { get; init; }
    public string? Volume { get; init; }
}
