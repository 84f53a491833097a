using Jalronor.Sdk.Domain;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>
/// What reading a workload's revisions came to: the revisions, or the error that kept them from coming back.
/// </summary>
public sealed class RevisionsReading
{
    private RevisionsReading(IReadOnlyList<WorkloadRevision>? revisions, Result outcome)
    {
        Revisions = revisions;
        Outcome = outcome;
    }

    /// <summary>
    /// This is null only for a reading made by Failed. Read refuses a null list, so a non-null
    /// value means the read succeeded.
    /// </summary>
    public IReadOnlyList<WorkloadRevision>? Revisions { get; }

    /// <summary>The success of the read, or the failure that stopped it.</summary>
    public Result Outcome { get; }

    /// <summary>The revisions the read returned.</summary>
    public static RevisionsReading Read(IReadOnlyList<WorkloadRevision> revisions)
    {
        ArgumentNullException.ThrowIfNull(revisions);
        return new RevisionsReading(revisions, Result.Success());
    }

    /// <summary>Carries the error the read failed with.</summary>
    public static RevisionsReading Failed(Error error) => new(null, Result.Failure(error));
}
