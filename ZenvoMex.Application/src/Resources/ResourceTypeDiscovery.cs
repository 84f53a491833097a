using Jalronor.Sdk.Domain;
using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>What reading one type as it is known off a cluster's API yielded.</summary>
/// <remarks>
/// A successful discovery yields the type as it is known; an unsuccessful one yields the <see cref="Error"/> it
/// was refused with. Either way, the <see cref="Result"/> the read reported is carried.
/// </remarks>
public sealed class ResourceTypeDiscovery
{
    /// <summary>
    /// Only Found and Failed construct this, so Type is non-null exactly when Outcome succeeded.
    /// </summary>
    private ResourceTypeDiscovery(ResourceType? type, Result outcome)
    {
        Type = type;
        Outcome = outcome;
    }

    /// <summary>The type as it is known, or <see langword="null"/> where the read was refused.</summary>
    public ResourceType? Type { get; }

    /// <summary>The verdict of the read.</summary>
    public Result Outcome { get; }

    /// <summary>A discovery that yielded the given type.</summary>
    public static ResourceTypeDiscovery Found(ResourceType type)
    {
        // A null type is rejected, so a success always carries one.
        ArgumentNullException.ThrowIfNull(type);

        return new ResourceTypeDiscovery(type, Result.Success());
    }

    /// <summary>A discovery that the API refused with <paramref name="error"/>.</summary>
    public static ResourceTypeDiscovery Failed(Error error) => new(null, Result.Failure(error));
}
