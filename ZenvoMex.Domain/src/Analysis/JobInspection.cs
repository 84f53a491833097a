namespace ZenvoMex.Domain.Analysis;

/// <summary>A Job, reduced to what the analysis checks.</summary>
public sealed record JobInspection
{
    /// <summary>The condition an exhausted Job reports.</summary>
    public const string Failed = "Failed";

    /// <summary>The condition a finished Job reports.</summary>
    public const string Complete = "Complete";

    /// <summary>The Job's namespace.</summary>
    public required string Namespace { get; init; }

    /// <summary>The Job's name.</summary>
    public required string Name { get; init; }

    /// <summary>The <see cref="Failed"/> condition, when the Job carries one.</summary>
    public InspectedCondition? Failure { get; init; }

    /// <summary>The <see cref="Complete"/> condition, when the Job carries one.</summary>
    public InspectedCondition? Completion { get; init; }

    /// <summary>The CronJob that owns the Job, when one does.</summary>
    public string? CronJob { get; init; }
}
