using System.Diagnostics.CodeAnalysis;

namespace Jalronor.Sdk.Desktop.Connections;

/// <summary>What an attempt to connect ended in: what it reached, or why it was refused.</summary>
public sealed record ConnectionAttempt<TOpen>
{
    ConnectionAttempt(TOpen? reached, ConnectionRefusal? refusal)
    {
        Reached = reached;
        Refusal = refusal;
    }

    /// <summary>What was reached; null when the attempt was refused.</summary>
    public TOpen? Reached { get; }

    /// <summary>Why the attempt was refused; null when it reached.</summary>
    public ConnectionRefusal? Refusal { get; }

    [MemberNotNullWhen(true, nameof(Reached))]
    [MemberNotNullWhen(false, nameof(Refusal))]
    public bool IsReached => Refusal is null;

    public static ConnectionAttempt<TOpen> Opened(TOpen opened)
    {
        ArgumentNullException.ThrowIfNull(opened);
        return new(opened, null);
    }

    public static ConnectionAttempt<TOpen> Refused(ConnectionRefusal refusal)
    {
        ArgumentNullException.ThrowIfNull(refusal);
        return new(default, refusal);
    }
}
