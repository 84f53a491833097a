using System.Text.Json.Serialization;
using Jalronor.Sdk.Ui.Components.Editor;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;

namespace Jalronor.Sdk.Ui
{
    [JsonSourceGenerationOptions(PropertyNameCaseInsensitive = true, PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
    [JsonSerializable(typeof(PopupMeasure))]
    [JsonSerializable(typeof(NotificationMeasure))]
    [JsonSerializable(typeof(SearchMatches))]
    internal sealed partial class ModuleJsonContext : JsonSerializerContext
    {
    }
}
