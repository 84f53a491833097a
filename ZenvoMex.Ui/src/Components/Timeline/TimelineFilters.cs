using ZenvoMex.Contracts.Timeline;

namespace ZenvoMex.Ui.Components.Timeline;

/// <summary>
/// What the operator keeps in view: the kinds of move, and the text they typed.
/// </summary>
public sealed record TimelineFilters
{
    /// <summary>Warnings and failures only — the first thing anyone reaches for when a rollout stalls.</summary>
    public bool WarningsOnly { get; init; }

    /// <summary>
    /// Every kind starts switched on, so a new TimelineFilters shows everything until the operator
    /// narrows it. Turning one kind off drops KindsShown from 7 to 6.
    /// </summary>
    public bool Events { get; init; } = true;

    public bool Rollouts { get; init; } = true;

    public bool Restarts { get; init; } = true;

    public bool Scales { get; init; } = true;

    public bool Pods { get; init; } = true;

    /// <summary>
    /// A new kind flag must also be added to ShowsEverything, ShowsNoKind, KindsShown and Shows, or they
    /// miscount.
    /// </summary>
    public bool Nodes { get; init; } = true;

    /// <summary>Jobs and cron jobs.</summary>
    public bool Jobs { get; init; } = true;

    /// <summary>What the operator typed.</summary>
    public string Text { get; init; } = "";

    /// <summary>Nothing to narrow it down — every move is shown.</summary>
    public bool ShowsEverything =>
        !WarningsOnly && Events && Rollouts && Restarts && Scales && Pods && Nodes && Jobs && string.IsNullOrWhiteSpace(Text);

    /// <summary>Every kind of move switched off. There is then nothing this selection could ever show.</summary>
    public bool ShowsNoKind =>
        !Events && !Rollouts && !Restarts && !Scales && !Pods && !Nodes && !Jobs;

    /// <summary>How many of the seven ways of moving the operator has left switched on.</summary>
    public int KindsShown =>
        (Events ? 1 : 0) + (Rollouts ? 1 : 0) + (Restarts ? 1 : 0) + (Scales ? 1 : 0) +
        (Pods ? 1 : 0) + (Nodes ? 1 : 0) + (Jobs ? 1 : 0);

    /// <summary>Empty means every kind of move; otherwise the kinds of the moves switched on.</summary>
    public IReadOnlyList<TimelineEntryKind> Kinds =>
        KindsShown == 7 ? [] : [.. Enum.GetValues<TimelineEntryKind>().Where(Shows)];

    /// <summary>Whether the move a kind of entry records is switched on.</summary>
    private bool Shows(TimelineEntryKind kind) => kind switch
    {
        TimelineEntryKind.RolloutStarted or TimelineEntryKind.RolloutCompleted => Rollouts,
        TimelineEntryKind.ContainerTerminated or TimelineEntryKind.ContainerRestarted => Restarts,
        TimelineEntryKind.Scaled => Scales,
        TimelineEntryKind.PodPending or TimelineEntryKind.PodCreated or TimelineEntryKind.PodDeleted => Pods,
        TimelineEntryKind.NodeCondition => Nodes,
        TimelineEntryKind.JobFinished => Jobs,
        _ => Events,
    };

    /// <summary>Empty means any reading at all; otherwise only warnings and failures.</summary>
    public IReadOnlyList<TimelineSeverity> Severities =>
        WarningsOnly ? [TimelineSeverity.Warning, TimelineSeverity.Error] : [];
}
