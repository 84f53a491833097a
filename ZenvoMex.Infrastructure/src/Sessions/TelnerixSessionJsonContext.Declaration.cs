using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZenvoMex.Infrastructure.Sessions;

/// <summary>
/// Source-generated JSON context for ZenvoMex editor sessions. Uses Web defaults
/// plus the shared <see cref="NamespaceChoiceJsonConverter"/> and the SDK's editor session converter,
/// which writes each tab with its type, and covers every tab type.
/// </summary>
[JsonSourceGenerationOptions(JsonSerializerDefaults.Web, Converters = new[] { typeof(NamespaceChoiceJsonConverter), typeof(Jalronor.Sdk.Desktop.Sessions.EditorSessionJsonConverterFactory) })]
[JsonSerializable(typeof(ZenvoMex.Domain.Sessions.TelnerixSession))]
[JsonSerializable(typeof(Jalronor.Sdk.Desktop.Sessions.EditorSession<ZenvoMex.Domain.Sessions.TelnerixTab>))]
[JsonSerializable(typeof(ZenvoMex.Domain.Sessions.TelnerixTab))]
[JsonSerializable(typeof(ZenvoMex.Domain.Sessions.KindSessionTab))]
[JsonSerializable(typeof(ZenvoMex.Domain.Sessions.ManifestSessionTab))]
[JsonSerializable(typeof(ZenvoMex.Domain.Sessions.NewManifestSessionTab))]
[JsonSerializable(typeof(ZenvoMex.Domain.Sessions.OverviewSessionTab))]
[JsonSerializable(typeof(ZenvoMex.Domain.Sessions.MetricsSessionTab))]
[JsonSerializable(typeof(ZenvoMex.Domain.Sessions.TopologySessionTab))]
[JsonSerializable(typeof(ZenvoMex.Domain.Sessions.DashboardSessionTab))]
[JsonSerializable(typeof(ZenvoMex.Domain.Sessions.TimelineSessionTab))]
internal sealed partial class TelnerixSessionJsonContext : JsonSerializerContext;
