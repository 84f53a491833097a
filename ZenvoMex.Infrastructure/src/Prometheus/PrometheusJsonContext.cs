using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZenvoMex.Infrastructure.Prometheus;

[JsonSourceGenerationOptions(JsonSerializerDefaults.Web)]
[JsonSerializable(typeof(PrometheusResponse))]
internal sealed partial class PrometheusJsonContext : JsonSerializerContext;
