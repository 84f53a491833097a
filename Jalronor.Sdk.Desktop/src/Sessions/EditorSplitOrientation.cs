namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>
/// How the editor's groups are split. <see cref="Right"/> is another name of <see cref="Side"/>:
/// a group split to the right stands side by side with the first.
/// </summary>
public enum EditorSplitOrientation
{
    /// <summary>Groups side by side.</summary>
    Side,

    /// <summary>The same as <see cref="Side"/>.</summary>
    Right = Side,

    /// <summary>Groups one above the other.</summary>
    Down,
}
