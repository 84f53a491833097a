/*
 * Maps a ManifestValueType to its localized label by looking up a fixed resource key through the
 * editor's string localizer.
 */
using ZenvoMex.Contracts.Resources;
using Microsoft.Extensions.Localization;

namespace ZenvoMex.Ui.Components.Editor;

/// <summary>
/// The spelling drawn for each <see cref="ManifestValueType"/> in the schema tree.
/// </summary>
internal static class ManifestSchemaTexts
{
    /// <summary>
    /// The six named cases each have their own key. Any other value, including an undefined enum
    /// value, falls to the IntegerOrString key.
    /// </summary>
    public static string SchemaTypeOf(this IStringLocalizer<ManifestEditor> text, ManifestValueType type) => type switch
    {
        ManifestValueType.Object => text["ManifestEditor_SchemaType_Object"],
        ManifestValueType.Array => text["ManifestEditor_SchemaType_Array"],
        ManifestValueType.String => text["ManifestEditor_SchemaType_String"],
        ManifestValueType.Integer => text["ManifestEditor_SchemaType_Integer"],
        ManifestValueType.Number => text["ManifestEditor_SchemaType_Number"],
        ManifestValueType.Boolean => text["ManifestEditor_SchemaType_Boolean"],
        _ => text["ManifestEditor_SchemaType_IntegerOrString"],
    };
}
