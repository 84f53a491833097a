namespace ZenvoMex.Application.Clusters;

/// <summary>The welcome window's words that name the storage: a context is written
/// into a kubeconfig, and that kubeconfig is a file. The welcome screen reads
/// these instead of the screen reading application constants.
/// <see cref="Path"/> stands where the list shows where a cluster's file lives
/// when the stored path is absent; the two missing notices stand where that
/// cluster shows why it is not openable.</summary>
public sealed record WelcomeContextWords
{
    /// <summary>Where the configuration stands when the file is not saved anywhere else.</summary>
    public required string Path { get; init; }

    /// <summary>What a cluster that declares no cluster shows in place of one.</summary>
    public required string MissingCluster { get; init; }

    /// <summary>What one declares no user shows in place of one.</summary>
    public required string MissingUser { get; init; }
}
