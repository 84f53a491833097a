using ZenvoMex.Application.Metrics;
using ZenvoMex.Domain.Metrics;

using Jalronor.Sdk.Desktop.Storage;

using Microsoft.Extensions.Logging;

namespace ZenvoMex.Infrastructure.Metrics;

/// <summary>	Raw Prometheus-source records, one entry for every context. </summary>
internal sealed record MetricsSourcesRecord
{
	public required IReadOnlyDictionary<string, MetricsSourceRecord> Contexts { get; init; }

	public static MetricsSourcesRecord Empty { get; } = new() { Contexts = new Dictionary<string, MetricsSourceRecord>() };
}

/// <summary>	One record is <see cref="MetricsSource"/> flattened. </summary>
internal sealed record MetricsSourceRecord
{
	public required string Kind { get; init; }
	public string? Namespace { get; init; }
	public string? Service { get; init; }
	public string? Port { get; init; }
}

/// <summary>
///	Reads and writes the Prometheus source of every context in one persisted file.
///	<para>	<b>Keeps raw records:</b> a file can outlive a Prometheus version that does not know one kind;
///		mapping through <see cref="MetricsSource.Automatic"/> on read would lose it on the next write.
///		Validates on read.</para>
/// </summary>
internal sealed class MetricsSourceFile : IMetricsSourceStore
{
	/// <summary>	It is <c>[ApplicationData]/Telnerix/desktop/metrics-sources.json</c>. </summary>
	public const string FileName = "metrics-sources.json";
	private readonly DesktopJsonFile<MetricsSourcesRecord> _file;

	public MetricsSourceFile(IAppDataFolder folder, TimeProvider time, ILogger<MetricsSourceFile> log)
	{
		// The readable check rejects the whole file when any entry has a kind or endpoint SourceOf
		// cannot map, so ReadAsync can rely on every stored entry mapping.
		_file = new(folder, FileName, MetricsJsonContext.Default.MetricsSourcesRecord, MetricsSourcesRecord.Empty, time, log,
				readable: static record => record.Contexts.Values.All(static source => SourceOf(source) is not null));
	}

	/// <inheritdoc/>
	public async Task<MetricsSource> ReadAsync(string context, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(context);

		MetricsSourcesRecord record = (await _file.ReadAsync(cancellationToken).ConfigureAwait(false)).Value;

		// The null-forgiving operator leans on that check; a context with no entry falls back to
		// Automatic.
		return record.Contexts.TryGetValue(context, out MetricsSourceRecord? source) ? SourceOf(source)! : MetricsSource.Automatic;
	}

	/// <inheritdoc/>
	public async Task WriteAsync(string context, MetricsSource source, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(context);
		ArgumentNullException.ThrowIfNull(source);

		await _file.UpdateAsync(record => record with
		{
			Contexts = new Dictionary<string, MetricsSourceRecord>(record.Contexts, StringComparer.Ordinal)
			{
				[context] = RecordOf(source),
			},
		}, cancellationToken).ConfigureAwait(false);
	}

	/// <inheritdoc/>
	public async Task DeleteAsync(string context, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(context);

		// Leaving the record unchanged when the context is absent returns the same instance to
		// UpdateAsync.
		await _file.UpdateAsync(record => record.Contexts.ContainsKey(context) ? record with
		{
			Contexts = record.Contexts.Where(each => each.Key != context).ToDictionary(static each => each.Key, static each => each.Value, StringComparer.Ordinal),
		} : record, cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// Kind is stored by its enum name so SourceOf can match it with nameof; non-Prometheus sources
	/// store null endpoint fields.
	/// </summary>
	private static MetricsSourceRecord RecordOf(MetricsSource source) => new()
	{
		Kind = source.Kind.ToString(),
		Namespace = source.Endpoint?.Namespace,
		Service = source.Endpoint?.Service,
		Port = source.Endpoint?.Port,
	};

	/// <summary>	Null for a kind this version does not know — the file's readable check treats that as unreadable. </summary>
	private static MetricsSource? SourceOf(MetricsSourceRecord record) => record.Kind switch
	{
		nameof(MetricsSource.Automatic) => MetricsSource.Automatic,
		nameof(MetricsSource.Sampled) => MetricsSource.Sampled,
		"Prometheus" when record is { Namespace: [_, ..], Service: [_, ..], Port: [_, ..] } => MetricsSource.Of(new PrometheusEndpoint { Namespace = record.Namespace, Service = record.Service, Port = record.Port }),
		_ => null,
	};
}
