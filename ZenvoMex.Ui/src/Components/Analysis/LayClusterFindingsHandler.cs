using System.Collections.Frozen;
using System.Globalization;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Ui.Components.Trees;
using ZenvoMex.Contracts.Analysis;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Analysis;

/// <summary>
/// Lays out the findings tree for one <see cref="LayClusterFindings"/>: the findings of the chosen category that are not
/// ignored, grouped by rule under the severity of the rule's worst finding (errors, then warnings, then information),
/// and, when the ignored ones are shown, those under a group of their own, again by rule. A group is open unless its key
/// is among the collapsed. A query that asks for what <see cref="LayClusterFindings.Previous"/> was drawn for gets it back.
/// </summary>
internal sealed class LayClusterFindingsHandler(IStringLocalizer<ClusterFindings> text)
    : IQueryHandler<LayClusterFindings, ClusterFindingsDrawing>
{
    public Task<ClusterFindingsDrawing> HandleAsync(LayClusterFindings query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        if (query.Previous is { } previous && ReferenceEquals(previous.Analysis, query.Analysis) && previous.Category == query.Category
            && previous.ShowIgnored == query.ShowIgnored && previous.Collapsed.SetEquals(query.Collapsed))
        {
            return Task.FromResult(previous);
        }

        var chosen = query.Analysis.Findings.Where(finding => query.Category is null || finding.Category == query.Category).ToList();
        var shown = chosen.Where(finding => finding.Ignored is null).ToList();
        var ignored = chosen.Where(finding => finding.Ignored is not null).ToList();
        var leaves = new Dictionary<string, FindingView>(StringComparer.Ordinal);
        var groups = new HashSet<string>(StringComparer.Ordinal);

        var items = new List<TreeItem>();
        foreach (var severity in (FindingSeverity[])[FindingSeverity.Error, FindingSeverity.Warning, FindingSeverity.Information])
        {
            // A rule sits under the severity of its worst finding, so it is drawn once.
            var rules = shown.GroupBy(finding => finding.Rule, StringComparer.Ordinal)
                .Where(rule => rule.Min(finding => finding.Severity) == severity)
                .Select(rule => GroupOf(ClusterFindings.TheRule + rule.Key, ClusterFindings.TitleOf(text, rule.Key), rule.ToList(), leaves, groups))
                .ToList();
            if (rules.Count > 0)
            {
                var key = ClusterFindings.TheSeverity + severity;
                groups.Add(key);
                items.Add(new TreeItem { Key = key, Label = text[$"Findings_Severity_{severity}"], Icon = GlyphOf(severity), Hint = Count(rules.Sum(rule => rule.Children!.Count)), Children = rules });
            }
        }

        if (query.ShowIgnored && ignored.Count > 0)
        {
            var rules = ignored.GroupBy(finding => finding.Rule, StringComparer.Ordinal)
                .Select(rule => GroupOf(ClusterFindings.TheIgnoredRule + rule.Key, ClusterFindings.TitleOf(text, rule.Key), rule.ToList(), leaves, groups))
                .ToList();
            groups.Add(ClusterFindings.TheIgnored);
            items.Add(new TreeItem { Key = ClusterFindings.TheIgnored, Label = text["Findings_Ignored"], Hint = Count(ignored.Count), Children = rules, Muted = true, SeparatorBefore = items.Count > 0 });
        }

        var expanded = new HashSet<string>(groups.Where(group => !query.Collapsed.Contains(group)), StringComparer.Ordinal);
        return Task.FromResult(new ClusterFindingsDrawing
        {
            Analysis = query.Analysis,
            Category = query.Category,
            ShowIgnored = query.ShowIgnored,
            Collapsed = query.Collapsed,
            Rows = TreeRows.Of(items, expanded),
            ShownCount = shown.Count,
            IgnoredCount = ignored.Count,
            Found = query.Analysis.Findings.Any(finding => finding.Ignored is null),
            Leaves = leaves.ToFrozenDictionary(StringComparer.Ordinal),
            Groups = groups.ToFrozenSet(StringComparer.Ordinal),
            Items = items,
        });
    }

    /// <summary>A rule's group: its title, how many it holds, and a row per finding named after its resource.</summary>
    private static TreeItem GroupOf(string key, string title, IReadOnlyList<FindingView> findings, Dictionary<string, FindingView> leaves, HashSet<string> groups)
    {
        groups.Add(key);
        var rows = new List<TreeItem>(findings.Count);
        foreach (var finding in findings)
        {
            var leaf = ClusterFindings.KeyOfTheLeaf(finding);
            // The same finding reported twice is listed once.
            if (leaves.TryAdd(leaf, finding))
            {
                rows.Add(new TreeItem
                {
                    Key = leaf,
                    Label = ClusterFindings.ResourceOf(finding),
                    Hint = finding.Container ?? finding.Part,
                    Icon = finding.Recommendation is not null ? ClusterFindings.TheBulb : GlyphOf(finding.Severity),
                    Title = title,
                    Muted = finding.Ignored is not null,
                });
            }
        }

        return new TreeItem { Key = key, Label = title, Hint = Count(rows.Count), Children = rows };
    }

    private static string GlyphOf(FindingSeverity severity) => severity switch
    {
        FindingSeverity.Error => "status/error",
        FindingSeverity.Warning => "status/warning",
        _ => "status/info",
    };

    private static string Count(int count) => count.ToString("N0", CultureInfo.CurrentCulture);
}
