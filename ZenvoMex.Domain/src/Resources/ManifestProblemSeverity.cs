namespace ZenvoMex.Domain.Resources;

/// <summary>
/// How serious a manifest problem is.
/// </summary>
public enum ManifestProblemSeverity
{
    /// <summary>
    /// Error is value 0, so a default severity is Error, not Warning.
    /// </summary>
    Error,
    Warning,
}
