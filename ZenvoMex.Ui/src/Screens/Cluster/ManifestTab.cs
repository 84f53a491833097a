using System.Threading;
using Jalronor.Sdk.Ui.Components.Editor;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Ui.Screens.Cluster;

/// <summary>
/// One resource's manifest, read from a cluster in the same format it is read back as and open in
/// a tab of its own beside the cluster tree. The YAML is all a tab holds: what the cluster says
/// about the resource, as a person reads it, which is never what it would be applied as.
/// </summary>
internal sealed class ManifestTab : ClusterTab
{
    private static int s_newTabCount;
    /// <summary>
    /// Numbered once per instance across threads, so two new tabs never share a key.
    /// </summary>
    private readonly int _newNumber = Interlocked.Increment(ref s_newTabCount);
    private string? _key;

    public required string Namespace { get; set; }
    public required string Name { get; set; }

    /// <summary>
    /// Whether the tab is a resource that does not exist yet, written here and created with
    /// server-side apply the way kubectl apply will create it, so its Yaml is what would be sent
    /// and not what the cluster says. Namespace and Name are all a new resource knows of itself.
    /// </summary>
    public bool IsNew { get; set; }

    /// <summary>
    /// The file the tab was opened from and will write back to, or null when there is none, which
    /// is every tab but a new resource and one write to a file.
    /// </summary>
    public string? File { get; set; }

    /// <summary>
    /// The last part of <see cref="File"/>'s path, remembered when the read behind the manifest
    /// noticed the resource had gone, so a new resource the tab has left behind keeps naming the
    /// file it was written under.
    /// </summary>
    public string? FileName { get; set; }

    /// <summary>
    /// What the cluster said the last time it was asked, kept apart from <see cref="Yaml"/> so an
    /// edited manifest can be compared with it.
    /// </summary>
    public string? RefusedSaid { get; set; }

    /// <summary>
    /// The identity the logic exchanges with the cluster: the resource's version, kind, namespace
    /// and name, with an empty namespace for a resource the cluster keeps across the whole cluster.
    /// Null when the tab has none, which is a new resource: it has no identity read back yet.
    /// </summary>
    public ResourceIdentity? Identity => IsNew
        ? null
        : new ResourceIdentity { ApiVersion = Kind.ApiVersion, Kind = Kind.ManifestKind, Namespace = Namespace, Name = Name };

    /// <summary>
    /// What identifies the resource for the tab to be opened once until a person closes it, and
    /// to find again when a read fails with the resource deleted or a cluster write succeeds. An
    /// existing resource is the group and the identity read from the cluster, which are what a file
    /// sets out and what the cluster list shows; a new one keeps its own session, which is never
    /// the same as any existing identity.
    /// </summary>
    public override string Key => _key ??= IsNew
        ? $"new:{_newNumber}"
        : KeyOf(Kind.Name, Namespace, Name);

    /// <summary>
    /// The group an existing resource is listed and completed in, for the cluster to find the
    /// list it happens to be open in after the read fails with the resource deleted, and null for a
    /// new resource, which has no group until a file names one.
    /// </summary>
    public string? ResourceKey => IsNew ? null : KeyOf(Kind.Name, Namespace, Name);

    public override string Icon => "fileTypes/text";

    /// <summary>The YAML the cluster returns: never edited here, only shown and re-read after a change.</summary>
    public string Yaml { get; set; }

    /// <summary>
    /// Whether a read supersedes the edit instead of flagging it: apply's own write-back, so
    /// an applied edit does not ask to be overwritten again.
    /// </summary>
    public bool KeepsTheEditOnRead { get; set; }

    /// <summary>
    /// The edited version, or null when the editor has not been changed since the last read of the
    /// cluster. Kept apart from <see cref="Yaml"/> so a read of the cluster does not discard it.
    /// </summary>
    public string? Edited { get; set; }

    /// <summary>
    /// The editor's own text, which it can hold where this one cannot until it changes it back.
    /// </summary>
    public string? Unencodable { get; set; }

    /// <summary>Whether the editor holds changes the cluster has not been told about.</summary>
    public override bool Modified => Unencodable is not null || (Edited is not null && !string.Equals(Edited, Yaml, StringComparison.Ordinal));

    /// <summary>Drops the edit, including text the editor holds but this one cannot encode.</summary>
    public void DropTheEdit()
    {
        // Both must be cleared, or Modified stays true through Unencodable.
        Edited = null;
        Unencodable = null;
    }

    /// <summary>
    /// Where the editor's caret and selection are, kept apart from the text so a read of the
    /// cluster moves them along to follow the text instead of resetting them.
    /// </summary>
    public CodeSelection? Selection { get; set; }

    /// <summary>What the editor shows: the edited version when there is one, and the cluster's otherwise.</summary>
    public string Shown => Edited ?? Yaml;

    /// <summary>
    /// The resource's resourceVersion as the cluster returned the manifest, kept separate from
    /// the Yaml the editor holds so a compare and swap write can detect that the cluster changed
    /// the resource and another apply landed without descending into the manifest itself.
    /// </summary>
    public string? Version { get; set; }

    /// <summary>
    /// Whether this read noticed that the resource is not what it was before, so a person is told
    /// what the read saw of something written on the cluster.
    /// </summary>
    public bool ChangedInCluster { get; set; }

    /// <summary>
    /// Whether this read found the resource gone, while an edit is kept. Not persisted: the tab
    /// restored at startup reads again and says what the cluster gives then.
    /// </summary>
    public bool Deleted { get; set; }

