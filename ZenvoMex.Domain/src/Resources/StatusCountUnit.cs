namespace ZenvoMex.Domain.Resources;

/// <summary>
/// What a kind's status count counts.
/// </summary>
public enum StatusCountUnit
{
    /// <summary>Replicas.</summary>
    Replicas,

    /// <summary>Ready addresses.</summary>
    ReadyAddresses,

    /// <summary>Rules.</summary>
    Rules,

    /// <summary>Subjects.</summary>
    Subjects,
}
