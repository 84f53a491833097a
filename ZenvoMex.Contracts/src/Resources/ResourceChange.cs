/*
 * Watch event that reports a change kind and the affected resource summary, and prints both in its
 * record text.
 */
using System.Text;

namespace ZenvoMex.Contracts.Resources;

public sealed record ResourceChange : ResourceWatchEvent
{
    public required ResourceChangeKind Kind { get; init; }
    public required ResourceSummaryView Item { get; init; }

    protected override bool PrintMembers(StringBuilder builder)
    {
        // The separator is added only when the base record printed members, so the output never
        // starts with a stray comma.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        builder.Append("Kind = ");
        builder.Append(Kind);
        builder.Append(", Item = ");
        builder.Append(Item);
        return true;
    }
}
