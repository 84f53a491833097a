using ZenvoMex.Contracts.Resources;
using ManifestValueTypeDomain = ZenvoMex.Domain.Resources.ManifestValueType;

namespace ZenvoMex.Application.Resources;

internal static class ManifestValueTypes
{
    /// <summary>
    /// Each domain value type maps to the contract type of the same name. Any other value becomes
    /// Null.
    /// </summary>
    public static ManifestValueType Of(ManifestValueTypeDomain type)
    {
        return type switch
        {
            Domain.Resources.ManifestValueType.Mapping => ManifestValueType.Mapping,
            Domain.Resources.ManifestValueType.Sequence => ManifestValueType.Sequence,
            Domain.Resources.ManifestValueType.Scalar => ManifestValueType.Scalar,
            Domain.Resources.ManifestValueType.String => ManifestValueType.String,
            Domain.Resources.ManifestValueType.Number => ManifestValueType.Number,
            Domain.Resources.ManifestValueType.Boolean => ManifestValueType.Boolean,
            _ => ManifestValueType.Null,
        };
    }
}
