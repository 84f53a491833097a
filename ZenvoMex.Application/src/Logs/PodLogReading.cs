namespace ZenvoMex.Application.Logs;

/// <summary>A container's log read in full, or the refusal it was met with (`logs.md` "Copy")</summary>
public sealed class PodLogReading
{
    /// <summary>
    /// Only Read and Refused build a reading, so Log is null exactly when Refusal is set.
    /// </summary>
    private PodLogReading(Stream? log, PodLogEntry? refusal)
    {
        Log = log;
        Refusal = refusal;
    }

    /// <summary>The log's bytes, for the reader to copy and dispose of</summary>
    public Stream? Log { get; }

    /// <summary>Why there is no log</summary>
    public PodLogEntry? Refusal { get; }

    /// <summary>A log that was read</summary>
    public static PodLogReading Read(Stream log)
    {
        ArgumentNullException.ThrowIfNull(log);
        return new PodLogReading(log, null);
    }

    /// <summary>A log that could not be read</summary>
    public static PodLogReading Refused(PodLogEntry refusal)
    {
        ArgumentNullException.ThrowIfNull(refusal);
        return new PodLogReading(null, refusal);
    }
}
