namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>
/// One tab of an editor session, as the desktop sees it: only its key, which tells a tab that is
/// already open from a new one.
/// </summary>
public interface IEditorSessionTab
{
    /// <summary>The same for two tabs that show the same thing.</summary>
    string Key { get; }
}
