using System.Collections.Immutable;

namespace ZenvoMex.Domain.Analysis;

/// <summary>One concrete check. It looks at the snapshot and says what, if anything, it sees.</summary>
/// <remarks>
/// Rules are stateless and hold plain immutable data; they read the inspection they are handed and
/// never touch anything else. <paramref name="now"/> only threads through for findings that carry a
/// <c>SeenAt</c>: the snapshot has no clock of its own, and supplying one here keeps every rule a
/// deterministic function of its inputs.
/// </remarks>
public interface IAnalysisRule
{
    /// <summary>The rule and its default severity, shown next to each result.</summary>
    FindingRule Rule { get; }

    /// <summary>What this rule sees in <paramref name="inspection"/> right now.</summary>
    IEnumerable<Finding> Evaluate(ClusterInspection inspection, DateTimeOffset now);
}
