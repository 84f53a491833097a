using Jalronor.Sdk.Desktop;

namespace ZenvoMex.Contracts.Clusters;

/// <summary>
/// Every candidate the adapter looked for is gone (or there were none to look for).
/// </summary>
[DesktopData]
public sealed partial record KubeconfigMissing
{
    /// <summary>
    /// Empty when there were no candidate paths to look for.
    /// </summary>
    public required IReadOnlyList<string> SearchedPaths { get; init; }
}
