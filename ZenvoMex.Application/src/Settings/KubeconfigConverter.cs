/*
 * Converts AppKubeconfig to and from JSON through the nullable KubeconfigRecord, using the
 * record's type info from SettingsJsonContext. Reading falls back to AppKubeconfig.Default's
 * source when none is given and keeps only non-blank file entries. Writing copies both values into
 * the record unchanged.
 */
namespace ZenvoMex.Application.Settings;

using ZenvoMex.Domain.Settings;
using System.Text.Json.Serialization;

internal sealed class KubeconfigConverter : JsonConverter<AppKubeconfig>
{
    public override AppKubeconfig Read(ref System.Text.Json.Utf8JsonReader reader, System.Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
    {
        // A JSON null gives a null record, so both properties below take their fallback values.
        var record = System.Text.Json.JsonSerializer.Deserialize(ref reader, SettingsJsonContext.Default.KubeconfigRecord);
        return new AppKubeconfig
        {
            Source = record?.Source ?? AppKubeconfig.Default.Source,
            Files = (record?.Files ?? []).OfType<string>().Where(file => !string.IsNullOrWhiteSpace(file)).ToList()
        };
    }

    public override void Write(System.Text.Json.Utf8JsonWriter writer, AppKubeconfig value, System.Text.Json.JsonSerializerOptions options)
    {
        ArgumentNullException.ThrowIfNull(value);
        var record = new KubeconfigRecord
        {
            Source = value.Source,
            Files = value.Files
        };
        System.Text.Json.JsonSerializer.Serialize(writer, record, SettingsJsonContext.Default.KubeconfigRecord);
    }
}

internal sealed record KubeconfigRecord
{
    public AppKubeconfigSource? Source { get; init; }
    public IReadOnlyList<string>? Files { get; init; }
}
