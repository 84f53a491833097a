/*
 * Tests the set of ignored findings. The analysis-rule-failed rule is never stored, and adding an
 * entry already covered returns the same set. A rule-wide entry replaces that rule's per-resource
 * entries and makes later ones for the rule redundant.
 */
using ZenvoMex.Domain.Analysis;

namespace ZenvoMex.Domain.Tests;

public sealed class SuppressionTests
{
    static readonly DateTimeOffset At = new(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// With no pod the entry has no resource and covers every finding of the rule.
    /// </summary>
    static FindingSuppression Of(string rule, string? pod = null) => new()
    {
        Rule = rule, At = At, Resource = pod is null ? null : new SuppressedResource { Kind = "Pod", Namespace = "web", Name = pod },
    };

    [Fact]
    public void Suppressions_never_store_the_failure_rule_and_a_blanket_entry_replaces_the_rules_others()
    {
        var one = AnalysisSuppressions.Of([Of("pod-crash-loop", "a"), Of("pod-crash-loop", "b"), Of("analysis-rule-failed"), Of("image-mutable-tag", "a")]);
        // Four entries go in, and the analysis-rule-failed one is dropped.
        Assert.Equal(3, one.All.Count);
        // Adding an existing entry again returns the same instance.
        Assert.Same(one, one.With(Of("pod-crash-loop", "a")));

        var blanket = one.With(Of("pod-crash-loop"));
        Assert.Equal([("image-mutable-tag", "a"), ("pod-crash-loop", null)], blanket.All.Select(each => (each.Rule, each.Resource?.Name)));
        // The blanket entry already covers pod "c", so nothing changes.
        Assert.Same(blanket, blanket.With(Of("pod-crash-loop", "c")));

        var finding = new Finding { Rule = FindingRules.PodCrashLoop, Resource = new FindingResource { Kind = "Pod", Namespace = "web", Name = "z" } };
        Assert.Equal("pod-crash-loop", blanket.CoveringOf(finding)?.Rule);
        // The entries for pods a and b do not cover pod z.
        Assert.Null(one.CoveringOf(finding));
        // There is no blanket entry to remove, so the same instance comes back.
        Assert.Same(one, one.Without("pod-crash-loop", null));
        Assert.Equal(2, one.Without("pod-crash-loop", new SuppressedResource { Kind = "Pod", Namespace = "web", Name = "b" }).All.Count);
    }
}
