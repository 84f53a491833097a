namespace ZenvoMex.Contracts.Resources;

/// <summary>What happens to a deleted resource's dependents. The members mirror the domain's by name.</summary>
public enum DeletionPropagation
{
    Background,
    Foreground,
    Orphan,
}
