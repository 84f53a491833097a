namespace ZenvoMex.Contracts.Resources;

/// <summary>What is wrong with an autoscaler's two bounds as they stand in the form.</summary>
[Flags]
public enum AutoscalerBoundsFault
{
    None = 0,

    /// <summary>The least bound is not a whole number.</summary>
    LeastNotWhole = 1,

    /// <summary>The most bound is not a whole number.</summary>
    MostNotWhole = 2,

    /// <summary>The least bound is below one.</summary>
    LeastTooSmall = 4,

    /// <summary>The least bound is above the most.</summary>
    LeastAboveMost = 8,
}
