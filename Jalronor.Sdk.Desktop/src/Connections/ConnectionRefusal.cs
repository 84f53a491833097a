namespace Jalronor.Sdk.Desktop.Connections;

/// <summary>Why a connection was not made: one of the known reasons, or an app's own code.</summary>
public sealed record ConnectionRefusal
{
    public ConnectionRefusalReason Reason { get; init; }

    /// <summary>The app's own code when <see cref="Reason"/> is <see cref="ConnectionRefusalReason.Other"/>.</summary>
    public string? Code { get; init; }

    /// <summary>What was said about it, for the user; null when nothing was.</summary>
    public string? Detail { get; init; }

    public static ConnectionRefusal Because(ConnectionRefusalReason reason, string? detail = null) =>
        new() { Reason = reason, Detail = detail };

    public static ConnectionRefusal Other(string code, string? detail = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(code);
        return new() { Reason = ConnectionRefusalReason.Other, Code = code, Detail = detail };
    }
}

/// <summary>The known reasons a connection is refused.</summary>
public enum ConnectionRefusalReason
{
    /// <summary>An app's own reason, named by <see cref="ConnectionRefusal.Code"/>.</summary>
    Other,

    /// <summary>The other side could not be reached.</summary>
    ConnectionFailed,

    /// <summary>The other side refused the secret it was given.</summary>
    SecretRejected,

    /// <summary>A secret the connection needs is not kept.</summary>
    SecretMissing,

    /// <summary>The attempt took too long.</summary>
    AttemptTimedOut,

    /// <summary>The tunnel to the other side could not be opened.</summary>
    TunnelFailed,
}
