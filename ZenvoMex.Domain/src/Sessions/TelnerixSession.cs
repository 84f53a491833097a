using Jalronor.Sdk.Desktop.Sessions;

namespace ZenvoMex.Domain.Sessions;

/// <summary>
/// What persists between runs, per session: the generic editor session that holds the tabs,
/// and the namespace chosen for them.
/// </summary>
public sealed record TelnerixSession
{
    /// <summary>A first launch: no tabs, no chosen namespace.</summary>
    public static TelnerixSession Fresh { get; } = new()
    {
        Editor = EditorSession<TelnerixTab>.Fresh,
        Namespace = NamespaceChoice.None
    };

    public TelnerixSession()
    {
    }

    /// <summary>All of this session's tabs plus which one is open, per the SDK.</summary>
    public required EditorSession<TelnerixTab> Editor
    {
        get;
        // Required only forces the property to be set, not to be non-null, so null is refused
        // here.
        init => field = value ?? throw new ArgumentNullException(nameof(Editor));
    }

    /// <summary>
    /// Which namespace <em>this</em> session's tabs are showing.
    /// </summary>
    public required NamespaceChoice Namespace
    {
        get;
        // As with Editor, null is refused even though the property is required.
        init => field = value ?? throw new ArgumentNullException(nameof(Namespace));
    }
}
