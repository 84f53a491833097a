namespace ZenvoMex.Domain.Resources;

/// <summary>
/// One place a manifest does not fit its schema: where, what went wrong, and what a reader
/// can do about it. Immutable and comparable, so a diagnostic run can be compared to an
/// earlier one.
/// </summary>
public sealed record ManifestProblem
{
    /// <summary>What went wrong.</summary>
    public required ManifestProblemKind Kind { get; init; }

    /// <summary>How severe it is.</summary>
    public required ManifestProblemSeverity Severity { get; init; }

    /// <summary>The location of the problem in the source.</summary>
    public required ManifestSpan Span { get; init; }

    /// <summary>The field the problem is about, when it is about one.</summary>
    public string? Subject { get; init; }

    /// <summary>
    /// The type a value needed to have, when the problem is a value of the wrong type.
    /// </summary>
    public ManifestValueType? Expected { get; init; }

    /// <summary>The fields that would be accepted, when that set is small and known.</summary>
    public IReadOnlyList<string> Allowed { get; init; } = [];

    /// <summary>A message a reader can act on.</summary>
    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// Allowed is compared field by field in order, so the same problem from two runs, each with
    /// its own list, is equal.
    /// </summary>
    public bool Equals(ManifestProblem? other)
        => other is not null
            && Kind == other.Kind
            && Severity == other.Severity
            && Span == other.Span
            && Subject == other.Subject
            && Expected == other.Expected
            && Allowed.SequenceEqual(other.Allowed)
            && Message == other.Message;

    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(Kind);
        hash.Add(Severity);
        hash.Add(Span);
        hash.Add(Subject);
        hash.Add(Expected);
        foreach (var allowed in Allowed)
        {
            hash.Add(allowed);
        }

        hash.Add(Message);
        return hash.ToHashCode();
    }
}
