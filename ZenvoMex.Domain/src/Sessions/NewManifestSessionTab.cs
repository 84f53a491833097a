namespace ZenvoMex.Domain.Sessions;

/// <summary>
/// A not-yet-saved manifest: the Monaco buffer IS the document.
///
/// Holds the wizard output initially, edits made save into <see cref="TelnerixTab.IsDirty"/>,
/// the save dialog's chosen path lives in <see cref="File"/>. A <see cref="Guid"/> key keeps two
/// in-flight New Manifest tabs from colliding on a derived timestamp.
/// </summary>
public sealed record NewManifestSessionTab : TelnerixTab
{
    /// <summary>The buffer's identity — <see cref="Key"/> is derived from it.</summary>
    public required Guid Id { get => field; init => field = value; }

    /// <summary>The resource kind the manifest was generated for.</summary>
    public required string Kind { get => field; init => field = TelnerixTab.Named(value, nameof(Kind)); }

    /// <summary>The YAML as last generated — the watermark "edited" is measured against.</summary>
    public required string Yaml { get => field; init => field = value; }

    /// <summary>The YAML as the user last edited it — absent until there is an edit.</summary>
    public string Edited { get => field; init => field = value; }

    /// <summary>Where the save dialog put it — none until the first successful save.</summary>
    public string File { get => field; init => field = value; }

    /// <summary>The leaf name the dialog started from — so the suggestion sticks.</summary>
    public string FileName { get => field; init => field = value; }

    /// <summary>Keyed by <see cref="Id"/>, never a timestamp — two in-flight buffers cannot collide.</summary>
    public override string Key => $"new:{Id}";
}
