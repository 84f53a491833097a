namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// The deletion left to be confirmed: how many resources, and in how many of them something's
/// terminal is still pointed at them — the count the kind they belong to was at before the click,
/// in <see cref="ClusterBrowser.ReadRows"/>. Zero when the kind carries no such hint (Helm releases,
/// deployments, the kinds nothing logs) or when none of them runs one.
/// </summary>
internal sealed record Stopping
{
    public required string Context { get; init; }

    public required int Count { get; init; }

    public int Terminals { get; init; }

    public required Func<Task> Then { get; init; }
}
