using ZenvoMex.Domain.Resources;

namespace ZenvoMex.Application.Resources;

/// <summary>The deletion dialogue's fields flattened into the values the handler needs.</summary>
public static class DeletionViews
{
    /// <summary>
    /// Reads the grace-period box. False when it holds anything the domain's
    /// grace-period parser does not accept.
    /// </summary>
    public static bool TryReadGracePeriod(string text, out int? seconds) =>
        DeletionOptions.TryParseGracePeriod(text, out seconds);
}
