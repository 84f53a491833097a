/*
 * Converts AppLogOptions to and from JSON through the nullable LogsRecord, using the record's type
 * info from SettingsJsonContext. On read, each of the two flags that is missing or null takes its
 * value from AppLogOptions.Default, so partial settings keep defaults for the rest. On write, both
 * flags are copied into the record as they stand.
 */
namespace ZenvoMex.Application.Settings;

using ZenvoMex.Domain.Settings;
using System.Text.Json.Serialization;

internal sealed class LogsConverter : JsonConverter<AppLogOptions>
{
    public override AppLogOptions Read(ref System.Text.Json.Utf8JsonReader reader, System.Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
    {
        var record = System.Text.Json.JsonSerializer.Deserialize(ref reader, SettingsJsonContext.Default.LogsRecord);
        return new AppLogOptions
        {
            SoftWrap = record?.SoftWrap ?? AppLogOptions.Default.SoftWrap,
            Timestamps = record?.Timestamps ?? AppLogOptions.Default.Timestamps
        };
    }

    public override void Write(System.Text.Json.Utf8JsonWriter writer, AppLogOptions value, System.Text.Json.JsonSerializerOptions options)
    {
        ArgumentNullException.ThrowIfNull(value);
        var record = new LogsRecord
        {
            SoftWrap = value.SoftWrap,
            Timestamps = value.Timestamps
        };
        System.Text.Json.JsonSerializer.Serialize(writer, record, SettingsJsonContext.Default.LogsRecord);
    }
}

internal sealed record LogsRecord
{
    public bool? SoftWrap { get; init; }
    public bool? Timestamps { get; init; }
}
