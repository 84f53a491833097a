namespace ZenvoMex.Contracts.Metrics;

/// <summary>How far back a usage history reaches. The members mirror the domain's by name.</summary>
public enum UsageWindow
{
    OneHour,
    SixHours,
    OneDay,
    SevenDays,
}
