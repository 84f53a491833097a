namespace ZenvoMex.Domain.Analysis;

/// <summary>
/// One declared port on a Service.
/// </summary>
public sealed record ServicePortInspection
{
    /// <summary>
    /// Port number.
    /// </summary>
    public required int Port
    {
        // Any int is accepted here; nothing in this record checks that the port is in a valid
        // range.
        get;
        init => field = value;
    }

    /// <summary>
    /// Declared port name, when it has one.
    /// </summary>
    public string? Name
    {
        get;
        init => field = value;
    }
}
