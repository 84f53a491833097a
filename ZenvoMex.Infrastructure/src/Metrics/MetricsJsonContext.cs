namespace ZenvoMex.Infrastructure.Metrics;

using ZenvoMex.Contracts.Metrics;

[System.Text.Json.Serialization.JsonSourceGenerationOptions(
    System.Text.Json.JsonSerializerDefaults.Web,
    RespectNullableAnnotations = true)]
[System.Text.Json.Serialization.JsonSerializable(typeof(UsageHistoryRecord))]
[System.Text.Json.Serialization.JsonSerializable(typeof(UsageChangeRecord))]
[System.Text.Json.Serialization.JsonSerializable(typeof(MetricsSourcesRecord))]
internal sealed partial class MetricsJsonContext : System.Text.Json.Serialization.JsonSerializerContext;
