#pragma warning restore CA1050

using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZenvoMex.Infrastructure.Dashboards;

/// <summary>Source-generated JSON context — no reflection at startup.</summary>
[JsonSerializable(typeof(DashboardsRecord))]
[JsonSourceGenerationOptions(JsonSerializerDefaults.Web,
                             RespectNullableAnnotations = true)]
internal sealed partial class DashboardsJsonContext : JsonSerializerContext { }

#pragma warning disable CA1050
