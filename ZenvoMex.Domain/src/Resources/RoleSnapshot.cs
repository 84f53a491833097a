/*
 * Snapshot of a Role or ClusterRole that carries its rule count and adds that count to the
 * record's printed form.
 */
namespace ZenvoMex.Domain.Resources;

/// <summary>A <c>Role</c> or <c>ClusterRole</c>.</summary>
public sealed record RoleSnapshot : ResourceSnapshot
{
    /// <summary>The number of rules.</summary>
    public required int Rules { get; init; }

    /// <inheritdoc/>
    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        // The separator is written only when the base printed members.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("Rules = ");
        builder.Append(Rules);
        return true;
    }
}