    /// <summary>
    /// How many manifests <see cref="Yaml"/> holds: one, or as many as a file names, a document
    /// each. The tab applies, saves, opens and marks as one whole, which is what a person sees as
    /// one file and applies as one set, done in order.
    /// </summary>
    public int Documents { get; set; } = 1;

    /// <summary>
    /// What the last apply refused of each document, when it refused one of the set, so the tab
    /// still says each document's outcome even when the write was refused.
    /// </summary>
    public IReadOnlyList<ManifestDocumentApplication> RefusedDocuments { get; set; } = [];

    /// <summary>
    /// Whether there is something an apply would say to the cluster: an edit, or a file whose
    /// resource does not exist yet, which an apply creates.
    /// </summary>
    public bool Applicable => Modified || Deleted || (IsNew && File is not null);

    /// <summary>The cancellation the resource watch of the tab's group runs under, or null until the tab has been read once.</summary>
    public CancellationTokenSource? Watch { get; set; }

    /// <summary>The view's own weigh of the events the watch has shown for the tab.</summary>
    public ManifestWatchSeen? Seen { get; set; }

    /// <summary>Why the last read gave no manifest, or null when it gave one.</summary>
    public ResourceManifestRefusal? Refusal { get; set; }

    /// <summary>Why the last apply was refused and the cluster did not change, so the refusal answers it and not every read after it.</summary>
    public ResourceApplyRefusal? ApplyRefusal { get; set; }

    /// <summary>Whether a save overwrites the cluster's resource with this edit instead of stopping when it has changed since it was read, which is the way out of that stop.</summary>
    public bool Overwriting { get; set; }

    public bool Applying { get; set; }

    /// <summary>Whether a read of the manifest is in progress.</summary>
    public bool Loading { get; set; }

    /// <summary>
    /// The first read is the only one a tab waits for when it opens, so loading stands for it.
    /// </summary>
    public override bool AwaitsItsFirstReading => Loading;

    /// <summary>Whether the read behind the tab is taking long enough to be said so.</summary>
    public bool Slow { get; set; }

    /// <summary>
    /// The group the read behind the edit is being compared under, so a group switch made while
    /// it is still in flight asks again of the group the tab has switched to.
    /// </summary>
    public string? ReadContext { get; set; }

    /// <summary>The cancellation of the read behind the tab, so a read of the same group moves the tab onto the newer one instead of running both in order.</summary>
    public CancellationTokenSource? Reading { get; set; }

    /// <summary>Where the problems the last apply has seen are marked in the text, so a problem is found from where it is. Empty until an apply has refused one.</summary>
    public IReadOnlyList<CodeProblem> Marks { get; set; } = NoMarks;

    /// <summary>
    /// As "Deployment:default/web"; an empty namespace for a cluster-wide resource gives
    /// "Deployment:/web".
    /// </summary>
    public static string KeyOf(string kind, string @namespace, string name) => $"{kind}:{@namespace}/{name}";
    public static readonly IReadOnlyList<CodeProblem> NoMarks = [];

    /// <summary>
    /// The session's own name for the tab, new for every tab.
    /// </summary>
    public Guid SessionId { get; init; } = Guid.NewGuid();
}

/// <summary>
/// One consumer's weigh of what the resource watch has shown of a manifest: the events held since
/// the consumer last took them, with a change that follows a change held last merged into it, and
/// whether the consumer has been woken for them.
///
/// An event that arrives after the consumer was woken is held with the others and taken with
/// them, so nothing that was held stays unseen.
/// </summary>
internal sealed class ManifestWatchSeen
{
    private readonly Lock _gate = new();
    private readonly List<ResourceManifestEvent> _waiting = [];
    /// <summary>
    /// A fresh weigh starts in view, so its first event wakes the consumer.
    /// </summary>
    private bool _inView = true;
    private bool _woken;

    /// <summary>
    /// Whether the consumer the weigh belongs to is where a change answers it. A consumer out of
    /// view is not woken; its events wait until it takes them.
    /// </summary>
    public bool InView
    {
        get { using (_gate.EnterScope()) return _inView; }
        set { using (_gate.EnterScope()) _inView = value; }
    }

    /// <summary>
    /// Holds <paramref name="happened"/> and tells whether the consumer should be woken for it:
    /// only when it is in view and has not been woken since it last took the events.
    /// </summary>
    public bool Keep(ResourceManifestEvent happened)
    {
        ArgumentNullException.ThrowIfNull(happened);
        using (_gate.EnterScope())
        {
            // Only two changes in a row merge: the newer replaces the older and counts as
            // status-only just when both were, so a spec change folded in is never lost. Any other
            // event breaks the run.
            if (happened is ResourceManifestChanged changed
                && _waiting is [.., ResourceManifestChanged last])
            {
                _waiting[^1] = changed with
                {
                    OnlyStatus = last.OnlyStatus && changed.OnlyStatus
                };
            }
            else
            {
                _waiting.Add(happened);
            }
            // The event is held either way; only the wake is skipped, so at most one wake is
            // outstanding until Take.
            if (!_inView || _woken)
            {
                return false;
            }
            _woken = true;
            return true;
        }
    }

    /// <summary>The events held since the consumer last took them, which are handed over and cleared, so the next event wakes the consumer again.</summary>
    public IReadOnlyList<ResourceManifestEvent> Take()
    {
        using (_gate.EnterScope())
        {
            // Cleared even when nothing waits, so the next event wakes the consumer again.
            _woken = false;
            if (_waiting.Count == 0)
            {
                return [];
            }
            // Copied before clearing, so the caller's batch is not changed by later events.
            var batch = _waiting.ToArray();
            _waiting.Clear();
            return batch;
        }
    }
}
