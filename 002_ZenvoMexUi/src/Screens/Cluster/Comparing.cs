using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>A pending or just-read change.</summary>
internal sealed class Comparing
{
    public ManifestTab? Tab { get; init; }

    public Rightsizing? Rightsizing { get; init; }

    public required string Yaml { get; set; }

    public ResourceIdentity Resource { get; set; }

    /// <summary>Whether it is being written now, as the applies list sees it.</summary>
    public bool Applying { get; set; }

    public string? Namespace { get; init; }

    public required string Kind { get; set; }

    public required string Name { get; set; }

    public string? Before { get; set; }

    public string? After { get; set; }

    public string? Version { get; set; }

    /// <summary>
    /// This is the short form shown inline. WarningMessage holds the full text.
    /// </summary>
    public string? Warning { get; set; }

    /// <summary>The full text behind <see cref="Warning" />, as the tooltip shows it.</summary>
    public string? WarningMessage { get; set; }

    /// <summary>
    /// This is the short form shown inline. RefusalMessage holds the full text.
    /// </summary>
    public string? Refusal { get; set; }

    /// <summary>The full text behind <see cref="Refusal" />, as the tooltip shows it.</summary>
    public string? RefusalMessage { get; set; }

    public string? Detail { get; set; }

    /// <summary>The fields another manager owns.</summary>
    public IReadOnlyList<ResourceFieldConflict> Taken { get; set; } = [];
}
