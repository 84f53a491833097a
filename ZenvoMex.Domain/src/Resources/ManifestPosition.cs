namespace ZenvoMex.Domain.Resources
{
    /// <summary>
    /// A place in a manifest as the editor sees it: not an offset into the text, so that it does
    /// not change with a language server's notion of an end of line.
    /// </summary>
    public sealed record ManifestPosition
    {
        /// <summary>1-based, as the editor's own position is.</summary>
        public required int Line { get; init; }

        /// <summary>1-based, as the editor's own position is.</summary>
        public required int Column { get; init; }
    }
}
