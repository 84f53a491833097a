namespace ZenvoMex.Contracts.Resources;

/// <summary>What a status count counts. The members mirror the domain's by name.</summary>
public enum ResourceCountUnit
{
    Replicas,
    ReadyAddresses,
    Rules,
    Subjects,
}
