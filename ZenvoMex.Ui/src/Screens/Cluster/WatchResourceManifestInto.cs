using Jalronor.Sdk.Application.Queries;
using ZenvoMex.Application.Resources;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// A manifest watch together with what it last saw.
/// </summary>
internal sealed record WatchResourceManifestInto : IStreamQuery<ManifestWatchSeen>
{
    /// <summary>
    /// Both members are required, so a record is never built without its watch and its last
    /// sighting.
    /// </summary>
    public required WatchResourceManifest Watch { get; init; }

    public required ManifestWatchSeen Seen { get; init; }
}
