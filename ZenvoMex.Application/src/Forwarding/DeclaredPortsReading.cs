using System.Collections.Generic;
using Jalronor.Sdk.Domain;
using ZenvoMex.Domain.Forwarding;

namespace ZenvoMex.Application.Forwarding;

/// The declarations of one resource on its own terms, whether they could be read or why they could
///   not.
public sealed class DeclaredPortsReading
{
    /// <summary>
    /// The constructor is private, so a reading comes only from Read or Failed and the ports always
    /// agree with the outcome.
    /// </summary>
    private DeclaredPortsReading(IReadOnlyList<DeclaredPort> ports, Result outcome)
    {
        Ports = ports;
        Outcome = outcome;
    }

    /// The declarations read.
    public IReadOnlyList<DeclaredPort> Ports { get; }

    /// Whether the declarations could be read.
    public Result Outcome { get; }

    /// The declarations read.
    public static DeclaredPortsReading Read(IReadOnlyList<DeclaredPort> ports)
    {
        ArgumentNullException.ThrowIfNull(ports);
        return new DeclaredPortsReading(ports, Result.Success());
    }

    /// The declarations could not be read, for the reason given.
    public static DeclaredPortsReading Failed(Error error) =>
        new([], Result.Failure(error));
}
