// ReSharper disable once CheckNamespace
namespace ZenvoMex.Infrastructure.Timeline;

[System.Text.Json.Serialization.JsonSourceGenerationOptions(System.Text.Json.JsonSerializerDefaults.Web, RespectNullableAnnotations = true, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
[System.Text.Json.Serialization.JsonSerializable(typeof(global::ZenvoMex.Infrastructure.Timeline.TimelineRecord))]
[System.Text.Json.Serialization.JsonSerializable(typeof(global::ZenvoMex.Infrastructure.Timeline.TimelineChangeRecord))]
internal sealed partial class TimelineJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
{
}
