namespace ZenvoMex.Domain.Sessions;

/// <summary>
/// The always-there first tab: the selected cluster's situation now.
///
/// One per cluster (under that cluster's own session) — never closable, which the shell enforces
/// by keying the pinned flag off <see cref="Key"/>. It has NO session data: the shell hosts
/// the shared overview modal (<c>OverviewView</c>) inside it the same way it hosts Monaco and the
/// rollout graph in their own tabs, so editing the overview never saves anything. The one thing
/// it owns is whether the Events card sits beside the cards.
/// </summary>
public sealed record OverviewSessionTab : TelnerixTab
{
    /// <summary>
    /// The well-known key — a constant, not derived state, because this tab is not data: the
    /// shell hosts the shared overview modal in it, and that hosting is keyed on this literally.
    /// </summary>
    public const string TheKey = "overview";

    /// <summary>"Show Events card" — hides the main content's right column, leaving the cards.</summary>
    public bool ShowsEvents { get => field; init; } = true;

    /// <summary>Keyed by <see cref="TheKey"/> — a constant, so the shell can key "is it pinned" off it.</summary>
    public override string Key => TheKey;
}
