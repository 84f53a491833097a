namespace ZenvoMex.Contracts.Terminals;

/// <summary>
/// The size a terminal view measured for itself, in character cells.  The dashboard's view
/// owns no grid arithmetic: it reports what it measured and the runtime names the size, the
/// same contract the log panel and resource table run on.
/// </summary>
public sealed record TerminalSize
{
    /// <summary>
    /// Cell counts exactly as the view measured them; nothing here rejects zero or negative values.
    /// </summary>
    public required int Columns { get; init; }
    public required int Rows { get; init; }
}
