/*
 * Result of reading a replica count: a non-negative count on success, or no count with the
 * failure's error.
 */
using Jalronor.Sdk.Domain;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

public sealed class ReplicasReading
{
    private ReplicasReading(int? replicas, Result outcome)
    {
        Replicas = replicas;
        Outcome = outcome;
    }

    public int? Replicas { get; }
    public Result Outcome { get; }

    /// <summary>
    /// A negative count throws, so a successful reading always holds zero or more.
    /// </summary>
    public static ReplicasReading Read(int replicas)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(replicas);
        return new ReplicasReading(replicas, Result.Success());
    }

    /// <summary>
    /// Replicas is null whenever Outcome is a failure.
    /// </summary>
    public static ReplicasReading Failed(Error error)
    {
        return new ReplicasReading(null, Result.Failure(error));
    }
}
