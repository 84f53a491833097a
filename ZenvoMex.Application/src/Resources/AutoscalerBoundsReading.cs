using Jalronor.Sdk.Domain;
using ZenvoMex.Contracts.Resources;

namespace ZenvoMex.Application.Resources;

// What the autoscaler bounds reading carries
//
// The bounds a horizontal pod autoscaler allows, read separately from the autoscaler itself. The
// editor reads what is there before it opens, so it can open on it: Least and Most both absent when
// a failure is answered.
public sealed class AutoscalerBoundsReading
{
    /// <summary>
    /// Private, so only Read and Failed build one. Both bounds are present on success and both are
    /// absent on failure, never just one.
    /// </summary>
    AutoscalerBoundsReading(int? least, int? most, Result outcome)
    {
        Least = least;
        Most = most;
        Outcome = outcome;
    }

    public int? Least { get; }

    public int? Most { get; }

    public Result Outcome { get; }

    public static AutoscalerBoundsReading Read(int least, int most)
    {
        // A negative bound throws here rather than becoming a failed reading.
        ArgumentOutOfRangeException.ThrowIfNegative(least);
        ArgumentOutOfRangeException.ThrowIfNegative(most);

        return new AutoscalerBoundsReading(least, most, Result.Success());
    }

    public static AutoscalerBoundsReading Failed(Error error) =>
        new(null, null, Result.Failure(error));
}

internal static class AutoscalerBoundsViews
{
    // The failure rides in the view, not the result: the answer is delivered even so, so an editor
    // waiting on it can open with nothing in either bound rather than wait for an answer that
    // already came.
    public static AutoscalerBoundsView Of(AutoscalerBoundsReading reading) =>
        reading is { Least: { } least, Most: { } most }
            ? new AutoscalerBoundsView { Least = least, Most = most }
            : new AutoscalerBoundsView { Refusal = WorkloadRefusals.Of(reading.Outcome.Error) };
}
