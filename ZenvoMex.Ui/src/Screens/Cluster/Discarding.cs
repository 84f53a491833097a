namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>What would be lost by closing, as the shell prompts for it.</summary>
internal sealed record Discarding
{
    public required string Text { get; init; }

    public required IReadOnlyList<ManifestTab> Tabs { get; init; }

    public required Func<Task> Then { get; init; }

    /// <summary>
    /// This may be null, unlike Then.
    /// </summary>
    public Action? Kept { get; init; }
}
