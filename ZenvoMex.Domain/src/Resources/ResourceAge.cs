using System;

namespace ZenvoMex.Domain.Resources;

/// <summary>How long ago an object was created, in the one unit that the object reads best in.</summary>
/// <remarks>
/// The unit is the largest one that holds at least one whole, so an object four days old is shown in
/// days, and one of fourteen months in years.
/// </remarks>
public sealed record ResourceAge
{
    /// <summary>The whole count of <see cref="Unit">this unit</see>.</summary>
    public required int Value { get; init; }

    /// <summary>The one unit this age is measured in.</summary>
    public required AgeUnit Unit { get; init; }

    /// <summary>The age of an object that was created at <paramref name="createdAt"/>, as seen from <paramref name="time"/>.</summary>
    /// <remarks>
    /// Never negative: this clock is not the cluster's, so a row created a moment after the one asking
    /// must read as just made, not as made in the future.
    /// </remarks>
    public static ResourceAge Of(DateTimeOffset createdAt, TimeProvider time)
    {
        ArgumentNullException.ThrowIfNull(time);

        // DateTimeOffset subtraction compares instants, so a createdAt with any offset gives the
        // same span as its UTC form.
        var elapsed = time.GetUtcNow() - createdAt;
        if (elapsed < TimeSpan.Zero) { elapsed = TimeSpan.Zero; }

        // Each step truncates rather than rounds. For example, 119 seconds reads as 1 minute, and
        // 23 hours 59 minutes reads as 23 hours. Years count whole 365-day spans, so 729 days is 1
        // year and 730 is 2.
        return elapsed.TotalSeconds < 60d ? Of((int)elapsed.TotalSeconds, AgeUnit.Seconds)
             : elapsed.TotalMinutes < 60d ? Of((int)elapsed.TotalMinutes, AgeUnit.Minutes)
             : elapsed.TotalHours   < 24d ? Of((int)elapsed.TotalHours,   AgeUnit.Hours)
             : elapsed.TotalDays    < 365d ? Of((int)elapsed.TotalDays,   AgeUnit.Days)
             :                               Of((int)(elapsed.TotalDays / 365d), AgeUnit.Years);
    }

    private static ResourceAge Of(int value, AgeUnit unit) => new() { Value = value, Unit = unit };
}
