namespace ZenvoMex.Domain.Analysis;

using System;


/// <summary>
/// How a container's previous run ended, and when.
/// </summary>
public sealed record ContainerEnd
{
    /// <summary>
    /// Not marked required and has no default, so it is null unless the initializer sets it.
    /// </summary>
    public string Reason { get; init; }

    public int ExitCode { get; init; }

    public DateTimeOffset? At { get; init; }
}
