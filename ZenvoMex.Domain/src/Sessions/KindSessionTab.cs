namespace ZenvoMex.Domain.Sessions;

/// <summary>
/// One tab per kind of resource.
/// </summary>
public sealed record KindSessionTab : TelnerixTab
{
    public KindSessionTab()
    {
    }

    /// <summary>Which kind this holds, in its API spelling, for example <c>pods</c>.</summary>
    public required string Kind
    {
        get;
        // Key returns this value as is, so the spelling stored here also identifies the tab.
        init => field = Named(value, nameof(Kind));
    }

    /// <inheritdoc />
    public override string Key => Kind;
}
