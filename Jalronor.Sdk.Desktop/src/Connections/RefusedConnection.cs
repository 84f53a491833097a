namespace Jalronor.Sdk.Desktop.Connections;

/// <summary>A refused connection kept to show: what was connected to and why it was refused.</summary>
public sealed record RefusedConnection
{
    public required string Context { get; init; }

    public required ConnectionRefusal Refusal { get; init; }
}
