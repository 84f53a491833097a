/*
 * Turns one resource into a stream of manifest events. Each pass of the loop either reads the
 * resource once, when no version is known, or opens a watch from the last known version. An
 * expired watch clears the version so the next pass reads afresh, and a failure waits out a
 * backoff before the next pass. Every candidate manifest is checked by Changed against the last
 * one delivered, so repeats are dropped. A deletion seen by either the read or the watch is
 * yielded once and ends the stream.
 */
using System.Runtime.CompilerServices;
using Jalronor.Sdk.Application.Handlers;
using ZenvoMex.Application.Clusters;
using ZenvoMex.Contracts.Resources;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>Serves <see cref="WatchResourceManifest" />: starting from the YAML and version the caller
/// already holds, every change to the resource is a <see cref="ResourceManifestChanged" /> and its removal
/// a <see cref="ResourceManifestDeleted" />. Expired watch history is met with a fresh read, and failures
/// are retried after a growing pause.</summary>
internal sealed class WatchResourceManifestHandler(
    IClusterGateway gateway, TimeProvider time, ClusterKinds kinds, IManifestReader reader) :
    IStreamQueryHandler<WatchResourceManifest, ResourceManifestEvent>
{
    public async IAsyncEnumerable<ResourceManifestEvent> Handle(
        WatchResourceManifest query, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // An unknown kind ends the stream without any event.
        ResourceKind? kind = await kinds.FindAsync(query.Context, query.Kind, cancellationToken);
        if (kind is null) yield break;
        // Only namespaced kinds carry the namespace; cluster-scoped reads and watches get null.
        string? scoped = kind.IsNamespaced ? query.Namespace : null;

        // The caller supplies no declared state, so the first comparison in Changed has to parse
        // both YAML documents.
        var last = new Delivered(query.Yaml, query.Version, Declared: null);
        // A null version means the caller holds nothing to resume from, so the first pass reads
        // instead of watching.
        string? since = query.Version;
        var failures = 0;

        while (true)
        {
            string? failure = null;

            if (since is null)
            {
                ResourceReading reading = await gateway.ReadAsync(
                    query.Context, kind, scoped, query.Name, cancellationToken);

                if (reading.Outcome.Error is { Code: "resource.not-found" }) { yield return new ResourceManifestDeleted(); yield break; }
                // A failed read leaves since null, so the retry after the backoff reads again.
                if (reading.Outcome.Error is { } failed) failure = failed.Message;
                else
                {
                    failures = 0;
                    // Empty string rather than null when the read has no version, so the next pass
                    // watches instead of reading again.
                    since = reading.Version ?? string.Empty;

                    var now = new Delivered(reading.Yaml, reading.Version, reading.Declared);
                    if (Changed(last, now) is { } initial) { last = now; yield return initial; }
                }
            }
            else
            {
                // Each event moves the resume point forward. When the stream ends without a
                // failure, the outer loop reopens it from since straight away.
                await foreach (ResourceEvent signal in
                    gateway.WatchManifestAsync(query.Context, kind, scoped, query.Name, since, cancellationToken))
                {
                    if (signal.Kind is ResourceEventKind.Deleted)
                    {
                        yield return new ResourceManifestDeleted();
                        yield break;
                    }

                    if (signal.Kind is (ResourceEventKind.Added or ResourceEventKind.Modified) &&
                        signal.Manifest is { } manifest)
                    {
                        since = signal.Version ?? since;
                        failures = 0;

                        var now = new Delivered(manifest.Yaml, signal.Version, manifest.Declared);
                        if (Changed(last, now) is { } change) { last = now; yield return change; }
                        continue;
                    }

                    // Expired keeps draining this stream but leaves since null, so the next pass
                    // rereads. Failed is only recorded here and acted on after the stream ends.
                    if (signal.Kind is ResourceEventKind.Opened)
                        failures = 0;
                    else if (signal.Kind is ResourceEventKind.Bookmark)
                        since = signal.Version ?? since;
                    else if (signal.Kind is ResourceEventKind.Expired)
                        since = null;
                    else if (signal.Kind is ResourceEventKind.Failed)
                        failure = signal.Message ?? string.Empty;
                }

                // Keeps the loop from reopening the watch when the stream ended because of
                // cancellation.
                cancellationToken.ThrowIfCancellationRequested();
            }

            if (failure is not null)
            {
                IReadOnlyList<TimeSpan> waits = WatchResourcesHandler.Waits;
                // The failures count is the number of consecutive failures, and the index stops at
                // the last entry. With three waits, the fifth failure reuses the third.
                await Task.Delay(waits[Math.Min(failures, waits.Count - 1)], time, cancellationToken);
                // Incremented after the wait, so the first failure waits waits[0].
                failures++;
                continue;
            }
        }
    }

    /// <summary>
    /// Returns null when the caller already has this state: the same non-null version, or identical
    /// YAML text. Otherwise OnlyStatus compares declared state. It uses the Declared strings when
    /// both sides have them and parses both YAML documents otherwise. If either parse yields no
    /// manifest, OnlyStatus is false.
    /// </summary>
    private ResourceManifestChanged? Changed(Delivered last, Delivered now)
    {
        if (now.Version is not null && string.Equals(now.Version, last.Version, StringComparison.Ordinal)) return null;
        if (string.Equals(now.Yaml, last.Yaml, StringComparison.Ordinal)) return null;

        return new ResourceManifestChanged
        {
            Yaml = now.Yaml,
            Version = now.Version,
            OnlyStatus = last.Declared is { } lastDeclared && now.Declared is { } nowDeclared
                ? string.Equals(lastDeclared, nowDeclared, StringComparison.Ordinal)
                : reader.Read(last.Yaml).Manifest is { } before &&
                  reader.Read(now.Yaml).Manifest is { } after &&
                  before.DeclaresTheSameAs(after),
        };
    }

    /// <summary>The last manifest handed out, kept so "only the status moved" is a comparison of
    /// declared state rather than of the whole document.</summary>
    private sealed record Delivered(string Yaml, string? Version, string? Declared);
}
