using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Ui.Components.Forms;

namespace ZenvoMex.Ui.Components.Logs;

/// <summary>
/// One log line as the viewer draws it: its <see cref="Number"/> and
/// <see cref="Text"/>, the time stamp <see cref="At"/> when one is known,
/// its <see cref="Source"/>, whether it <see cref="IsNotice"/>, its
/// <see cref="Message"/>, and whether it marks the end of the stream
/// (<see cref="IsEnd"/>).
/// </summary>
public sealed record LogViewLine
{
    public required long Number { get; init; }

    public required string Text { get; init; }

    public DateTimeOffset? At { get; init; }

    public LogViewSource Source { get; init; }

    public bool IsNotice { get; init; }

    /// <summary>
    /// Unlike Number and Text, Message is not required and keeps its default when left unset.
    /// </summary>
    public string Message { get; init; }

    public bool IsEnd { get; init; }
}

/// <summary>
/// One piece of a displayed line: an ordinary stretch of text, or a match the
/// current search has found, highlighted (<see cref="IsMark"/>) and possibly
/// the current match (<see cref="IsCurrent"/>).
/// </summary>
internal sealed record LogViewPiece
{
    public required string Text { get; init; }

    public bool IsMark { get; init; }

    public bool IsCurrent { get; init; }
}

/// <summary>
/// A log search as one query: the open window's lines, the Find bar's query
/// and the previous result.
/// </summary>
internal sealed record SearchLog : IQuery<LogSearchResult>
{
    public required LogLines Lines { get; init; }

    public required SearchQuery Query { get; init; }

    /// <summary>
    /// Before is not required, so a search can be built with no earlier result.
    /// </summary>
    public LogSearchResult Before { get; init; }
}

/// <summary>
/// Answers <see cref="SearchLog"/> by running <see cref="LogSearch.Search"/>
/// over a snapshot of the lines.
/// </summary>
internal sealed class SearchLogHandler(TimeProvider time)
    : IQueryHandler<SearchLog, LogSearchResult>
{
    public Task<LogSearchResult> HandleAsync(
        SearchLog query,
        CancellationToken cancellationToken)
    {
        // A null query throws here, before Lines is read.
        ArgumentNullException.ThrowIfNull(query);
        // The search runs synchronously over Snapshot() rather than the live Lines, and its result
        // comes back as an already-completed task. The clock comes from the injected TimeProvider.
        return Task.FromResult(LogSearch.Search(
            query.Lines.Snapshot(),
            query.Query,
            query.Before,
            time,
            cancellationToken));
    }
}
