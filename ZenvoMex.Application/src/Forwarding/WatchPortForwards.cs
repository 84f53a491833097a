namespace ZenvoMex.Application.Forwarding;

using ZenvoMex.Contracts.Forwarding;
using Jalronor.Sdk.Application.Queries;

/// <summary>Watches the port forwardings the app holds, opening with the ones there are.</summary>
/// <remarks>
/// Forwardings are the app's alone — each stands as long as the app stands — so there is nothing to list apart
/// from following them; the list is opened with what there is now and sent again after every change.
/// </remarks>
public sealed record WatchPortForwards : IStreamQuery<WatchedPortForwards>;
