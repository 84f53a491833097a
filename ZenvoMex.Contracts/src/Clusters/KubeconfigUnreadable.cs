using Jalronor.Sdk.Desktop;

namespace ZenvoMex.Contracts.Clusters;

/// <summary>A candidate file exists but cannot be read — permissions, not a kubeconfig at all.</summary>
[DesktopData]
public sealed partial record KubeconfigUnreadable
{
    public required string Path { get; init; }
    /// <summary>
    /// The reason this one candidate could not be read.
    /// </summary>
    public required string Message { get; init; }
}
