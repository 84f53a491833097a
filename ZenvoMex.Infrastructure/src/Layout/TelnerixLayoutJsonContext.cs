#nullable enable

namespace ZenvoMex.Infrastructure.Layout
{
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptions(global::System.Text.Json.JsonSerializerDefaults.Web, RespectNullableAnnotations = true)]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ZenvoMex.Infrastructure.Layout.EarlierLayoutsRecord))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ZenvoMex.Infrastructure.Layout.EarlierLayoutRecord))]
    internal sealed partial class TelnerixLayoutJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
