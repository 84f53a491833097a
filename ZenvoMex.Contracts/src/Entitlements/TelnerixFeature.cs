namespace ZenvoMex.Contracts.Entitlements;

/// <summary>The product's features a licence entitles to, named by their member.</summary>
public enum TelnerixFeature
{
    Entitlements,
}
