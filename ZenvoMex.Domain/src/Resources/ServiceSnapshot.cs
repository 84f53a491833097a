/*
 * Snapshot of a Service that carries its type and adds the type to the record's printed text.
 */
namespace ZenvoMex.Domain.Resources;

/// <summary>A <c>Service</c> and its type.</summary>
public sealed record ServiceSnapshot : ResourceSnapshot
{
    /// <summary><c>ClusterIP</c>, <c>NodePort</c> or <c>LoadBalancer</c>.</summary>
    public required string Type { get; init; }

    /// <inheritdoc/>
    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        // A comma is needed only when the base record wrote members first.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("Type = ");
        builder.Append(Type);
        // Returning true tells callers that members were printed.
        return true;
    }
}
