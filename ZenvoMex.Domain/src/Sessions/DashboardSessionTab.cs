namespace ZenvoMex.Domain.Sessions;

/// <summary>A session tab that shows a Telnerix Dashboard.</summary>
public sealed record DashboardSessionTab : TelnerixTab
{
    /// <summary>The prefix a Dashboard's key begins with: <c>dashboard:</c> plus the Dashboard's id, written D.</summary>
    public const string KeyPrefix = "dashboard:";

    public required Guid Dashboard
    {
        get;
        // An empty id is refused at init, so every key names a real dashboard.
        init => field = value == Guid.Empty ? throw new ArgumentException("A dashboard has an id.", nameof(Dashboard)) : value;
    }

    public override string Key => KeyOf(Dashboard);

    /// <summary>The key of the tab showing a Dashboard: <c>dashboard:</c> plus its id, written D.</summary>
    public static string KeyOf(Guid dashboard) => $"{KeyPrefix}{dashboard:D}";
}
