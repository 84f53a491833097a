using System.Text.Json;
using System.Text.Json.Serialization;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>The arrangement of <see cref="Scope"/>: as saved, else as the earlier layout had it, else as declared.</summary>
public sealed record GetWindowArrangement(string Scope) : IQuery<WindowArrangement>;

/// <summary>Keeps <see cref="Arrangement"/> as the arrangement of <see cref="Scope"/>.</summary>
public sealed record SaveWindowArrangement(string Scope, WindowArrangement Arrangement) : ICommand;

/// <summary>The saved arrangements, by scope, in one file of the app's folder.</summary>
internal sealed class WindowArrangementFile(IAppDataFolder folder, TimeProvider time, ILogger<WindowArrangementFile> log)
{
    public const string FileName = "window-arrangements.json";

    readonly DesktopJsonFile<Dictionary<string, WindowArrangementRecord>> _file = new(
        folder, FileName, LayoutJsonContext.Default.DictionaryStringWindowArrangementRecord,
        new Dictionary<string, WindowArrangementRecord>(StringComparer.Ordinal), time, log);

    public async Task<WindowArrangement?> ReadAsync(string scope, CancellationToken cancellationToken) =>
        (await _file.ReadAsync(cancellationToken).ConfigureAwait(false)).Value.GetValueOrDefault(scope)?.Arrangement();

    public Task WriteAsync(string scope, WindowArrangement arrangement, CancellationToken cancellationToken) =>
        _file.UpdateAsync(
            saved => new Dictionary<string, WindowArrangementRecord>(saved, StringComparer.Ordinal)
            {
                [scope] = WindowArrangementRecord.Of(arrangement),
            },
            cancellationToken);
}

internal sealed class WindowArrangementHandlers(
    WindowLayoutDefaults defaults, WindowArrangementFile file, IEarlierWindowLayout? earlier = null)
    : IQueryHandler<GetWindowArrangement, WindowArrangement>, ICommandHandler<SaveWindowArrangement>
{
    public async Task<WindowArrangement> HandleAsync(GetWindowArrangement query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        var declared = defaults.Arrangement();
        if (await file.ReadAsync(query.Scope, cancellationToken).ConfigureAwait(false) is { } saved)
            return Declared(saved, declared);
        if (earlier is not null && await earlier.ReadAsync(declared, cancellationToken).ConfigureAwait(false) is { } found)
            return Declared(found.Of(query.Scope), declared);
        return declared;
    }

    public Task HandleAsync(SaveWindowArrangement command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command?.Arrangement, nameof(command));
        return file.WriteAsync(command.Scope, command.Arrangement, cancellationToken);
    }

    /// <summary>The windows still declared as <paramref name="arranged"/> has them; those declared since, as declared.</summary>
    static WindowArrangement Declared(WindowArrangement arranged, WindowArrangement declared)
    {
        var windows = declared.ToolWindows.ToDictionary(
            pair => pair.Key, pair => arranged.PositionOf(pair.Key) ?? pair.Value, StringComparer.Ordinal);
        return arranged with
        {
            ToolWindows = windows,
            Maximized = arranged.Maximized is { } maximized && windows.ContainsKey(maximized) ? maximized : null,
        };
    }
}

/// <summary>An arrangement as the file holds it.</summary>
internal sealed record WindowArrangementRecord
{
    public Dictionary<string, ToolWindowPosition> ToolWindows { get; init; } = [];

    public string? Maximized { get; init; }

    public Dictionary<string, Dictionary<string, int>> Columns { get; init; } = [];

    public Dictionary<string, List<string>> HiddenColumns { get; init; } = [];

    public static WindowArrangementRecord Of(WindowArrangement arrangement) => new()
    {
        ToolWindows = new Dictionary<string, ToolWindowPosition>(arrangement.ToolWindows, StringComparer.Ordinal),
        Maximized = arrangement.Maximized,
        Columns = arrangement.Columns.ToDictionary(pair => pair.Key, pair => new Dictionary<string, int>(pair.Value), StringComparer.Ordinal),
        HiddenColumns = arrangement.HiddenColumns.ToDictionary(pair => pair.Key, pair => pair.Value.Order(StringComparer.Ordinal).ToList(), StringComparer.Ordinal),
    };

    public WindowArrangement Arrangement() => new()
    {
        ToolWindows = new Dictionary<string, ToolWindowPosition>(ToolWindows ?? [], StringComparer.Ordinal),
        Maximized = Maximized,
        Columns = (Columns ?? []).ToDictionary(
            pair => pair.Key, IReadOnlyDictionary<string, int> (pair) => new Dictionary<string, int>(pair.Value ?? [], StringComparer.Ordinal), StringComparer.Ordinal),
        HiddenColumns = (HiddenColumns ?? []).ToDictionary(
            pair => pair.Key, IReadOnlySet<string> (pair) => new HashSet<string>(pair.Value ?? [], StringComparer.Ordinal), StringComparer.Ordinal),
    };
}

[JsonSourceGenerationOptions(JsonSerializerDefaults.Web, UseStringEnumConverter = true, WriteIndented = true)]
[JsonSerializable(typeof(Dictionary<string, WindowArrangementRecord>))]
internal sealed partial class LayoutJsonContext : JsonSerializerContext;
