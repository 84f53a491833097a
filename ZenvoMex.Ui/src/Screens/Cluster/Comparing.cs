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
    /// The text shown inline. WarningMessage names the strings it was made of.
    /// </summary>
    public string? Warning { get; set; }

    /// <summary>The names of the strings behind <see cref="Warning" />.</summary>
    public string? WarningMessage { get; set; }

    /// <summary>
    /// The text shown inline. RefusalMessage names the string it was made of.
    /// </summary>
    public string? Refusal { get; set; }

    /// <summary>The name of the string behind <see cref="Refusal" />.</summary>
    public string? RefusalMessage { get; set; }

    public string? Detail { get; set; }

    /// <summary>The fields another manager owns.</summary>
    public IReadOnlyList<ResourceFieldConflict> Taken { get; set; } = [];
}
