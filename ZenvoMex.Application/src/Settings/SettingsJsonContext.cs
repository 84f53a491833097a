namespace ZenvoMex.Application.Settings
{
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;

    [JsonSerializable(typeof(global::ZenvoMex.Domain.Settings.AppLogOptions))]
    [JsonSerializable(typeof(global::ZenvoMex.Domain.Settings.AppKubeconfig))]
    [JsonSerializable(typeof(global::ZenvoMex.Application.Settings.LogsRecord))]
    [JsonSerializable(typeof(global::ZenvoMex.Application.Settings.KubeconfigRecord))]
    [JsonSourceGenerationOptions(JsonSerializerDefaults.Web, UseStringEnumConverter = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, Converters = [typeof(global::ZenvoMex.Application.Settings.LogsConverter),typeof(global::ZenvoMex.Application.Settings.KubeconfigConverter),])]
    internal sealed partial class SettingsJsonContext : JsonSerializerContext
    {
    }
}
