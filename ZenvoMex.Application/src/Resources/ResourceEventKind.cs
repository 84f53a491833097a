namespace ZenvoMex.Application.Resources;

/// <summary>What one event of a listed or watched stream is (<c>resources.md</c> "Events")</summary>
public enum ResourceEventKind
{
    /// <summary>The stream is open</summary>
    Opened,

    /// <summary>A resource was added</summary>
    Added,

    /// <summary>A resource was changed</summary>
    Modified,

    /// <summary>A resource was deleted</summary>
    Deleted,

    /// <summary>The stream's version moved on without a change</summary>
    Bookmark,

    /// <summary>The version the stream resumed from is no longer kept</summary>
    Expired,

    /// <summary>The stream failed</summary>
    Failed,
}
