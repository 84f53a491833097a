namespace ZenvoMex.Contracts.Forwarding;

/// <summary>What a forward was opened against. The members mirror the domain's by name.</summary>
public enum ForwardTargetKind
{
    Pod,
    Service,
}
