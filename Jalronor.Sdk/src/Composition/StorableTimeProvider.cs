namespace Jalronor.Sdk.Composition.Time;

/// <summary>The app's clock: a <see cref="TimeProvider"/> that can be kept in a container and reads the system's time.</summary>
public sealed class StorableTimeProvider : TimeProvider
{
    StorableTimeProvider()
    {
    }

    public static new StorableTimeProvider System { get; } = new();

    public override DateTimeOffset GetUtcNow() => TimeProvider.System.GetUtcNow();

    public override TimeZoneInfo LocalTimeZone => TimeProvider.System.LocalTimeZone;

    public override long GetTimestamp() => TimeProvider.System.GetTimestamp();

    public override long TimestampFrequency => TimeProvider.System.TimestampFrequency;

    public override ITimer CreateTimer(TimerCallback callback, object? state, TimeSpan dueTime, TimeSpan period) =>
        TimeProvider.System.CreateTimer(callback, state, dueTime, period);
}
