using System.Globalization;
using System.Text.Json;

namespace ZenvoMex.Infrastructure.Prometheus;

/// <summary>One series of a result: its labels and its samples, each sample <c>[seconds, "value"]</c>.</summary>
internal sealed record PrometheusResult
{
    /// <summary>The series' labels.</summary>
    public IReadOnlyDictionary<string, string> Metric { get; init; } = new Dictionary<string, string>(StringComparer.Ordinal);

    /// <summary>The one sample of an instant vector.</summary>
    public IReadOnlyList<JsonElement>? Value { get; init; }

    /// <summary>The samples of a range matrix, in time order.</summary>
    public IReadOnlyList<IReadOnlyList<JsonElement>>? Values { get; init; }

    /// <summary>A label's value, or <see langword="null"/> when the series has none or an empty one.</summary>
    public string? Label(string name) =>
        Metric.TryGetValue(name, out var value) && value.Length > 0 ? value : null;

    /// <summary>
    /// The samples that carry a number: a sample that is not a pair, or whose value is NaN or
    /// infinite, is left out.
    /// </summary>
    public IEnumerable<(DateTimeOffset At, double Value)> Samples()
    {
        IReadOnlyList<IReadOnlyList<JsonElement>> samples = Values ?? (Value is null ? [] : [Value]);
        foreach (var sample in samples)
        {
            if (sample is not [{ ValueKind: JsonValueKind.Number } at, { ValueKind: JsonValueKind.String } text]
                || !double.TryParse(text.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value)
                || !double.IsFinite(value))
            {
                continue;
            }

            yield return (DateTimeOffset.FromUnixTimeMilliseconds((long)Math.Round(at.GetDouble() * 1000)), value);
        }
    }
}
