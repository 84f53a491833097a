namespace Jalronor.Sdk.Domain;

/// <summary>A failure a machine can tell apart (its dotted code) with the message a person reads and what it is about.</summary>
public sealed record Error
{
    public required string Code { get; init; }

    public required string Message { get; init; }

    /// <summary>The names the failure is about (a context, a file, a resource), first the main one.</summary>
    public IReadOnlyList<string> Subjects { get; init; } = [];
}
