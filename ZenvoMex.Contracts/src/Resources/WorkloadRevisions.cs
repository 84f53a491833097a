namespace ZenvoMex.Contracts.Resources;

/// <summary>The revisions a workload's own controller keeps, newest first. Empty, 
/// together with an explanation, when the controller of this kind keeps none (a 
/// DaemonSet adopts whatever a cluster contains; an operator-run kind has no revision 
/// the desktop understands) — which is a state, not a failure.</summary>
public sealed record WorkloadRevisions
{
    /// <summary>
    /// Newest first, so the revision marked Current leads whenever one exists. Empty is a valid
    /// state for kinds whose controller keeps no revisions, not a failed read.
    /// </summary>
    public IReadOnlyList<WorkloadRevisionView> Revisions { get; init; } = [];
    /// <summary>
    /// Carries the explanation shown beside an empty list, so the UI presents a state rather than
    /// an error to retry.
    /// </summary>
    public WorkloadRefusal? Refusal { get; init; }
}

public sealed record WorkloadRevisionView
{
    /// <summary>The revision number: a ReplicaSet's deployment.kubernetes.io/revision 
    /// annotation, or a ControllerRevision's .revision.</summary>
    public required long Number { get; init; }

    /// <summary>When the revision was created — always an age, never a timestamp.</summary>
    public required ResourceAgeView Age { get; init; }

    /// <summary>The images the revision's pod template named, one per container — the 
    /// evidence a rollback is judged on: the same revision always names the same images.</summary>
    public required IReadOnlyList<string> Images { get; init; }

    /// <summary>The change-cause a deliberate rollout — kubectl apply or edit — recorded 
    /// against the revision, for a reader to tell a clean revision from a messy one. 
    /// Connection-supplied: it is rendered inert.</summary>
    public string? Cause { get; init; }

    /// <summary>Whether this is the controller's newest revision — the one its pods run.
    /// Rolling back to it would be a rollout that changes nothing, so the UI withholds
    /// the action rather than offering a no-op.</summary>
    public bool Current { get; init; }
}

/// <summary>The outcome of a rollback — undoing a rollout in place. Allowed exactly 
/// where a restart already is: the controller records the previous revision anyway, and 
/// rolling back is nothing more than an ordinary rollout to that revision's pod 
/// template. Everything else about it is identical to a restart: into a pause-able 
/// record, through a reason and a preview, and reversible as a rollout of its own.
/// Refused — with the reason phrased to fit the sentence "Can't roll X back" — where a 
/// restart is refused, and additionally where the named revision is gone: revisions fall 
/// off a ReplicaSet's ledger under revisionHistoryLimit, and a rollback that reported 
/// success instead would hand the reader a ReplicaSet scaled to nothing and a rollout 
/// citing a revision that does not exist. Success reports nothing: the proof is that the 
/// rolled-out revision READS as current the next time the controller is listed.</summary>
public sealed record WorkloadRollback
{
    /// <summary>
    /// Null means success. Nothing else is returned, so confirmation comes only from the target
    /// revision reading as Current on the next listing.
    /// </summary>
    public WorkloadRefusal? Refusal { get; init; }
}
