using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// Describes the manifest field a position lies on, for the hover tooltip.
/// </summary>
public sealed record DescribeManifestField : IQuery<ManifestFieldDocumentation>
{
    /// <summary>
    /// The field's schema is read from this context's cluster.
    /// </summary>
    public required string Context { get; init; }

    /// <summary>
    /// The whole document; Line and Column index into this text.
    /// </summary>
    public required string Yaml { get; init; }

    /// <summary>Zero-based, as an editing surface counts them.</summary>
    public required int Line { get; init; }

    /// <summary>Zero-based, as an editing surface counts them.</summary>
    public required int Column { get; init; }
}
