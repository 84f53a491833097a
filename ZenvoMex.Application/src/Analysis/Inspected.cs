using ZenvoMex.Domain.Analysis;

namespace ZenvoMex.Application.Analysis;

/// <summary>The latest reading of a namespace - kept a while rather than read again after every task.</summary>
/// <param name="Inspection">What the inspection found in it</param>
/// <param name="At">When it was read</param>
internal sealed record Inspected(ClusterInspection Inspection, DateTimeOffset At);
