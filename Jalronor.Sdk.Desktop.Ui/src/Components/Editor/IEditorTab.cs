using Jalronor.Sdk.Desktop.Sessions;

namespace Jalronor.Sdk.Desktop.Ui.Components.Editor;

/// <summary>
/// An open tab, shown by the editor's tab bar and kept by its workspace.
/// The caller names each tab; the ones over the length limit are
/// clipped, with the title on the tooltip.
/// </summary>
public interface IEditorTab : IEditorSessionTab
{
    /// <summary>
    /// The full name; the tooltip shows it when the tab is clipped.
    /// </summary>
    string Title { get; }

    /// <summary>
    /// The name the tab shows, clipped when it is over the length limit.
    /// </summary>
    string Name => Title.Length <= 32
        ? Title
        : $"{Title[..31]}…";

    /// <summary>
    /// The icon, as an SVG path, or none when there isn't one.
    /// </summary>
    string? Icon => null;

    /// <summary>
    /// The tab has changes not yet saved.
    /// </summary>
    bool Modified => false;
}
