using Jalronor.Sdk.Desktop.Connections;

namespace Jalronor.Sdk.Desktop.Ui.Components.Connections;

/// <summary>What testing a connection came to: the other side reached, with the version it reported, or refused.</summary>
public sealed record ConnectionTestOutcome
{
    /// <summary>The version the reached side reported; null when it was refused.</summary>
    public string? Version { get; init; }

    /// <summary>Why the connection was refused; null when it was reached.</summary>
    public ConnectionRefusal? Refusal { get; init; }

    public static ConnectionTestOutcome Reached(string version) => new() { Version = version };

    public static ConnectionTestOutcome Refused(ConnectionRefusal refusal)
    {
        ArgumentNullException.ThrowIfNull(refusal);
        return new() { Refusal = refusal };
    }
}
