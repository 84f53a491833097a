using Jalronor.Sdk.Domain;

namespace ZenvoMex.Application.Resources;

/// <summary>A pod selector read off a workload, or why there is none — kept apart from the querying so a reading that
/// failed short of one can be shown as such and not mistaken for a workload with no pods behind it.</summary>
public sealed class SelectorReading
{
    /// <summary>
    /// Only Read and Failed build a reading, so Selector is null exactly when Outcome is a failure.
    /// </summary>
    private SelectorReading(string? selector, Result outcome)
    {
        Selector = selector;
        Outcome = outcome;
    }

    /// <summary>The selector to query the pods by, or none when the reading failed short of one.</summary>
    public string? Selector { get; }

    /// <summary>How the reading went.</summary>
    public Result Outcome { get; }

    /// <summary>Reads one; a null or whitespace selector is refused.</summary>
    public static SelectorReading Read(string selector)
    {
        // A successful reading therefore always has a selector to query by.
        ArgumentException.ThrowIfNullOrWhiteSpace(selector);
        return new SelectorReading(selector, Result.Success());
    }

    /// <summary>Why there is none.</summary>
    public static SelectorReading Failed(Error error) => new(null, Result.Failure(error));
}
