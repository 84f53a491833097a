using ZenvoMex.Contracts.Resources;
using ManifestValueTypeDomain = ZenvoMex.Domain.Resources.ManifestValueType;

namespace ZenvoMex.Application.Resources;

internal static class ManifestValueTypes
{
    /// <summary>
    /// Each domain value type maps to the contract type of the same name.
    /// </summary>
    public static ManifestValueType Of(ManifestValueTypeDomain type)
    {
        return Enum.Parse<ManifestValueType>(type.ToString());
    }
}
