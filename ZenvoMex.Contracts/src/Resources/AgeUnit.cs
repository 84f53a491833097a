namespace ZenvoMex.Contracts.Resources;

/// <summary>The unit a resource's age is counted in. The members mirror the domain's by name.</summary>
public enum AgeUnit
{
    Seconds,
    Minutes,
    Hours,
    Days,
    Years,
}
