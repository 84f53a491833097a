namespace ZenvoMex.Domain.Resources;

/// <summary>A <c>ServiceAccount</c>.</summary>
/// <remarks>Carries no fields of its own.</remarks>
public sealed record ServiceAccountSnapshot : ResourceSnapshot;
