using Jalronor.Sdk.Domain;

namespace ZenvoMex.Application.Forwarding;

/// <summary>
/// The pod and port a forward is now aimed at, or the structured refusal the cluster gave instead.
/// </summary>
public sealed class ForwardResolution
{
    /// <summary>
    /// Private so instances only come from Resolved or Failed, which keep Pod, Port and Outcome
    /// consistent.
    /// </summary>
    private ForwardResolution(string? pod, int port, Result outcome)
    {
        Pod = pod;
        Port = port;
        Outcome = outcome;
    }

    /// <summary>The pod feeding the slot; <see langword="null" /> when it could not be resolved.</summary>
    public string? Pod { get; }

    /// <summary>The port number the slot now targets; only meaningful when <see cref="Pod" /> is not <see langword="null" />.</summary>
    public int Port { get; }

    /// <summary>The outcome: a success, or the structured reason the resolution failed.</summary>
    public Result Outcome { get; }

    /// <summary>Resolution succeeded: aim the slot at this pod and port.</summary>
    public static ForwardResolution Resolved(string pod, int port)
    {
        // A blank name is refused, so Pod is null only after Failed.
        ArgumentException.ThrowIfNullOrWhiteSpace(pod);
        // Valid TCP ports only, 1 to 65535; the 0 that Failed stores never appears on success.
        ArgumentOutOfRangeException.ThrowIfLessThan(port, 1);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(port, Domain.Forwarding.PortForward.HighestPort);
        return new ForwardResolution(pod, port, Result.Success());
    }

    /// <summary>Resolution failed; carries <paramref name="error" /> as the outcome.</summary>
    public static ForwardResolution Failed(Error error) => new(pod: null, port: 0, Result.Failure(error));
}
