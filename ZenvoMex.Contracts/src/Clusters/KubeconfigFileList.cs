namespace ZenvoMex.Contracts.Clusters;

/// <summary>The kubeconfig files the environment names, and the ones chosen in the settings.</summary>
public sealed record KubeconfigFileList
{
    public required IReadOnlyList<KubeconfigFile> Environment { get; init; }

    public required IReadOnlyList<KubeconfigFile> Chosen { get; init; }
}

/// <summary>One kubeconfig file's path, and whether anything is there.</summary>
public sealed record KubeconfigFile
{
    public required string Path { get; init; }

    public bool Found { get; init; }
}
