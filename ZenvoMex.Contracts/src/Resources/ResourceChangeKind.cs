namespace ZenvoMex.Contracts.Resources;

/// <summary>What happened to a watched resource.</summary>
public enum ResourceChangeKind
{
    Added,
    Modified,
    Deleted,
}
