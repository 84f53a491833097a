namespace ZenvoMex.Contracts.Resources;

/// <summary>Why a manifest could not be read.</summary>
public enum ResourceManifestRefusalKind
{
    NotFound,
    Forbidden,
    Unavailable,

    /// <summary>The resource is not of a kind the request can be made for.</summary>
    Unsupported,
}
